/*
 * Copies profile data from query results into the participants of each conversation, changing the
 * threads in place and returning nothing. BuildThreadModelFromFqlResults first indexes both
 * profile lists by user id. Then, for each thread, it walks the senders and subscribers together,
 * and afterward the object participants, filling in names, types and thumbnails from matching
 * profiles. FirstWord supplies a first name when no profile gives one. A null thread list is
 * ignored, and a null profile list counts as empty.
 */
namespace Facebook.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Facebook.Models;
    using Facebook.Models.Messaging;

    public static class MessageHelper
    {
        /// <summary>
        /// Fills the threads' participants with the names, first names, types and pictures of the
        /// profiles the thread multiquery returned (participants and object participants).
        /// </summary>
        public static void BuildThreadModelFromFqlResults(List<UnifiedThread> threads, List<User> participants, List<User> objectParticipants)
        {
            if (threads == null)
            {
                return;
            }

            var profiles = new Dictionary<string, User>();
            // Object rows are added after people, so when both lists hold the same id, the object
            // row is the one that stays. Rows with no id cannot be matched and are skipped.
            foreach (User user in (participants ?? new List<User>()).Concat(objectParticipants ?? new List<User>()))
            {
                if (user != null && !string.IsNullOrEmpty(user.UserId))
                {
                    profiles[user.UserId] = user;
                }
            }

            foreach (UnifiedThread thread in threads)
            {
                // After these lines every thread has non-null participant lists, so the loops
                // below can enumerate them without checks.
                thread.Senders = thread.Senders ?? new List<ParticipantUser>();
                thread.Subscribers = thread.Subscribers ?? new List<ParticipantUser>();
                thread.ObjectParticipants = thread.ObjectParticipants ?? new List<ParticipantObject>();

                foreach (ParticipantUser participant in thread.Senders.Concat(thread.Subscribers))
                {
                    User profile;
                    if (participant.Id != null && profiles.TryGetValue(participant.Id, out profile))
                    {
                        // An empty profile name keeps the existing name, and the first name then
                        // falls back to that name's first word: an empty profile FirstName with
                        // Name "Ana Lopez" gives "Ana". Type is copied even when empty, but the
                        // thumbnail is replaced only when the profile has a picture.
                        participant.Name = string.IsNullOrEmpty(profile.Name) ? participant.Name : profile.Name;
                        participant.FirstName = !string.IsNullOrEmpty(profile.FirstName) ? profile.FirstName : FirstWord(participant.Name);
                        participant.Type = profile.Type;
                        if (!string.IsNullOrEmpty(profile.PictureSquare))
                        {
                            participant.ThumbnailUri = new Uri(profile.PictureSquare, UriKind.RelativeOrAbsolute);
                        }
                    }
                    else if (string.IsNullOrEmpty(participant.FirstName))
                    {
                        participant.FirstName = FirstWord(participant.Name);
                    }
                }

                foreach (ParticipantObject participant in thread.ObjectParticipants)
                {
                    User profile;
                    if (participant.Id != null && profiles.TryGetValue(participant.Id, out profile))
                    {
                        // Unlike a person, an object takes the profile name even when it is empty,
                        // and it gets no first name.
                        participant.Name = profile.Name;
                        participant.Type = profile.Type;
                        if (!string.IsNullOrEmpty(profile.PictureSquare))
                        {
                            participant.ThumbnailUri = new Uri(profile.PictureSquare, UriKind.RelativeOrAbsolute);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text before the first space. Null or empty input comes back unchanged, and a
        /// name with no space, or one starting with a space, comes back whole.
        /// </summary>
        private static string FirstWord(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            int space = name.IndexOf(' ');
            return space > 0 ? name.Substring(0, space) : name;
        }
    }
}
