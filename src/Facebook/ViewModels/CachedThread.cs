/*
 * Plain container pairing a messaging thread with its list of event view models; it has no logic.
 */
using System.Collections.Generic;
using Facebook.Models.Messaging;
using Facebook.ViewModels.Messaging;

namespace Facebook.ViewModels
{
    public class CachedThread
    {
        public UnifiedThread TheThread { set; get; }
        public List<ThreadEventVm> ThreadEvents { set; get; }
    }
}
