namespace Facebook.Api
{
    #region using Directives

    using System;

    #endregion

    /// <summary>
    /// Incapsulate simple enumerations that are used with Facebook API methods.
    /// </summary>
    public class Enums
    {
        #region Enums

        public enum DataAssociationType
        {
            None = 0, 

            OneWay = 1, 

            TwoWaySymmetric = 2, 

            TwoWayAsymmetric = 3
        }

        /// <summary>
        /// Facebook API extended permissions
        /// </summary>
        public enum ExtendedPermissions
        {
            /// <summary>
            /// The none.
            /// </summary>
            none = 0, 

            // Extended
            /// <summary>
            /// The status_update.
            /// </summary>
            status_update, 

            /// <summary>
            /// The photo_upload.
            /// </summary>
            photo_upload, 

            /// <summary>
            /// The email.
            /// </summary>
            email, 

            /// <summary>
            /// The offline_access.
            /// </summary>
            offline_access, 

            /// <summary>
            /// The create_event.
            /// </summary>
            create_event, 

            /// <summary>
            /// The rsvp_event.
            /// </summary>
            rsvp_event, 
            sms, 

            /// <summary>
            /// The publish_stream.
            /// </summary>
            publish_stream, 

            /// <summary>
            /// The read_stream.
            /// </summary>
            read_stream, 

            /// <summary>
            /// The video_upload.
            /// </summary>
            video_upload, 

            /// <summary>
            /// The create_note.
            /// </summary>
            create_note, 

            /// <summary>
            /// The share_item.
            /// </summary>
            share_item, 

            /// <summary>
            /// The manage_mailbox.
            /// </summary>
            manage_mailbox, 

            /// <summary>
            /// The read_mailbox.
            /// </summary>
            read_mailbox, 

            /// <summary>
            /// The read_insights.
            /// </summary>
            read_insights, 

            // Default
            /// <summary>
            /// The user_about_me.
            /// </summary>
            user_about_me, 

            /// <summary>
            /// The user_activities.
            /// </summary>
            user_activities, 

            /// <summary>
            /// The user_birthday.
            /// </summary>
            user_birthday, 

            /// <summary>
            /// The user_education_history.
            /// </summary>
            user_education_history, 

            /// <summary>
            /// The user_events.
            /// </summary>
            user_events, 

            /// <summary>
            /// The user_groups.
            /// </summary>
            user_groups, 

            /// <summary>
            /// The user_hometown.
            /// </summary>
            user_hometown, 

            /// <summary>
            /// The user_interests.
            /// </summary>
            user_interests, 

            /// <summary>
            /// The user_likes.
            /// </summary>
            user_likes, 

            /// <summary>
            /// The user_location.
            /// </summary>
            user_location, 

            /// <summary>
            /// The user_notes.
            /// </summary>
            user_notes, 

            /// <summary>
            /// The user_online_presence.
            /// </summary>
            user_online_presence, 

            /// <summary>
            /// The user_photo_video_tags.
            /// </summary>
            user_photo_video_tags, 

            /// <summary>
            /// The user_photos.
            /// </summary>
            user_photos, 

            /// <summary>
            /// The user_relationships.
            /// </summary>
            user_relationships, 

            /// <summary>
            /// The user_religion_politics.
            /// </summary>
            user_religion_politics, 

            /// <summary>
            /// The user_status.
            /// </summary>
            user_status, 

            /// <summary>
            /// The user_videos.
            /// </summary>
            user_videos, 

            /// <summary>
            /// The user_website.
            /// </summary>
            user_website, 

            /// <summary>
            /// The user_work_history.
            /// </summary>
            user_work_history, 

            // Defatult friends
            /// <summary>
            /// The read_friendlists.
            /// </summary>
            read_friendlists, 

            /// <summary>
            /// The read_requests.
            /// </summary>
            read_requests, 

            /// <summary>
            /// The friends_about_me.
            /// </summary>
            friends_about_me, 

            /// <summary>
            /// The friends_activities.
            /// </summary>
            friends_activities, 

            /// <summary>
            /// The friends_birthday.
            /// </summary>
            friends_birthday, 

            /// <summary>
            /// The friends_education_history.
            /// </summary>
            friends_education_history, 

            /// <summary>
            /// The friends_events.
            /// </summary>
            friends_events, 

