/*
 * Maps the machine id reply, whose value RestApi.GetMachineId stores for later calls.
 */
#region Arena Imports
using Newtonsoft.Json;
#endregion

namespace Facebook.Api
{
    public class GetMachineIdResponse
    {
        [JsonProperty(PropertyName = "machine_id")]
        public string UniqueMachineId { get; set; }
    }
}
