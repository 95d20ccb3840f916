// Stand-in for the social network's REST endpoint (restserver.php?method=...): sign-in, FQL and the other
// methods the app names, each reading or changing the in-memory tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiStandIn
{
    sealed class Rest
    {
        readonly Store store;

        public Rest(Store store) { this.store = store; }

        public static JObject Error(ApiError e, Dictionary<string, string> args)
        {
            var error = new JObject
            {
                ["error_code"] = e.Code,
                ["error_msg"] = e.Message,
                ["request_args"] = new JArray(args.Where(kv => kv.Key != "password").Select(kv => new JObject { ["key"] = kv.Key, ["value"] = kv.Value })),
            };
            if (e.Data != null) error["error_data"] = e.Data;
            return error;
        }

        public JToken Call(string method, Dictionary<string, string> args, List<byte[]> files)
        {
            string Arg(string key) => args.TryGetValue(key, out var v) ? v : null;
            method = method.ToLowerInvariant();
            if (method == "auth.getmachineid")
                return new JObject { ["machine_id"] = Store.Hash("machine|" + Arg("persistent_id")).Substring(0, 24) };
            if (method == "auth.login")
            {
                var account = store.Account(Arg("email"));
                if (account == null || Store.S(account["password"]) != Arg("password")) throw new ApiError(401, "Invalid username or password");
                if (account["login_error"] != null) throw new ApiError((int)account["login_error"], Store.S(account["login_error_msg"]));
                string uid = Store.S(account["uid"]), token = Store.TokenFor(account);
                return new JObject { ["session_key"] = "5." + token, ["uid"] = uid, ["secret"] = Store.Hash(token).Substring(0, 32), ["access_token"] = token };
            }
            var me = store.UserForToken(Arg("access_token"));
            try { return Signed(method, Arg, files, me); }
            catch (FqlException e) { throw new ApiError(e.Code, e.Message); }
            catch (JsonException e) { throw new ApiError(100, "Invalid parameter: " + e.Message); }
        }

        JToken Signed(string method, Func<string, string> arg, List<byte[]> files, string me)
        {
            var s = store;
            List<string> Ids(string key) =>
                arg(key) == null ? new List<string>() : arg(key).TrimStart().StartsWith("[") ? JArray.Parse(arg(key)).Select(Store.S).ToList()
                : arg(key).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            IEnumerable<JObject> Threads() => Ids("tids").Select(t => s.Find(t)).Where(f => f.kind == "thread").Select(f => f.row);
            JObject Photo() => s.One("photo", "pid", arg("pid")) ?? s.One("photo", "object_id", arg("pid")) ?? throw new ApiError(100, "Invalid photo id");

            switch (method)
            {
                case "fql.query":
                    return new FqlEngine(t => s.FqlTable(t, me)).Query(arg("query"), me);
                case "fql.multiquery":
                    return new FqlEngine(t => s.FqlTable(t, me)).MultiQuery(JObject.Parse(arg("queries") ?? "{}"), me);

                case "pages.addfan":
                    if (s.Where("page_fan", "uid", me).All(f => Store.S(f["page_id"]) != arg("page_id")))
                        s.T("page_fan").Add(new JObject { ["uid"] = me, ["page_id"] = arg("page_id") });
                    return true;
                case "pages.removefan":
                    s.Remove("page_fan", f => Store.S(f["uid"]) == me && Store.S(f["page_id"]) == arg("page_id"));
                    return true;

                case "photos.addlike":
                    s.Like(me, "photo", Photo(), true);
                    return true;
                case "photos.removelike":
                    s.Like(me, "photo", Photo(), false);
                    return true;
                case "photos.addtag":
                    var tagged = arg("tag_uid");
                    s.T("photo_tag").Add(new JObject
                    {
                        ["pid"] = Photo()["pid"], ["subject"] = tagged, ["text"] = tagged != null ? s.Name(tagged) : arg("tag_text"),
                        ["xcoord"] = double.Parse(arg("x") ?? "50", CultureInfo.InvariantCulture), ["ycoord"] = double.Parse(arg("y") ?? "50", CultureInfo.InvariantCulture), ["created"] = Store.Now,
                    });
                    return true;
                case "photos.cropprofilepic":
                    var user = s.One("user", "uid", me);
                    user["profile_pid"] = Photo()["pid"];
                    user["profile_update_time"] = Store.Now;
                    return Store.S(user["profile_pid"]);

                case "places.setlastlocation":
                    s.One("user", "uid", me)["last_location"] = JObject.Parse(arg("coords") ?? "{}");
                    return "1";
                case "places.setflag":
                    s.T("place_flag").Add(new JObject { ["page_id"] = arg("page_id"), ["uid"] = me, ["flag"] = arg("flag"), ["value"] = arg("value") });
                    return "1";
                case "places.checkin":
                    return Checkin(me, arg, Ids("tagged_uids"));
                case "places.create":
                    return CreatePlace(me, arg, Ids("override_ids"));

                case "messaging.mark":
                    bool state = !string.Equals(arg("state"), "false", StringComparison.OrdinalIgnoreCase);
                    foreach (var t in Threads())
                    {
                        if (arg("mark") == "archived") t["archived"] = state;
                        else { t["unread"] = !state; t["num_unread"] = state ? 0 : 1; t["unseen"] = 0; }
                    }
                    return 1;
                case "messaging.unsubscribe":
                    foreach (var t in Threads())
                    {
                        t["is_subscribed"] = false;
                        s.AddAction(t, me, 0, new[] { me });
                    }
                    return 1;
                case "messaging.subscribe":
                    var thread = s.Find(arg("tid")).row ?? throw new ApiError(100, "Invalid thread id");
                    var added = Ids("recipients").Where(u => thread["participants"].All(p => Store.S(p["user_id"]) != u)).ToList();
                    foreach (var u in added) ((JArray)thread["participants"]).Add(s.Participant(u));
                    if (added.Count > 0) s.AddAction(thread, me, 1, added);
                    return 1;
                case "messaging.delete":
                    foreach (var t in Threads().ToList()) s.DeleteObject("thread", t);
                    return 1;

                case "notifications.markread":
                    foreach (var id in Ids("notification_ids"))
                        foreach (var n in s.Where("notification", "notification_id", id)) { n["is_unread"] = false; n["is_unseen"] = 0; }
                    return true;

                case "friends.add":
                    if (!s.FriendsOf(me).Contains(arg("uid")) && !s.Where("friend_request", "uid_from", me).Any(r => Store.S(r["uid_to"]) == arg("uid")))
                        s.T("friend_request").Add(new JObject { ["uid_from"] = me, ["uid_to"] = arg("uid"), ["unread"] = 1, ["time"] = Store.Now });
                    return true;
                case "friends.confirm":
                    if (!s.Where("friend_request", "uid_to", me).Any(r => Store.S(r["uid_from"]) == arg("uid"))) throw new ApiError(100, "No friend request from this user");
                    s.Remove("friend_request", r => Store.S(r["uid_from"]) == arg("uid") && Store.S(r["uid_to"]) == me);
                    if (arg("confirm") == "1" && !s.FriendsOf(me).Contains(arg("uid")))
                    {
                        s.T("friend").Add(new JObject { ["uid1"] = me, ["uid2"] = arg("uid"), ["rank"] = 1 });
                        s.T("friend").Add(new JObject { ["uid1"] = arg("uid"), ["uid2"] = me, ["rank"] = 1 });
                    }
                    return true;
                case "friends.remove":
                    s.Remove("friend", r => (Store.S(r["uid1"]) == me && Store.S(r["uid2"]) == arg("uid")) || (Store.S(r["uid1"]) == arg("uid") && Store.S(r["uid2"]) == me));
                    return true;
                case "pokes.poke":
                    s.T("poke").Add(new JObject { ["uid_from"] = me, ["uid_to"] = arg("uid"), ["time"] = Store.Now });
                    return true;

                case "user.getalertsettings":
                    return AlertSettings(me);
                case "user.updatealertsettings":
                    var settings = AlertSettings(me);
                    foreach (var group in JObject.Parse(arg("settings") ?? "{}").Properties())
                    {
                        // The push settings are the ones the real-time push service reads, so they are mirrored there.
                        foreach (var name in group.Name == "push" ? new[] { "push", "realtime_api" } : new[] { group.Name })
                            foreach (var p in ((JObject)group.Value).Properties()) settings[name][p.Name] = Store.S(p.Value) == "1" || Store.S(p.Value) == "True";
                    }
                    return true;
                case "users.getcontactinfo":
                    return new JArray(Ids("uids").Select(id => s.One("user", "uid", id)).Where(u => u != null).Select(u => new JObject
                    {
                        ["uid"] = u["uid"], ["name"] = u["name"], ["email"] = u["email"],
                        ["cell"] = u["phones"]?.FirstOrDefault(p => Store.S(p["phone_type"]) == "cell")?["number"],
                        ["phone"] = u["phones"]?.FirstOrDefault(p => Store.S(p["phone_type"]) != "cell")?["number"],
                        ["city"] = u["current_address"]?["city"], ["zip"] = u["current_address"]?["zip"],
                    }));
                case "ubersearch.get":
                    var query = arg("query") ?? "";
                    var found = new JArray();
                    foreach (var (table, column, type) in new[] { ("user", "uid", "user"), ("page", "page_id", "page"), ("group", "gid", "group"), ("event", "eid", "event") })
                        foreach (var r in s.T(table).Where(r => (Store.S(r["name"]) ?? "").Contains(query, StringComparison.OrdinalIgnoreCase)))
                            found.Add(new JObject { ["id"] = r[column], ["name"] = r["name"], ["type"] = type, ["photo"] = Store.Pic(Store.S(r[column]), "square") });
                    return new JArray(found.Take(int.TryParse(arg("limit"), out var limit) ? limit : 50));

                case "video.upload":
                    var vid = s.NewId();
                    // Only the total byte count of the uploaded files is kept and the video data
                    // itself is dropped, so, unlike after a real upload, there is nothing behind
                    // the returned id to play.
                    s.T("video").Add(new JObject { ["vid"] = vid, ["owner"] = me, ["title"] = arg("title"), ["description"] = arg("description"), ["size"] = files.Sum(f => f.Length), ["created_time"] = Store.Now });
                    var media = new JObject { ["type"] = "video", ["src"] = Store.Pic(vid, "normal"), ["href"] = "https://m.facebook.com/video/" + vid, ["video"] = new JObject { ["display_url"] = "https://m.facebook.com/video/" + vid, ["source_type"] = "html" } };
                    s.AddPost(me, me, arg("description") ?? arg("title"), 128, new JObject { ["name"] = arg("title"), ["media"] = new JArray(media) }, arg("privacy"));
                    return vid;
            }
            throw new ApiError(3, "Unknown method");
        }

        JObject AlertSettings(string me)
        {
            var row = store.One("alert_settings", "uid", me);
            if (row != null) return (JObject)row["settings"];
            var all = new JObject();
            foreach (var name in new[] { "wall", "photo_tag", "friend", "friend_confirmed", "photo_comment_tagged", "photo_comment", "feed_comment", "photo_reply", "feed_comment_reply", "msg" }) all[name] = true;
            var settings = new JObject { ["email"] = all.DeepClone(), ["push"] = all.DeepClone(), ["realtime_api"] = all.DeepClone() };
            store.T("alert_settings").Add(new JObject { ["uid"] = me, ["settings"] = settings });
            return settings;
        }

        string Checkin(string me, Func<string, string> arg, List<string> tagged)
        {
            var place = store.One("place", "page_id", arg("page_id")) ?? throw new ApiError(100, "Invalid place id");
            var coords = JObject.Parse(arg("coords") ?? "{}");
            string id = store.NewId();
            var checkin = new JObject
            {
                ["checkin_id"] = id, ["author_uid"] = me, ["page_id"] = place["page_id"], ["timestamp"] = Store.Now, ["message"] = arg("message"),
                ["coords"] = new JObject { ["latitude"] = coords["latitude"] ?? place["latitude"], ["longitude"] = coords["longitude"] ?? place["longitude"] },
                ["tagged_uids"] = new JArray(tagged), ["app_id"] = "", ["target_id"] = place["page_id"], ["target_type"] = "page",
            };
            var post = store.AddPost(me, me, arg("message"), 285, new JObject { ["name"] = place["name"], ["fb_checkin"] = checkin.DeepClone() }, arg("privacy"));
            post["place"] = place["page_id"];
            post["tagged_ids"] = post["with_tags"] = new JArray(tagged);
            checkin["post_id"] = post["post_id"];
            store.T("checkin").Add(checkin);
            place["checkin_count"] = ((int?)place["checkin_count"] ?? 0) + 1;
            return id;
        }

        string CreatePlace(string me, Func<string, string> arg, List<string> overrides)
        {
            var coords = JObject.Parse(arg("coords") ?? "{}");
            var address = JObject.Parse(arg("address") ?? "{}");
            double lat = (double?)coords["latitude"] ?? 0, lon = (double?)coords["longitude"] ?? 0;
            string name = arg("name") ?? "";
            // A place within 500 m whose name holds the new one (or the other way round) is reported unless overridden.
            var similar = store.T("place").Where(p => !overrides.Contains(Store.S(p["page_id"]))
                && Map.Distance(lat, lon, (double)p["latitude"], (double)p["longitude"]) < 500
                && (Store.S(p["name"]).Contains(name, StringComparison.OrdinalIgnoreCase) || name.Contains(Store.S(p["name"]), StringComparison.OrdinalIgnoreCase))).ToList();
            if (similar.Count > 0)
                throw new ApiError(2406, "A similar place already exists", data: new JObject
                {
                    ["similar_places"] = new JArray(similar.Select(p => new JObject
                    {
                        ["id"] = p["page_id"], ["name"] = p["name"], ["latitude"] = p["latitude"], ["longitude"] = p["longitude"], ["checkin_count"] = p["checkin_count"],
                    })),
                }.ToString(Formatting.None));
            string id = store.NewId();
            store.T("page").Add(new JObject
            {
                ["page_id"] = id, ["name"] = name, ["type"] = "Local business", ["description"] = arg("description"), ["fan_count"] = 0, ["can_post"] = true,
                ["location"] = new JObject { ["street"] = address["street"], ["city"] = address["city"], ["latitude"] = lat.ToString(), ["longitude"] = lon.ToString() },
                ["creator"] = me,
            });
            store.T("place").Add(new JObject
            {
                ["page_id"] = id, ["name"] = name, ["description"] = arg("description"), ["latitude"] = lat, ["longitude"] = lon,
                ["checkin_count"] = 0, ["display_subtext"] = Store.S(address["city"]) ?? "",
            });
            return id;
        }
    }
}
