// Stand-in for the social network's data: in-memory tables loaded from seed.json, the accounts and their tokens,
// and the FQL view of the tables (derived columns such as like and comment counts follow the stored rows).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ApiStandIn
{
    sealed class ApiError : Exception
    {
        public ApiError(int code, string message, string type = "GraphMethodException", string data = null) : base(message)
        {
            Code = code; Type = type; Data = data;
        }
        public int Code { get; }
        public string Type { get; }
        public new string Data { get; }
    }

    sealed class Store
    {
        static readonly HashSet<string> TimeColumns = new HashSet<string>
            { "created_time", "updated_time", "time", "created", "modified", "timestamp", "start_time", "end_time", "update_time", "profile_update_time" };

        readonly Dictionary<string, List<JObject>> tables = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        JArray accounts;
        long nextId = 10000000;

        public static Store Load(string path)
        {
            var seed = JObject.Parse(File.ReadAllText(path));
            var store = new Store { accounts = (JArray)seed["accounts"] ?? new JArray() };
            // Seed times are unix seconds (milliseconds for messages) around base_time; they are moved so that base_time is now.
            long delta = seed["base_time"] == null ? 0 : Now - (long)seed["base_time"];
            foreach (var table in ((JObject)seed["tables"]).Properties())
            {
                var rows = table.Value.Children<JObject>().ToList();
                foreach (var p in rows.SelectMany(r => r.Descendants().OfType<JProperty>()).Where(p => TimeColumns.Contains(p.Name) && p.Value.Type == JTokenType.Integer).ToList())
                    p.Value = (long)p.Value + ((long)p.Value > 100000000000 ? delta * 1000 : delta);
                store.tables[table.Name] = rows;
            }
            return store;
        }

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public static long NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public string NewId() => (++nextId).ToString();
        public static string S(JToken t) => t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString();
        public static string Pic(string id, string type) => "https://graph.facebook.com/" + id + "/picture?type=" + type;

        public List<JObject> T(string name)
        {
            if (!tables.TryGetValue(name, out var rows)) tables[name] = rows = new List<JObject>();
            return rows;
        }

        public IEnumerable<JObject> Where(string table, string column, string value) => T(table).Where(r => S(r[column]) == value);
        public JObject One(string table, string column, string value) => Where(table, column, value).FirstOrDefault();
        public void Remove(string table, Func<JObject, bool> match) => T(table).RemoveAll(r => match(r));
        public HashSet<string> FriendsOf(string uid) => new HashSet<string>(Where("friend", "uid1", uid).Select(r => S(r["uid2"])));

        public string Name(string id)
        {
            var row = One("user", "uid", id) ?? One("page", "page_id", id) ?? One("group", "gid", id) ?? One("event", "eid", id);
            return S(row?["name"]);
        }

        public JObject Participant(string uid) => new JObject { ["user_id"] = uid, ["name"] = Name(uid), ["email"] = S(One("user", "uid", uid)?["email"]) };

        // ---- accounts ----

        public JObject Account(string email) =>
            accounts.OfType<JObject>().FirstOrDefault(a => string.Equals(S(a["email"]), email?.Trim(), StringComparison.OrdinalIgnoreCase));

        // A token names its user and is the same after a restart, so a signed-in phone stays signed in.
        public static string TokenFor(JObject account) =>
            "AT" + S(account["uid"]) + "x" + Hash(S(account["uid"]) + "|" + S(account["email"]) + "|" + S(account["password"])).Substring(0, 20);

        // The signed-in user a signed call's token names; an unknown token is the invalid-token error of both endpoints.
        public string UserForToken(string token) =>
            (string.IsNullOrEmpty(token) ? null : accounts.OfType<JObject>().Where(a => TokenFor(a) == token).Select(a => S(a["uid"])).FirstOrDefault())
            ?? throw new ApiError(190, "Invalid OAuth 2.0 Access Token", "OAuthException");

        public static string Hash(string text) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        // ---- objects by id ----

        static readonly (string kind, string table, string column)[] Kinds =
        {
            ("user", "user", "uid"), ("page", "page", "page_id"), ("group", "group", "gid"), ("event", "event", "eid"),
            ("album", "album", "object_id"), ("photo", "photo", "object_id"), ("post", "stream", "post_id"), ("comment", "comment", "id"),
            ("note", "note", "note_id"), ("thread", "unified_thread", "thread_id"), ("thread", "unified_thread", "thread_fbid"),
            ("album", "album", "aid"), ("photo", "photo", "pid"),
        };

        public (string kind, JObject row) Find(string id)
        {
            foreach (var (kind, table, column) in Kinds)
            {
                var row = One(table, column, id);
                if (row != null) return (kind, row);
            }
            return (null, null);
        }

        // ---- the FQL view ----

        public IEnumerable<JObject> FqlTable(string name, string me)
        {
            var friends = FriendsOf(me);
            switch (name.ToLowerInvariant())
            {
                case "stream":
                    var visible = new HashSet<string>(friends) { me };
                    visible.UnionWith(Where("group_member", "uid", me).Select(r => S(r["gid"])));
                    visible.UnionWith(Where("page_fan", "uid", me).Select(r => S(r["page_id"])));
                    return T("stream").Select(r => StreamRow(r, me, visible));
                case "stream_filter":
                    // Only the News Feed filter exists here, whereas the real FQL stream_filter
                    // table also lists filters for friend lists and applications.
                    return new[] { new JObject { ["uid"] = me, ["filter_key"] = "nf", ["name"] = "News Feed", ["type"] = "newsfeed" } };
                case "user":
                    return T("user").Select(r => UserRow(r, me, friends));
                case "profile":
                    return T("user").Select(r => Profile(S(r["uid"]), r, "user", S(r["uid"]) == me || friends.Contains(S(r["uid"]))))
                        .Concat(T("page").Select(r => Profile(S(r["page_id"]), r, "page", true)))
                        .Concat(T("group").Select(r => Profile(S(r["gid"]), r, "group", true)))
                        .Concat(T("event").Select(r => Profile(S(r["eid"]), r, "event", true)));
                case "page":
                    return T("page").Select(PageRow);
                case "place":
                    return T("place").Select(r => With(r, "pic_square", Pic(S(r["page_id"]), "square")));
                case "group":
                    return T("group").Select(r => With(With(With(r, "pic_small", Pic(S(r["gid"]), "small")), "icon34", Pic(S(r["gid"]), "square")), "icon68", Pic(S(r["gid"]), "normal")));
                case "event":
                    return T("event").Select(r => With(With(r, "pic_square", Pic(S(r["eid"]), "square")), "pic_big", Pic(S(r["eid"]), "large")));
                case "album":
                    return T("album").Select(r => AlbumRow(r, me));
                case "photo":
                    return T("photo").Select(r => PhotoRow(r, me));
                case "photo_src":
                    return T("photo").Select(r => PhotoRow(r, me)).SelectMany(p => new[]
                    {
                        new JObject { ["photo_id"] = p["object_id"], ["src"] = p["src_big"], ["width"] = p["src_big_width"], ["height"] = p["src_big_height"], ["size"] = "n" },
                        new JObject { ["photo_id"] = p["object_id"], ["src"] = p["src_small"], ["width"] = 130, ["height"] = 130 * (int)p["src_big_height"] / Math.Max(1, (int)p["src_big_width"]), ["size"] = "t" },
                    });
                case "comment":
                    return T("comment").Select(r =>
                    {
                        var likes = Where("like", "object_id", S(r["post_fbid"])).ToList();
                        var o = (JObject)r.DeepClone();
                        o["likes"] = likes.Count;
                        o["user_likes"] = likes.Any(l => S(l["user_id"]) == me);
                        // can_like is fixed to true for every viewer, while the real service
                        // decides it per viewer and object.
                        o["can_like"] = true;
                        o["can_remove"] = S(r["fromid"]) == me;
                        return o;
                    });
                case "unified_thread":
                    return MyThreads(me);
                case "unified_message":
                case "unified_thread_action":
                    var mine = new HashSet<string>(MyThreads(me).Select(t => S(t["thread_id"])));
                    return T(name).Where(r => mine.Contains(S(r["thread_id"])));
                case "unified_message_count":
                    return new[] { "inbox", "other" }.Select(f => new JObject
                    {
                        ["folder"] = f,
                        ["unread_count"] = MyThreads(me).Count(t => t["tags"].Values<string>().Contains(f) && (bool)t["unread"] && !(bool)t["archived"]),
                    });
                case "checkin_activity":
                    return T("checkin").Where(c => friends.Contains(S(c["author_uid"])))
                        .Select(c => new JObject { ["checkin_id"] = c["checkin_id"], ["actor_uid"] = c["author_uid"], ["filter"] = "friend_activity" });
                case "place_here_now":
                    return T("checkin").Where(c => (long)c["timestamp"] > Now - 3 * 3600)
                        .Select(c => new JObject { ["page_id"] = c["page_id"], ["actor_uid"] = c["author_uid"] });
                case "user_settings":
                case "privacy_setting":
                case "messaging_favorite":
                    return T(name).Where(r => r["uid"] == null || S(r["uid"]) == me);
                default:
                    return tables.TryGetValue(name, out var rows) ? rows : null;
            }
        }

        static JObject With(JObject row, string column, JToken value)
        {
            var o = (JObject)row.DeepClone();
            o[column] ??= value;
            return o;
        }

        public IEnumerable<JObject> MyThreads(string me) =>
            T("unified_thread").Where(t => t["participants"].Any(p => S(p["user_id"]) == me)).OrderByDescending(t => (long)t["timestamp"]);

        JObject StreamRow(JObject r, string me, HashSet<string> visible)
        {
            string id = S(r["post_id"]);
            var likes = Where("like", "post_id", id).ToList();
            var o = (JObject)r.DeepClone();
            o["likes"] = new JObject { ["count"] = likes.Count, ["user_likes"] = likes.Any(l => S(l["user_id"]) == me), ["can_like"] = true, ["href"] = "" };
            o["comments"] = new JObject
            {
                ["count"] = Where("comment", "post_id", id).Count(), ["can_post"] = true,
                ["can_remove"] = S(r["actor_id"]) == me || S(r["source_id"]) == me, ["data"] = new JArray(),
            };
            o["filter_key"] = visible.Contains(S(r["actor_id"])) || visible.Contains(S(r["source_id"])) ? "nf" : "other";
            return o;
        }

        JObject UserRow(JObject r, string me, HashSet<string> myFriends)
        {
            string uid = S(r["uid"]);
            var o = (JObject)r.DeepClone();
            foreach (var (column, type) in new[] { ("pic_square", "square"), ("pic_small", "small"), ("pic", "normal"), ("pic_big", "normal"), ("pic_large", "large") })
                o[column] ??= Pic(uid, type);
            o["pic_cover"] ??= new JObject { ["cover_id"] = uid + "0", ["source"] = Pic(uid, "cover"), ["offset_y"] = "0" };
            o["can_post"] = uid == me || myFriends.Contains(uid);
            o["type"] = "user";
            return o;
        }

        JObject PageRow(JObject r)
        {
            var o = With(r, "pic_square", Pic(S(r["page_id"]), "square"));
            o["pic_cover"] ??= new JObject { ["cover_id"] = S(r["page_id"]) + "0", ["source"] = Pic(S(r["page_id"]), "cover"), ["offset_y"] = "0" };
            o["fan_count"] = Where("page_fan", "page_id", S(r["page_id"])).Count() + ((long?)r["fan_count"] ?? 0);
            o["were_here_count"] ??= One("place", "page_id", S(r["page_id"]))?["checkin_count"] ?? 0;
            o["talking_about_count"] ??= 0;
            o["is_community_page"] ??= false;
            return o;
        }

        JObject Profile(string id, JObject r, string type, bool canPost) => new JObject
        {
            ["id"] = id, ["name"] = r["name"], ["username"] = r["username"], ["type"] = type, ["can_post"] = canPost,
            ["pic_square"] = Pic(id, "square"), ["pic_big"] = Pic(id, "normal"), ["pic"] = Pic(id, "normal"),
        };

        JObject AlbumRow(JObject r, string me)
        {
            var photos = Where("photo", "aid", S(r["aid"])).ToList();
            var o = (JObject)r.DeepClone();
            o["size"] = o["photo_count"] = photos.Count;
            o["cover_pid"] ??= photos.Select(p => p["pid"]).FirstOrDefault();
            o["can_upload"] = S(r["owner"]) == me && S(r["type"]) != "profile";
            return o;
        }

        public JObject PhotoRow(JObject r, string me)
        {
            string id = S(r["object_id"]);
            var likes = Where("like", "object_id", id).ToList();
            var o = (JObject)r.DeepClone();
            o["src_small"] ??= Pic(id, "thumbnail");
            o["src"] ??= Pic(id, "album");
            o["src_big"] ??= Pic(id, "normal");
            // can_comment, can_like (next line) and can_tag are fixed to true for every viewer,
            // where the real service decides them per viewer and privacy setting.
            o["comment_info"] = new JObject { ["can_comment"] = true, ["comment_count"] = Where("comment", "object_id", id).Count() };
            o["like_info"] = new JObject { ["can_like"] = true, ["like_count"] = likes.Count, ["user_likes"] = likes.Any(l => S(l["user_id"]) == me) };
            o["can_tag"] = true;
            o["can_delete"] = S(r["owner"]) == me;
            o["aid_cursor"] = o["position"];
            return o;
        }

        // ---- writes shared by the REST methods and the Graph paths ----

        static JObject Privacy(string json)
        {
            var value = json == null ? "ALL_FRIENDS" : Store.S(JObject.Parse(json)["value"]) ?? "ALL_FRIENDS";
            var names = new Dictionary<string, string> { ["EVERYONE"] = "Public", ["ALL_FRIENDS"] = "Friends", ["FRIENDS_OF_FRIENDS"] = "Friends of Friends", ["SELF"] = "Only Me" };
            return new JObject { ["value"] = value, ["description"] = names.TryGetValue(value, out var d) ? d : "Custom" };
        }

        public JObject AddPost(string actor, string source, string message, int type, JObject attachment = null, string privacy = null)
        {
            string id = NewId(), postId = source + "_" + id;
            var row = new JObject
            {
                ["post_id"] = postId, ["actor_id"] = actor, ["source_id"] = source, ["target_id"] = source == actor ? null : source,
                ["message"] = message ?? "", ["attachment"] = attachment ?? new JObject(), ["type"] = type, ["app_id"] = "",
                ["created_time"] = Now, ["updated_time"] = Now, ["tagged_ids"] = new JArray(), ["with_tags"] = new JArray(),
                ["privacy"] = Privacy(privacy), ["is_hidden"] = 0, ["is_published"] = 1,
                ["permalink"] = "https://m.facebook.com/" + source + "/posts/" + id, ["share_info"] = new JObject { ["can_share"] = true },
            };
            T("stream").Add(row);
            return row;
        }

        public void EditPost(JObject post, Func<string, string> arg)
        {
            if (arg("message") != null) post["message"] = arg("message");
            if (arg("privacy") != null) post["privacy"] = Privacy(arg("privacy"));
            if (arg("place") != null) post["place"] = arg("place");
            if (arg("tags") != null) post["tagged_ids"] = post["with_tags"] = new JArray(arg("tags").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            post["is_published"] = 1;
            post["is_hidden"] = 0;
            post["updated_time"] = Now;
        }

        // Likes of a post are keyed by its post_id, of a comment by its fbid, of anything else by its object id.
        (string column, string value) LikeKey(string kind, JObject row) =>
            kind == "post" ? ("post_id", S(row["post_id"])) : kind == "comment" ? ("object_id", S(row["post_fbid"]))
            : ("object_id", S(row["object_id"] ?? row["uid"] ?? row["page_id"] ?? row["note_id"]));

        public void Like(string me, string kind, JObject row, bool on)
        {
            var (column, value) = LikeKey(kind, row);
            Remove("like", l => S(l[column]) == value && S(l["user_id"]) == me);
            if (!on) return;
            T("like").Add(new JObject
            {
                ["object_id"] = column == "post_id" ? value.Substring(value.IndexOf('_') + 1) : value, ["post_id"] = column == "post_id" ? value : "",
                ["user_id"] = me, ["object_type"] = kind == "post" ? "stream" : kind,
            });
        }

        public JObject AddComment(string me, string kind, JObject row, string message)
        {
            var (column, value) = LikeKey(kind, row);
            string fbid = column == "post_id" ? value.Substring(value.IndexOf('_') + 1) : value, n = NewId();
            var comment = new JObject
            {
                ["id"] = fbid + "_" + n, ["post_id"] = column == "post_id" ? value : "", ["object_id"] = fbid, ["fromid"] = me,
                ["time"] = Now, ["text"] = message ?? "", ["post_fbid"] = n, ["text_tags"] = new JArray(),
            };
            T("comment").Add(comment);
            if (kind == "post") row["updated_time"] = Now;
            return comment;
        }

        public JObject AddPhoto(string me, JObject album, string caption, string place, bool published)
        {
            if (album == null)
            {
                album = Where("album", "owner", me).FirstOrDefault(a => S(a["type"]) == "mobile");
                if (album == null)
                {
                    string aid = NewId();
                    album = new JObject
                    {
                        ["aid"] = me + "_" + aid, ["object_id"] = aid, ["owner"] = me, ["name"] = "Mobile Uploads", ["type"] = "mobile", ["created"] = Now,
                        ["modified"] = Now, ["description"] = "", ["location"] = "", ["visible"] = "friends", ["link"] = "https://m.facebook.com/album/" + aid,
                    };
                    T("album").Add(album);
                }
            }
            string id = NewId();
            var photo = new JObject
            {
                ["pid"] = S(album["owner"]) + "_" + id, ["object_id"] = id, ["aid"] = album["aid"], ["album_object_id"] = album["object_id"], ["owner"] = album["owner"],
                ["caption"] = caption ?? "", ["created"] = Now, ["modified"] = Now, ["src_big_width"] = 960, ["src_big_height"] = 720,
                ["link"] = "https://m.facebook.com/photo/" + id, ["position"] = Where("photo", "aid", S(album["aid"])).Count() + 1, ["place"] = place, ["published"] = published,
            };
            T("photo").Add(photo);
            album["modified"] = Now;
            return photo;
        }

        public static JObject PhotoMedia(JObject photo) => new JObject
        {
            ["type"] = "photo", ["src"] = Pic(S(photo["object_id"]), "album"), ["href"] = photo["link"],
            ["photo"] = new JObject { ["fbid"] = photo["object_id"], ["pid"] = photo["pid"], ["owner"] = photo["owner"] },
        };

        public JObject AddMessage(JObject thread, string me, string body, List<byte[]> files)
        {
            string id = "m_id." + NewId();
            var attachments = new JObject();
            foreach (var file in files)
            {
                string att = NewId();
                // The preview goes into the attachment viewer's page URI, where the app's URI mapper takes "?type=" for a toast link.
                attachments[att] = new JObject
                {
                    ["id"] = att, ["type"] = "image", ["mime_type"] = "image/jpeg", ["filename"] = "image-" + att + ".jpg",
                    ["image_data"] = new JObject { ["width"] = 960, ["height"] = 720, ["url"] = Pic(att, "normal"), ["preview_url"] = "https://graph.facebook.com/" + att + "/picture" },
                };
            }
            var message = new JObject
            {
                ["message_id"] = id, ["thread_id"] = thread["thread_id"], ["subject"] = "", ["body"] = body ?? "", ["unread"] = false,
                ["recipients"] = new JArray(thread["participants"].Select(p => p["user_id"])), ["sender"] = Participant(me), ["timestamp"] = NowMs,
                ["object_sender"] = null, ["shares"] = new JArray(), ["share_map"] = new JObject(),
                ["attachments"] = new JArray(attachments.Properties().Select(p => p.Name)), ["attachment_map"] = attachments,
            };
            T("unified_message").Add(message);
            thread["snippet"] = body ?? "";
            thread["timestamp"] = NowMs;
            thread["archived"] = false;
            thread["unread"] = false;
            thread["num_unread"] = 0;
            if (thread["senders"].All(p => S(p["user_id"]) != me)) ((JArray)thread["senders"]).Add(Participant(me));
            return message;
        }

        public void AddAction(JObject thread, string me, int type, IEnumerable<string> users) =>
            T("unified_thread_action").Add(new JObject
            {
                ["thread_id"] = thread["thread_id"], ["type"] = type, ["actor"] = Participant(me),
                ["users"] = new JArray(users.Select(Participant)), ["timestamp"] = NowMs,
            });

        public void DeleteObject(string kind, JObject row)
        {
            switch (kind)
            {
                case "post":
                    string postId = S(row["post_id"]);
                    Remove("comment", c => S(c["post_id"]) == postId);
                    Remove("like", l => S(l["post_id"]) == postId);
                    break;
                case "album":
                    foreach (var photo in Where("photo", "aid", S(row["aid"])).ToList()) DeleteObject("photo", photo);
                    break;
                case "photo":
                    Remove("photo_tag", t => S(t["pid"]) == S(row["pid"]));
                    Remove("comment", c => S(c["object_id"]) == S(row["object_id"]));
                    break;
                case "thread":
                    Remove("unified_message", m => S(m["thread_id"]) == S(row["thread_id"]));
                    Remove("unified_thread_action", m => S(m["thread_id"]) == S(row["thread_id"]));
                    break;
            }
            foreach (var rows in tables.Values) rows.Remove(row);
        }
    }
}
