// Stand-in for the social network's Graph endpoint: objects and edges served from the in-memory tables
// (fields, limit, after, summary), the writes the app makes (POST/DELETE, uploads) and the batch endpoint.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiStandIn
{
    sealed class Graph
    {
        static readonly HashSet<string> Edges = new HashSet<string>
            { "friends", "mutualfriends", "photos", "feed", "invited", "attending", "maybe", "declined", "noreply" };
        static readonly Dictionary<string, string> Rsvp = new Dictionary<string, string>
            { ["attending"] = "attending", ["maybe"] = "unsure", ["declined"] = "declined", ["noreply"] = "not_replied" };

        readonly Store store;
        readonly Rest rest;

        public Graph(Store store, Rest rest) { this.store = store; this.rest = rest; }

        public static JObject Error(ApiError e) =>
            new JObject { ["error"] = new JObject { ["message"] = e.Message, ["type"] = e.Type, ["code"] = e.Code } };

        static string S(JToken t) => Store.S(t);

        static string Iso(JToken seconds) =>
            seconds == null || seconds.Type == JTokenType.Null ? null
            : DateTimeOffset.FromUnixTimeSeconds((long)seconds).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + "+0000";

        public (int, int) PictureSize(string id, string type)
        {
            switch (type)
            {
                case "square": case "small": return (50, 50);
                case "large": return (200, 200);
                case "thumbnail": return (130, 98);
                case "album": return (180, 135);
                case "cover": return (851, 315);
            }
            var photo = store.One("photo", "object_id", id);
            return photo == null ? (100, 100) : ((int)photo["src_big_width"], (int)photo["src_big_height"]);
        }

        public JToken Call(string method, string path, Dictionary<string, string> args, List<byte[]> files)
        {
            string Arg(string key) => args.TryGetValue(key, out var v) ? v : null;
            var me = store.UserForToken(Arg("access_token"));
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 && method == "POST" && Arg("batch") != null) return Batch(Arg("batch"), Arg("access_token"));
            if (parts.Length == 0 && method == "POST" && Arg("id") != null)
            {
                // A reply to a thread: POST /?id={thread}.
                var (threadKind, thread) = store.Find(Arg("id"));
                if (threadKind != "thread") throw new ApiError(100, "Unknown thread " + Arg("id"));
                return store.AddMessage(thread, me, Arg("message"), files)["message_id"];
            }
            if (parts.Length == 0 || parts.Length > 2) throw new ApiError(100, "Unsupported " + method + " request");
            string id = parts[0] == "me" ? me : parts[0], edge = parts.Length > 1 ? parts[1] : null;
            if (id == "search" && method == "GET") return Search(me, Arg);
            var (kind, row) = store.Find(id);
            if (row == null) throw new ApiError(100, "Unsupported " + method + " request. Object with ID '" + id + "' does not exist");
            if (edge != null && !Edges.Contains(edge) && method == "GET") throw new ApiError(100, "Unknown path components: /" + edge);
            switch (method)
            {
                case "GET":
                    return edge == null ? Select(me, kind, row, Arg("fields")) : Edge(me, kind, row, path, edge, Arg);
                case "POST":
                    return edge == null ? Edit(me, kind, row, Arg) : Create(me, kind, row, id, edge, Arg, files);
                case "DELETE":
                    if (edge == "likes") store.Like(me, kind, row, false);
                    else if (edge == null) store.DeleteObject(kind, row);
                    else throw new ApiError(100, "Unsupported delete request");
                    return true;
            }
            throw new ApiError(100, "Unsupported method " + method);
        }

        // ---- batch ----

        JArray Batch(string batch, string token)
        {
            var named = new Dictionary<string, JToken>();
            // Only a dotted path after "$." is recognised, so a wildcard reference such as
            // "{result=name:$.data.*.id}", which the real batch endpoint expands into a
            // comma-separated list, does not match the pattern and stays in the URL or body
            // unreplaced.
            string Resolve(string text) => Regex.Replace(text ?? "", @"\{result=([^:}]+):\$\.([\w.]+)\}",
                m => named.TryGetValue(m.Groups[1].Value, out var r) && r is JObject o ? S(o.SelectToken(m.Groups[2].Value)) ?? "" : "");
            var answers = new JArray();
            foreach (var entry in JArray.Parse(batch).OfType<JObject>())
            {
                string url = Resolve(S(entry["relative_url"])).TrimStart('/');
                int q = url.IndexOf('?');
                string path = q < 0 ? url : url.Substring(0, q);
                var args = new Dictionary<string, string>();
                foreach (var kv in Req.ParseForm(q < 0 ? "" : url.Substring(q + 1)).Concat(Req.ParseForm(Resolve(S(entry["body"]))))) args[kv.Key] = kv.Value;
                // Every operation runs with the batch's own access token, which replaces any
                // access_token given in its relative_url or body, whereas the real batch endpoint
                // lets each operation carry its own token.
                args["access_token"] = token;
                int code = 200;
                JToken body;
                try
                {
                    body = path.StartsWith("method/", StringComparison.OrdinalIgnoreCase)
                        ? rest.Call(path.Substring(7), args, new List<byte[]>())
                        : Call((S(entry["method"]) ?? "GET").ToUpperInvariant(), "/" + path, args, new List<byte[]>());
                }
                catch (ApiError e) { code = 400; body = Error(e); }
                if (!string.IsNullOrEmpty(S(entry["name"]))) named[S(entry["name"])] = body;
                // Each answer carries a single Content-Type header, and any ApiError becomes code
                // 400, whereas the real batch endpoint passes back each operation's own status
                // code and response headers.
                answers.Add(new JObject
                {
                    ["code"] = code,
                    ["headers"] = new JArray(new JObject { ["name"] = "Content-Type", ["value"] = "text/javascript; charset=UTF-8" }),
                    ["body"] = body.ToString(Formatting.None),
                });
            }
            return answers;
        }

        // ---- reading ----

        JObject Obj(string kind, JObject r, string me)
        {
            JObject From(string uid) => uid == null ? null : new JObject { ["id"] = uid, ["name"] = store.Name(uid) };
            JObject Picture(string id) => new JObject { ["data"] = new JObject { ["url"] = Store.Pic(id, "square"), ["is_silhouette"] = false } };
            JObject Cover(string id) => new JObject { ["id"] = id + "0", ["source"] = Store.Pic(id, "cover"), ["offset_y"] = 0 };
            switch (kind)
            {
                case "user":
                    string uid = S(r["uid"]);
                    return new JObject
                    {
                        ["id"] = uid, ["name"] = r["name"], ["first_name"] = r["first_name"], ["last_name"] = r["last_name"], ["username"] = r["username"],
                        ["gender"] = r["sex"], ["locale"] = r["locale"], ["birthday"] = r["birthday_date"], ["email"] = r["email"],
                        ["link"] = "https://m.facebook.com/" + uid, ["picture"] = Picture(uid), ["cover"] = Cover(uid), ["updated_time"] = Iso(r["profile_update_time"]),
                    };
                case "member":
                    var member = Obj("user", store.One("user", "uid", S(r["uid"])), me);
                    member["rsvp_status"] = r["rsvp_status"];
                    return member;
                case "page":
                    string pageId = S(r["page_id"]);
                    var page = store.FqlTable("page", me).First(p => S(p["page_id"]) == pageId);
                    return new JObject
                    {
                        ["id"] = pageId, ["name"] = r["name"], ["category"] = r["type"], ["likes"] = page["fan_count"],
                        ["were_here_count"] = page["were_here_count"], ["talking_about_count"] = page["talking_about_count"], ["location"] = r["location"],
                        ["phone"] = r["phone"], ["website"] = r["website"], ["about"] = r["about"], ["description"] = r["description"], ["can_post"] = true,
                        ["link"] = "https://m.facebook.com/" + pageId, ["picture"] = Picture(pageId), ["cover"] = Cover(pageId),
                    };
                case "event":
                    string eid = S(r["eid"]);
                    return new JObject
                    {
                        ["id"] = eid, ["name"] = r["name"], ["description"] = r["description"], ["start_time"] = Iso(r["start_time"]), ["end_time"] = Iso(r["end_time"] ?? r["start_time"]),
                        ["location"] = r["location"], ["venue"] = r["venue"], ["privacy"] = r["privacy"], ["owner"] = From(S(r["creator"])),
                        ["updated_time"] = Iso(r["update_time"]), ["picture"] = Picture(eid), ["cover"] = Cover(eid),
                    };
                case "album":
                    var album = store.FqlTable("album", me).First(a => S(a["aid"]) == S(r["aid"]));
                    return new JObject
                    {
                        ["id"] = r["object_id"], ["from"] = From(S(r["owner"])), ["name"] = r["name"], ["description"] = r["description"], ["location"] = r["location"],
                        ["link"] = r["link"], ["cover_photo"] = S(store.One("photo", "pid", S(album["cover_pid"]))?["object_id"]), ["count"] = album["size"],
                        ["type"] = r["type"], ["created_time"] = Iso(r["created"]), ["updated_time"] = Iso(r["modified"]), ["can_upload"] = album["can_upload"],
                    };
                case "photo":
                    var photo = store.PhotoRow(r, me);
                    return new JObject
                    {
                        ["id"] = r["object_id"], ["from"] = From(S(r["owner"])), ["name"] = r["caption"], ["picture"] = photo["src_small"], ["source"] = photo["src_big"],
                        ["width"] = r["src_big_width"], ["height"] = r["src_big_height"], ["link"] = r["link"], ["created_time"] = Iso(r["created"]),
                        ["updated_time"] = Iso(r["modified"]), ["album"] = new JObject { ["id"] = r["album_object_id"], ["name"] = S(store.One("album", "aid", S(r["aid"]))?["name"]) },
                        ["images"] = new JArray(new JObject { ["source"] = photo["src_big"], ["width"] = r["src_big_width"], ["height"] = r["src_big_height"] }),
                        ["likes"] = new JObject { ["count"] = photo["like_info"]["like_count"] }, ["comments"] = new JObject { ["count"] = photo["comment_info"]["comment_count"] },
                    };
                case "post":
                    string postId = S(r["post_id"]);
                    var attachment = r["attachment"] as JObject ?? new JObject();
                    var comments = store.Where("comment", "post_id", postId).Select(c => Obj("comment", c, me)).ToList();
                    var likers = store.Where("like", "post_id", postId).Select(l => From(S(l["user_id"]))).ToList();
                    return new JObject
                    {
                        ["id"] = postId, ["from"] = From(S(r["actor_id"])), ["to"] = S(r["target_id"]) == null ? null : new JObject { ["data"] = new JArray(From(S(r["target_id"]))) },
                        ["message"] = r["message"], ["type"] = r["type"], ["created_time"] = Iso(r["created_time"]), ["updated_time"] = Iso(r["updated_time"]),
                        ["object_id"] = attachment["media"]?.Select(m => m["photo"]?["fbid"]).FirstOrDefault(f => f != null), ["link"] = attachment["href"],
                        ["name"] = attachment["name"], ["description"] = attachment["description"], ["place"] = r["place"],
                        ["comments"] = new JObject { ["data"] = new JArray(comments), ["count"] = comments.Count },
                        ["likes"] = new JObject { ["data"] = new JArray(likers), ["count"] = likers.Count },
                    };
                case "comment":
                    var likes = store.Where("like", "object_id", S(r["post_fbid"])).ToList();
                    return new JObject
                    {
                        ["id"] = r["id"], ["from"] = From(S(r["fromid"])), ["message"] = r["text"], ["created_time"] = Iso(r["time"]), ["like_count"] = likes.Count,
                        ["user_likes"] = likes.Any(l => S(l["user_id"]) == me), ["can_remove"] = S(r["fromid"]) == me,
                    };
                default:
                    return new JObject { ["id"] = r["gid"] ?? r["thread_id"] ?? r["note_id"], ["name"] = r["name"] };
            }
        }

        // "fields=a,b.c,photos.fields(source)" gives (a, null), (b, c), (photos, source).
        static IEnumerable<(string name, string sub)> ParseFields(string fields)
        {
            int depth = 0, start = 0;
            var parts = new List<string>();
            for (int i = 0; i <= fields.Length; i++)
            {
                if (i == fields.Length || (fields[i] == ',' && depth == 0)) { parts.Add(fields.Substring(start, i - start).Trim()); start = i + 1; }
                else if (fields[i] == '(' || fields[i] == '{') depth++;
                else if (fields[i] == ')' || fields[i] == '}') depth--;
            }
            foreach (var part in parts.Where(p => p.Length > 0))
            {
                var m = Regex.Match(part, @"^(\w+)(?:\.fields\((.*)\)|\{(.*)\}|\.(.*))?$");
                if (m.Success) yield return (m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : null);
            }
        }

        JObject Select(string me, string kind, JObject row, string fields)
        {
            var full = Obj(kind, row, me);
            if (string.IsNullOrEmpty(fields)) return full;
            var result = new JObject { ["id"] = full["id"] };
            foreach (var (name, sub) in ParseFields(fields))
            {
                if (full[name] != null && !(Edges.Contains(name) && sub != null)) result[name] = full[name];
                else if (Edges.Contains(name) && kind != "member") result[name] = Edge(me, kind, row, S(full["id"]) + "/" + name, name, k => k == "fields" ? sub : null);
            }
            return result;
        }

        JObject Edge(string me, string kind, JObject row, string path, string edge, Func<string, string> arg)
        {
            string id = kind == "member" ? S(row["uid"]) : S(Obj(kind, row, me)["id"]);
            IEnumerable<(string, JObject)> Users(IEnumerable<string> ids) => ids.Select(u => store.One("user", "uid", u)).Where(u => u != null).Select(u => ("user", u));
            List<(string kind, JObject row)> items;
            JObject summary = null;
            switch (edge)
            {
                case "friends":
                    items = Users(store.FriendsOf(id)).ToList();
                    break;
                case "mutualfriends":
                    items = Users(store.FriendsOf(id).Where(store.FriendsOf(me).Contains)).ToList();
                    break;
                case "photos":
                    var tagged = new HashSet<string>(store.Where("photo_tag", "subject", id).Select(t => S(t["pid"])));
                    items = store.T("photo").Where(p => kind == "album" ? S(p["aid"]) == S(row["aid"]) : tagged.Contains(S(p["pid"])))
                        .OrderBy(p => (long?)p["position"] ?? 0).Select(p => ("photo", p)).ToList();
                    break;
                case "feed":
                    items = store.Where("stream", "source_id", id).Where(p => (int?)p["is_hidden"] != 1)
                        .OrderByDescending(p => (long)p["created_time"]).Select(p => ("post", p)).ToList();
                    break;
                default:
                    if (kind != "event") throw new ApiError(100, "Unknown path components: /" + edge);
                    var members = store.Where("event_member", "eid", id).ToList();
                    items = members.Where(m => edge == "invited" || S(m["rsvp_status"]) == Rsvp[edge]).Select(m => ("member", m)).ToList();
                    summary = new JObject { ["count"] = members.Count };
                    foreach (var (name, status) in Rsvp) summary[name + "_count"] = members.Count(m => S(m["rsvp_status"]) == status);
                    break;
            }
            return Page(me, items, path, arg, summary);
        }

        JObject Page(string me, List<(string kind, JObject row)> items, string path, Func<string, string> arg, JObject summary = null)
        {
            // The after cursor is read as a plain item offset, and the cursors written below are
            // offsets too, whereas real Graph API cursors are opaque strings; a real cursor fails
            // to parse here and the page restarts at offset 0.
            int offset = int.TryParse(arg("after") ?? arg("offset"), out var o) ? o : 0;
            // When no limit is given, the stub returns up to 5000 items in one page, whereas the
            // real Graph API pages edges at a far smaller default size, so a caller that never
            // sends limit gets whole edges at once here.
            int limit = int.TryParse(arg("limit"), out var l) ? l : 5000;
            var page = items.Skip(offset).Take(limit).ToList();
            var result = new JObject { ["data"] = new JArray(page.Select(i => Select(me, i.kind, i.row, arg("fields")))) };
            if (page.Count > 0)
            {
                var paging = new JObject { ["cursors"] = new JObject { ["before"] = offset.ToString(), ["after"] = (offset + page.Count).ToString() } };
                // The next link carries only limit and after and drops fields, access_token and
                // any other query arguments, whereas the real service's next links repeat the
                // original request's parameters.
                if (offset + page.Count < items.Count) paging["next"] = "https://graph.facebook.com/" + path.TrimStart('/') + "?limit=" + limit + "&after=" + (offset + page.Count);
                result["paging"] = paging;
            }
            if (summary != null && (arg("summary") == "1" || arg("summary") == "true")) result["summary"] = summary;
            return result;
        }

        JObject Search(string me, Func<string, string> arg)
        {
            var type = arg("type") ?? "user";
            var (table, column, kind) = type == "page" ? ("page", "page_id", "page") : type == "event" ? ("event", "eid", "event")
                : type == "group" ? ("group", "gid", "group") : type == "place" ? ("place", "page_id", "page") : ("user", "uid", "user");
            var rows = store.T(table).Where(r => (S(r["name"]) ?? "").Contains(arg("q") ?? "", StringComparison.OrdinalIgnoreCase))
                .Select(r => table == "place" ? store.One("page", "page_id", S(r["page_id"])) : r).Where(r => r != null).ToList();
            return Page(me, rows.Select(r => (kind, r)).ToList(), "search", arg);
        }

        // ---- writing ----

        // POST /{id}: edits an album, comment or post, or publishes an uploaded photo onto a post (target_post).
        JToken Edit(string me, string kind, JObject row, Func<string, string> arg)
        {
            switch (kind)
            {
                case "album":
                    foreach (var (column, name) in new[] { ("name", "name"), ("description", "description"), ("description", "message"), ("location", "location") })
                        if (arg(name) != null) row[column] = arg(name);
                    if (arg("privacy") != null) row["visible"] = S(JObject.Parse(arg("privacy"))["value"]);
                    row["modified"] = Store.Now;
                    break;
                case "comment":
                    if (arg("message") != null) row["text"] = arg("message");
                    break;
                case "post":
                    store.EditPost(row, arg);
                    break;
                case "photo":
                    if ((arg("name") ?? arg("message")) != null) row["caption"] = arg("name") ?? arg("message");
                    if (arg("published") != null) row["published"] = arg("published") != "0" && arg("published") != "false";
                    var post = store.One("stream", "post_id", arg("target_post"));
                    if (post != null)
                    {
                        var attachment = (JObject)post["attachment"];
                        if (attachment["media"] == null) attachment["media"] = new JArray();
                        ((JArray)attachment["media"]).Add(Store.PhotoMedia(row));
                        post["type"] = 247;
                        row["post_id"] = post["post_id"];
                    }
                    break;
            }
            return true;
        }

        // POST /{id}/{edge}: creates a comment, feed post, share, note, album, photo or thread, or likes, answers an
        // invitation or marks a jewel seen.
        JToken Create(string me, string kind, JObject row, string id, string edge, Func<string, string> arg, List<byte[]> files)
        {
            switch (edge)
            {
                case "comments":
                    return new JObject { ["id"] = store.AddComment(me, kind, row, arg("message"))["id"] };
                case "likes":
                    store.Like(me, kind, row, true);
                    return true;
                case "feed":
                    var link = arg("link");
                    if (string.IsNullOrWhiteSpace(arg("message")) && link == null && string.IsNullOrEmpty(arg("place")) && string.IsNullOrWhiteSpace(arg("tags")))
                        throw new ApiError(100, "(#100) Missing message or attachment");
                    var attachment = link == null ? null : new JObject
                    {
                        ["name"] = arg("name") ?? link, ["href"] = link, ["caption"] = arg("caption"), ["description"] = arg("description"),
                        ["media"] = arg("picture") == null ? new JArray() : new JArray(new JObject { ["type"] = "link", ["src"] = arg("picture"), ["href"] = link }),
                    };
                    int type = link != null ? 80 : id == me ? 46 : kind == "group" ? 308 : 56;
                    var post = store.AddPost(me, id, arg("message"), type, attachment, arg("privacy"));
                    store.EditPost(post, k => k == "message" || k == "privacy" ? null : arg(k));
                    if (arg("published") == "0" || arg("published") == "false") { post["is_published"] = 0; post["is_hidden"] = 1; }
                    return new JObject { ["id"] = post["post_id"] };
                case "sharedposts":
                    var original = (JObject)row["attachment"];
                    var shared = new JObject
                    {
                        ["name"] = store.Name(S(row["actor_id"])), ["href"] = row["permalink"], ["description"] = row["message"],
                        ["caption"] = original?["caption"], ["media"] = original?["media"]?.DeepClone() ?? new JArray(),
                    };
                    var share = store.AddPost(me, arg("to") ?? me, arg("message"), 80, shared, arg("privacy"));
                    share["parent_post_id"] = row["post_id"];
                    return new JObject { ["id"] = share["post_id"] };
                case "notes":
                    string noteId = store.NewId();
                    store.T("note").Add(new JObject
                    {
                        ["note_id"] = noteId, ["uid"] = me, ["title"] = arg("subject") ?? "", ["content"] = arg("message") ?? "",
                        ["created_time"] = Store.Now, ["updated_time"] = Store.Now,
                    });
                    return new JObject { ["id"] = noteId };
                case "albums":
                    string albumId = store.NewId();
                    store.T("album").Add(new JObject
                    {
                        ["aid"] = me + "_" + albumId, ["object_id"] = albumId, ["owner"] = me, ["name"] = arg("name") ?? "", ["description"] = arg("description") ?? arg("message") ?? "",
                        ["location"] = arg("location") ?? "", ["type"] = "normal", ["created"] = Store.Now, ["modified"] = Store.Now,
                        ["visible"] = arg("privacy") == null ? "friends" : S(JObject.Parse(arg("privacy"))["value"]), ["link"] = "https://m.facebook.com/album/" + albumId,
                    });
                    return new JObject { ["id"] = albumId };
                case "photos":
                    return Upload(me, kind, row, id, arg, files);
                case "threads":
                    var to = JArray.Parse(arg("to") ?? "[]").Select(S).ToList();
                    var thread = to.Count == 1 ? store.MyThreads(me).FirstOrDefault(t => S(t["single_recipient"]) == to[0]) : null;
                    if (thread == null)
                    {
                        string threadId = store.NewId();
                        var people = new JArray(new[] { me }.Concat(to).Select(u => u.Contains('@') ? new JObject { ["email"] = u, ["name"] = u } : store.Participant(u)));
                        thread = new JObject
                        {
                            ["thread_id"] = "t_id." + threadId, ["thread_fbid"] = threadId, ["title"] = "", ["subject"] = "", ["can_reply"] = true, ["is_subscribed"] = true,
                            ["unread"] = false, ["unseen"] = 0, ["archived"] = false, ["num_unread"] = 0, ["senders"] = new JArray(), ["participants"] = people,
                            ["object_participants"] = new JArray(), ["single_recipient"] = to.Count == 1 ? to[0] : null, ["tags"] = new JArray("inbox"),
                            ["link"] = "https://m.facebook.com/messages/" + threadId, ["admin_snippet"] = "",
                        };
                        store.T("unified_thread").Add(thread);
                    }
                    var message = store.AddMessage(thread, me, arg("message"), files);
                    return new JObject { ["tid"] = thread["thread_id"], ["id"] = message["message_id"] };
                case "attending":
                case "maybe":
                case "declined":
                    var member = store.Where("event_member", "eid", id).FirstOrDefault(m => S(m["uid"]) == me);
                    if (member == null) store.T("event_member").Add(member = new JObject { ["eid"] = id, ["uid"] = me });
                    member["rsvp_status"] = Rsvp[edge];
                    return true;
                case "friendrequests":
                    foreach (var r in store.Where("friend_request", "uid_to", me)) r["unread"] = 0;
                    return true;
                case "inbox":
                    foreach (var t in store.MyThreads(me)) t["unseen"] = 0;
                    return true;
                case "notifications":
                    foreach (var n in store.Where("notification", "recipient_id", me)) n["is_unseen"] = 0;
                    return true;
            }
            throw new ApiError(100, "Unsupported post request: /" + edge);
        }

        // POST /{album|user|group|page}/photos (multipart): one photo row per file part; published photos get a feed story.
        JObject Upload(string me, string kind, JObject row, string id, Func<string, string> arg, List<byte[]> files)
        {
            if (files.Count == 0) throw new ApiError(324, "Requires upload file");
            bool published = arg("published") != "0" && arg("published") != "false";
            var photos = files.Select(f => store.AddPhoto(me, kind == "album" ? row : null, arg("message"), kind == "page" ? id : arg("place"), published)).ToList();
            var tags = arg("tags") == null ? new List<string>()
                : arg("tags").TrimStart().StartsWith("[") ? JArray.Parse(arg("tags")).Select(t => S(t["tag_uid"])).ToList()
                : arg("tags").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            if (kind == "group" || kind == "page") tags.Add(id); // the app finds group and page photos by their tag
            foreach (var photo in photos)
                foreach (var uid in tags)
                    store.T("photo_tag").Add(new JObject { ["pid"] = photo["pid"], ["subject"] = uid, ["text"] = store.Name(uid), ["xcoord"] = 50.0, ["ycoord"] = 50.0, ["created"] = Store.Now });
            JObject post = null;
            if (published)
            {
                var album = store.One("album", "aid", S(photos[0]["aid"]));
                post = store.AddPost(me, kind == "user" || kind == "group" ? id : me, arg("message"), 247,
                    new JObject { ["name"] = album["name"], ["href"] = album["link"], ["media"] = new JArray(photos.Select(Store.PhotoMedia)) }, arg("privacy"));
                post["place"] = photos[0]["place"];
                foreach (var photo in photos) photo["post_id"] = post["post_id"];
            }
            return new JObject { ["id"] = photos[0]["object_id"], ["object_id"] = photos[0]["object_id"], ["post_id"] = post?["post_id"] };
        }
    }
}
