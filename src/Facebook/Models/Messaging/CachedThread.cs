/*
 * Holds a unified thread together with its list of thread events.
 */
using System.Collections.Generic;

namespace Facebook.Models.Messaging
{
    public class CachedThread
    {
        public List<IThreadEvent> ThreadEvents { get; set; }

        public UnifiedThread TheThread { get; set; }
    }
}