            /// <summary>
            /// The friends_groups.
            /// </summary>
            friends_groups, 

            /// <summary>
            /// The friends_hometown.
            /// </summary>
            friends_hometown, 

            /// <summary>
            /// The friends_interests.
            /// </summary>
            friends_interests, 

            /// <summary>
            /// The friends_likes.
            /// </summary>
            friends_likes, 

            /// <summary>
            /// The friends_location.
            /// </summary>
            friends_location, 

            /// <summary>
            /// The friends_notes.
            /// </summary>
            friends_notes, 

            /// <summary>
            /// The friends_online_presence.
            /// </summary>
            friends_online_presence, 

            /// <summary>
            /// The friends_photo_video_tags.
            /// </summary>
            friends_photo_video_tags, 

            /// <summary>
            /// The friends_photos.
            /// </summary>
            friends_photos, 

            /// <summary>
            /// The friends_relationships.
            /// </summary>
            friends_relationships, 

            /// <summary>
            /// The friends_religion_politics.
            /// </summary>
            friends_religion_politics, 

            /// <summary>
            /// The friends_status.
            /// </summary>
            friends_status, 

            /// <summary>
            /// The friends_videos.
            /// </summary>
            friends_videos, 

            /// <summary>
            /// The friends_website.
            /// </summary>
            friends_website, 

            /// <summary>
            /// The friends_work_history.
            /// </summary>
            friends_work_history
        }

        /// <summary>
        /// Supported video and image file types
        /// </summary>
        public enum FileType
        {
            // videos
            /// <summary>
            /// The asf.
            /// </summary>
            asf, 

            /// <summary>
            /// The avi.
            /// </summary>
            avi, 

            /// <summary>
            /// The flv.
            /// </summary>
            flv, 

            /// <summary>
            /// The m 4 v.
            /// </summary>
            m4v, 

            /// <summary>
            /// The mkv.
            /// </summary>
            mkv, 

            /// <summary>
            /// The mov.
            /// </summary>
            mov, 

            /// <summary>
            /// The mp 4.
            /// </summary>
            mp4, 

            /// <summary>
            /// The mpe.
            /// </summary>
            mpe, 

            /// <summary>
            /// The mpeg.
            /// </summary>
            mpeg, 

            /// <summary>
            /// The mpeg 4.
            /// </summary>
            mpeg4, 

            /// <summary>
            /// The mpg.
            /// </summary>
            mpg, 

            /// <summary>
            /// The nsv.
            /// </summary>
            nsv, 

            /// <summary>
            /// The ogm.
            /// </summary>
            ogm, 

            /// <summary>
            /// The qt.
            /// </summary>
            qt, 

            /// <summary>
            /// The vob.
            /// </summary>
            vob, 

            /// <summary>
            /// The wmv.
            /// </summary>
            wmv, 

            // images
            /// <summary>
            /// The bmp.
            /// </summary>
            bmp, 

            /// <summary>
            /// The gif.
            /// </summary>
            gif, 

            /// <summary>
            /// The jpg.
            /// </summary>
            jpg, 

            /// <summary>
            /// The png.
            /// </summary>
            png, 

            /// <summary>
            /// The psd.
            /// </summary>
            psd, 

            /// <summary>
            /// The tiff.
            /// </summary>
            tiff, 

            /// <summary>
            /// The jp 2.
            /// </summary>
            jp2, 

            /// <summary>
            /// The iff.
            /// </summary>
            iff, 

            /// <summary>
            /// The wbmp.
            /// </summary>
            wbmp, 

            /// <summary>
            /// The xbm.
            /// </summary>
            xbm
        }

        /// <summary>
        /// HTTP verbs
        /// </summary>
        public enum HttpVerbs
        {
            /// <summary>
            /// The GE t.
            /// </summary>
            GET, 

            /// <summary>
            /// The PO st.
            /// </summary>
            POST, 

            /// <summary>
            /// The DELETE.
            /// </summary>
            DELETE
        }

        public enum IntegrationPointName
        {
            notifications_per_day, 

            requests_per_day, 

            emails_per_day, 

            email_disable_message_location
        }

        public enum ObjectPropertyType
        {
            None = 0, 

            Integer = 1, 

            String = 2, 

            TextBlob = 3
        }

        #endregion
    }
}
