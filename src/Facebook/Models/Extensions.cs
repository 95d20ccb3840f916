/*
 * Builds display text for a location and chooses whose names to show for a message thread. The
 * location logic tries fuller forms first and falls back to single fields. The thread logic picks
 * one source list of participants by priority and can then drop the current user.
 */
using System.Linq;
using Facebook.Extensions;
using Facebook.Models.Messaging;
using System.Collections.Generic;

namespace Facebook.Models
{
    public static class Extensions
    {
        /// <summary>
        /// Tries combinations from fullest to barest and returns the first one whose parts are all
        /// non-empty, or null if none are.
        /// </summary>
        public static string GetDisplayLocation(this Location location)
        {
            if(location == null)
                return null;

            // For Street "1 Main St", City "Springfield", State "IL", this gives "1 Main St", a
            // line break, then "Springfield, IL".
            if (!string.IsNullOrEmpty(location.Street) && !string.IsNullOrEmpty(location.City) && !string.IsNullOrEmpty(location.State))
                return string.Format("{0}" + System.Environment.NewLine + "{1}, {2}", location.Street, location.City, location.State);

            // A street without both city and state is shown alone, so the city is dropped even
            // when it is present.
            if (!string.IsNullOrEmpty(location.Street))
                return location.Street;

            if (!string.IsNullOrEmpty(location.City) && !string.IsNullOrEmpty(location.State))
                return string.Format("{0}, {1}", location.City, location.State);

            if (!string.IsNullOrEmpty(location.City))
                return location.City;

            if (!string.IsNullOrEmpty(location.State))
                return location.State;

            // Country is only used when street, city and state are all empty.
            if (!string.IsNullOrEmpty(location.Country))
                return location.Country;

            return null;
        }

        /// <summary>
        /// Takes participants from exactly one source list, in this order: object participants,
        /// then subscribers, then senders, then subscribers again as a last resort.
        /// </summary>
        public static List<IParticipant> GetUsefulParticipantList(this UnifiedThread thread, string currentUserId, bool excludeCurrentUser = true)
        {
            List<IParticipant> usefulParticpants = new List<IParticipant>();

            // For Non-Group Threads
            // Add participant list from object participants.
            if (thread.ObjectParticipants.Count > 0)
            {
                thread.ObjectParticipants.ForEach((op) =>
                    {
                        usefulParticpants.Add(op);
                    });
            }
            // For Group Threads
            // Add participants from subscribers if any is not the current user.
            else if (thread.Subscribers.Any(x => x.Id != currentUserId))
            {
                thread.Subscribers.ForEach((s) =>
                    {
                        usefulParticpants.Add(s);
                    });
            }
            // Add participant list from senders if any is not the current user.
            else if (thread.Senders.Any(x => x.Id != currentUserId))
            {
                thread.Senders.ForEach((ap) =>
                    {
                        usefulParticpants.Add(ap);
                    });
            }
            // Add participant list from the group subscribers
            else
            {
                thread.Subscribers.ForEach((fp) =>
                    {
                        usefulParticpants.Add(fp);
                    });
            }

            // Pass false to keep the current user, for example when only that user's entries were
            // found.
            if (excludeCurrentUser)
            {
                // remove the current user
                usefulParticpants.Remove(p => p.Id == currentUserId);
            }
            return usefulParticpants;
        }
    }
}
