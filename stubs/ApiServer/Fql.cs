// Stand-in for the API server's FQL engine: parses the FQL texts the app sends (fql.query, fql.multiquery)
// and evaluates them over in-memory tables of JSON rows.
#nullable disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ApiStandIn
{
    public sealed class FqlException : Exception
    {
        public FqlException(int code, string message) : base(message) { Code = code; }
        public int Code { get; }
    }

    // Behaviour notes:
    // - Ids compare numerically when both sides read as numbers (100001 = "100001"); strings compare ordinally;
    //   a missing column is null and every comparison with null is false.
    // - An array value matches = / IN when any element matches ('X' IN perms, tagged_ids = 5).
    // - IN (SELECT c FROM ...) collects every scalar leaf of the selected values, so arrays (tagged_ids) and
    //   objects (participants, attachment) contribute the ids they hold.
    // - A dotted select field (likes.count, phones.number) comes out nested under its first name and merged:
    //   {"likes": {"count": 3}}; through an array the path applies to each element ({"phones": [{...}, ...]}).
    // - strip_tags(col) comes out under col's name; other functions (distance) under the function's name.
    // - has_tags('t', ...) is true when the row's "tags" array holds every tag; CONTAINS('s') matches the row's
    //   name, case-insensitively; distance() gives metres on the same sphere as the phone stand-in's GeoCoordinate.
    public sealed class FqlEngine
    {
        // Tables the app's texts read; one of these with no rows is empty, any other name with no rows is unknown.
        static readonly HashSet<string> KnownTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "album", "checkin", "checkin_activity", "comment", "event", "event_member", "friend", "friend_request",
            "friendlist", "friendlist_member", "group", "group_member", "like", "messaging_favorite", "note",
            "notification", "page", "page_admin", "page_fan", "photo", "photo_src", "photo_tag", "place",
            "place_here_now", "privacy_setting", "profile", "stream", "stream_filter", "subscription",
            "unified_message", "unified_message_count", "unified_thread", "unified_thread_action", "user",
            "user_settings",
        };

        readonly Func<string, IEnumerable<JObject>> table;

        public FqlEngine(Func<string, IEnumerable<JObject>> table) { this.table = table; }

        public JArray Query(string fql, string me) => new Parser(this, fql, me, null, null).Run();

        public JArray MultiQuery(JObject queries, string me)
        {
            var names = queries.Properties().Select(p => p.Name).OrderByDescending(n => n.Length).ToList();
            var results = new Dictionary<string, JArray>();
            var running = new HashSet<string>();
            JArray Get(string name)
            {
                if (results.TryGetValue(name, out var done)) return done;
                if (queries[name] == null) throw Parser.Error("unknown query #" + name);
                if (!running.Add(name)) throw Parser.Error("circular reference to #" + name);
                return results[name] = new Parser(this, (string)queries[name], me, names, Get).Run();
            }
            var output = new JArray();
            foreach (var p in queries.Properties())
                output.Add(new JObject { ["name"] = p.Name, ["fql_result_set"] = Get(p.Name) });
            return output;
        }

        List<JObject> Rows(string name)
        {
            var rows = table(name)?.ToList();
            if (rows == null || (rows.Count == 0 && !KnownTables.Contains(name))) throw Parser.Error("no such table '" + name + "'");
            return rows;
        }

        enum Kind { Id, Num, Str, Ref, Sym, End }

        sealed class Token
        {
            public Kind Kind; public string Text; public JToken Value;
            public override string ToString() => Kind == Kind.End ? "end of query" : "'" + Text + "'";
        }

        sealed class Parser
        {
            const double EarthRadius = 6376500.0;
            static readonly string[] Symbols = { "==", "!=", "<>", "<=", ">=", "=", "<", ">", "(", ")", ",", "-" };
            readonly FqlEngine engine;
            readonly string me;
            readonly Func<string, JArray> reference;
            readonly List<Token> tokens;
            int pos;

            public Parser(FqlEngine engine, string text, string me, List<string> names, Func<string, JArray> reference)
            {
                this.engine = engine;
                this.me = me;
                this.reference = reference;
                tokens = Lex(text ?? "", names ?? new List<string>());
            }

            public static FqlException Error(string message) => new FqlException(601, "Parser error: " + message);

            public JArray Run()
            {
                var query = ParseSelect();
                if (Peek.Kind != Kind.End) throw Error("unexpected " + Peek + " after the query");
                return query();
            }

            // ---- lexer ----

            static bool IsIdChar(char c) => char.IsLetterOrDigit(c) || c == '_';

            static List<Token> Lex(string s, List<string> names)
            {
                var list = new List<Token>();
                int i = 0;
                while (true)
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    if (i >= s.Length) break;
                    char c = s[i];
                    int start = i;
                    if (char.IsLetter(c) || c == '_')
                    {
                        while (i < s.Length && (IsIdChar(s[i]) || s[i] == '.')) i++;
                        list.Add(new Token { Kind = Kind.Id, Text = s.Substring(start, i - start) });
                    }
                    else if (char.IsDigit(c))
                    {
                        while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                        var text = s.Substring(start, i - start);
                        JToken value = long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var l) ? new JValue(l)
                            : decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var d) ? new JValue(d)
                            : throw Error("bad number '" + text + "'");
                        list.Add(new Token { Kind = Kind.Num, Text = text, Value = value });
                    }
                    else if (c == '\'' || c == '"')
                    {
                        var sb = new StringBuilder();
                        for (i++; ; i++)
                        {
                            if (i >= s.Length) throw Error("unterminated string");
                            if (s[i] == c) break;
                            if (s[i] == '\\' && i + 1 < s.Length) i++;
                            sb.Append(s[i]);
                        }
                        i++;
                        list.Add(new Token { Kind = Kind.Str, Text = sb.ToString(), Value = new JValue(sb.ToString()) });
                    }
                    else if (c == '#')
                    {
                        // Query names may hold spaces ("#check ins"): take the longest given name that fits here.
                        var name = names.FirstOrDefault(n => string.CompareOrdinal(s, i + 1, n, 0, n.Length) == 0
                                                             && (i + 1 + n.Length >= s.Length || !IsIdChar(s[i + 1 + n.Length])));
                        if (name == null) { i++; while (i < s.Length && IsIdChar(s[i])) i++; name = s.Substring(start + 1, i - start - 1); }
                        else i += 1 + name.Length;
                        list.Add(new Token { Kind = Kind.Ref, Text = name });
                    }
                    else
                    {
                        var sym = Symbols.FirstOrDefault(x => string.CompareOrdinal(s, i, x, 0, x.Length) == 0)
                                  ?? throw Error("unexpected character '" + c + "' at " + i);
                        i += sym.Length;
                        list.Add(new Token { Kind = Kind.Sym, Text = sym });
                    }
                }
                list.Add(new Token { Kind = Kind.End, Text = "" });
                return list;
            }

            // ---- parser helpers ----

            Token Peek => tokens[pos];
            Token PeekAt(int k) => tokens[Math.Min(pos + k, tokens.Count - 1)];
            Token Next() => tokens[pos < tokens.Count - 1 ? pos++ : pos];

            static bool IsKw(Token t, string kw) => t.Kind == Kind.Id && string.Equals(t.Text, kw, StringComparison.OrdinalIgnoreCase);
            static bool IsSym(Token t, string sym) => t.Kind == Kind.Sym && t.Text == sym;

            bool AcceptKw(string kw) { if (!IsKw(Peek, kw)) return false; pos++; return true; }
            bool AcceptSym(string sym) { if (!IsSym(Peek, sym)) return false; pos++; return true; }
            void ExpectKw(string kw) { if (!AcceptKw(kw)) throw Error("expected " + kw.ToUpperInvariant() + " but found " + Peek); }
            void ExpectSym(string sym) { if (!AcceptSym(sym)) throw Error("expected '" + sym + "' but found " + Peek); }

            static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                { "select", "from", "where", "and", "or", "not", "in", "order", "by", "asc", "desc", "limit", "offset" };

            string ExpectName(string what)
            {
                var t = Next();
                if (t.Kind != Kind.Id || Keywords.Contains(t.Text)) throw Error("expected " + what + " but found " + t);
                return t.Text;
            }

            int ExpectInt()
            {
                var t = Next();
                if (t.Kind != Kind.Num || t.Value.Type != JTokenType.Integer) throw Error("expected a whole number but found " + t);
                return (int)Math.Min((long)t.Value, int.MaxValue);
            }

            // ---- SELECT ----

            sealed class Item { public string Name; public string[] Path; public Func<JObject, JToken> Eval; }

            Func<JArray> ParseSelect()
            {
                ExpectKw("select");
                var items = new List<Item>();
                do items.Add(ParseItem()); while (AcceptSym(","));
                ExpectKw("from");
                var fromToken = Next();
                List<JObject> rows;
                if (fromToken.Kind == Kind.Ref)
                {
                    if (reference == null) throw Error("#" + fromToken.Text + " is only allowed in a multiquery");
                    rows = reference(fromToken.Text).OfType<JObject>().ToList();
                }
                else
                {
                    pos--;
                    rows = engine.Rows(ExpectName("a table name"));
                }
                // WHERE is optional and may filter on any column, so every row of a table can be
                // read; the FQL service rejects a statement whose WHERE has no indexable column
                // with error 604.
                var where = AcceptKw("where") ? ParseOr() : null;
                var order = new List<(Func<JObject, JToken> key, bool desc)>();
                if (AcceptKw("order"))
                {
                    ExpectKw("by");
                    do
                    {
                        var key = ParseOperand();
                        bool desc = AcceptKw("desc");
                        if (!desc) AcceptKw("asc");
                        order.Add((key, desc));
                    } while (AcceptSym(","));
                }
                int offset = 0, limit = int.MaxValue;
                if (AcceptKw("limit"))
                {
                    limit = ExpectInt();
                    if (AcceptSym(",")) { offset = limit; limit = ExpectInt(); }
                    else if (AcceptKw("offset")) offset = ExpectInt();
                }

                return () =>
                {
                    IEnumerable<JObject> result = where == null ? rows : rows.Where(r => Truthy(where(r)));
                    if (order.Count > 0)
                        result = result.OrderBy(r => r, Comparer<JObject>.Create((a, b) =>
                        {
                            foreach (var (key, desc) in order)
                            {
                                int c = Order(key(a), key(b));
                                if (c != 0) return desc ? -c : c;
                            }
                            return 0;
                        }));
                    var output = new JArray();
                    foreach (var row in result.Skip(offset).Take(limit)) output.Add(Project(row, items));
                    return output;
                };
            }

            Item ParseItem()
            {
                if (Peek.Kind == Kind.Id && IsSym(PeekAt(1), "("))
                {
                    var fn = Peek.Text.ToLowerInvariant();
                    var arg = PeekAt(2);
                    var eval = ParseOperand();
                    var name = fn == "strip_tags" && arg.Kind == Kind.Id ? arg.Text : fn;
                    return new Item { Name = name, Eval = eval };
                }
                return new Item { Path = ExpectName("a field name").Split('.') };
            }

            static JObject Project(JObject row, List<Item> items)
            {
                var output = new JObject();
                foreach (var item in items)
                {
                    if (item.Path == null) { output[item.Name] = item.Eval(row) ?? JValue.CreateNull(); continue; }
                    var value = Nest(row[item.Path[0]], item.Path, 1);
                    if (output[item.Path[0]] is JContainer had && value is JContainer more)
                        had.Merge(more, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Merge });
                    else output[item.Path[0]] = value;
                }
                return output;
            }

            // The part of value that path[i..] selects, keeping the nesting.
            static JToken Nest(JToken value, string[] path, int i)
            {
                if (value == null || value.Type == JTokenType.Null) return JValue.CreateNull();
                if (i == path.Length) return value.DeepClone();
                if (value is JArray array) return new JArray(array.Select(e => Nest(e, path, i)));
                if (value is JObject obj) return new JObject { [path[i]] = Nest(obj[path[i]], path, i + 1) };
                return JValue.CreateNull();
            }

            // ---- WHERE ----

            Func<JObject, JToken> ParseOr()
            {
                var left = ParseAnd();
                while (AcceptKw("or"))
                {
                    var l = left; var r = ParseAnd();
                    left = row => new JValue(Truthy(l(row)) || Truthy(r(row)));
                }
                return left;
            }

            Func<JObject, JToken> ParseAnd()
            {
                var left = ParseNot();
                while (AcceptKw("and"))
                {
                    var l = left; var r = ParseNot();
                    left = row => new JValue(Truthy(l(row)) && Truthy(r(row)));
                }
                return left;
            }

            Func<JObject, JToken> ParseNot()
            {
                if (!AcceptKw("not")) return ParseComparison();
                var inner = ParseNot();
                return row => new JValue(!Truthy(inner(row)));
            }

            Func<JObject, JToken> ParseComparison()
            {
                var left = ParseOperand();
                bool negate = IsKw(Peek, "not") && IsKw(PeekAt(1), "in");
                if (negate) pos++;
                if (AcceptKw("in"))
                {
                    var set = ParseInSet();
                    return row => { var v = left(row); return new JValue(v != null && v.Type != JTokenType.Null && set(row).Any(x => Equal(v, x)) != negate); };
                }
                if (Peek.Kind != Kind.Sym || !new[] { "=", "==", "!=", "<>", "<", "<=", ">", ">=" }.Contains(Peek.Text)) return left;
                var op = Next().Text;
                var right = ParseOperand();
                return row =>
                {
                    JToken a = left(row), b = right(row);
                    switch (op)
                    {
                        case "=": case "==": return new JValue(Equal(a, b));
                        case "!=": case "<>": return new JValue(IsValue(a) && IsValue(b) && !Equal(a, b));
                        default:
                            var c = Compare(a, b);
                            return new JValue(c != null && (op == "<" ? c < 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : c >= 0));
                    }
                };
            }

            // The right side of IN: (SELECT ...) evaluated once, (a, b, ...), or a column holding an array.
            Func<JObject, IEnumerable<JToken>> ParseInSet()
            {
                if (!AcceptSym("("))
                {
                    var column = ParseOperand();
                    return row => Leaves(column(row));
                }
                if (IsKw(Peek, "select"))
                {
                    var sub = ParseSelect();
                    ExpectSym(")");
                    List<JToken> cached = null;
                    return row => cached ??= sub().SelectMany(r => ((JObject)r).Properties().SelectMany(p => Leaves(p.Value))).ToList();
                }
                var list = new List<Func<JObject, JToken>>();
                do list.Add(ParseOperand()); while (AcceptSym(","));
                ExpectSym(")");
                return row => list.SelectMany(e => Leaves(e(row)));
            }

            Func<JObject, JToken> ParseOperand()
            {
                var t = Next();
                switch (t.Kind)
                {
                    case Kind.Num:
                    case Kind.Str:
                        return row => t.Value;
                    case Kind.Sym when t.Text == "-" && Peek.Kind == Kind.Num:
                        var n = Next().Value;
                        JToken negative = n.Type == JTokenType.Integer ? new JValue(-(long)n) : new JValue(-(decimal)n);
                        return row => negative;
                    case Kind.Sym when t.Text == "(":
                        var inner = ParseOr();
                        ExpectSym(")");
                        return inner;
                    case Kind.Id when IsSym(Peek, "("):
                        pos++;
                        var args = new List<Func<JObject, JToken>>();
                        if (!AcceptSym(")"))
                        {
                            do args.Add(ParseOperand()); while (AcceptSym(","));
                            ExpectSym(")");
                        }
                        return Function(t.Text, args);
                    case Kind.Id when !Keywords.Contains(t.Text):
                        var path = t.Text.Split('.');
                        return row => Path(row, path);
                    default:
                        throw Error("unexpected " + t);
                }
            }

            Func<JObject, JToken> Function(string name, List<Func<JObject, JToken>> args)
            {
                void Arity(int n) { if (args.Count != n) throw Error(name + "() takes " + n + " argument(s)"); }
                switch (name.ToLowerInvariant())
                {
                    case "me":
                        Arity(0);
                        return row => long.TryParse(me, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? new JValue(id) : new JValue(me);
                    case "now":
                        Arity(0);
                        return row => new JValue(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                    case "strip_tags":
                        Arity(1);
                        return row => args[0](row) is JValue { Type: JTokenType.String } v ? new JValue(Regex.Replace((string)v, "<[^>]*>", "")) : args[0](row);
                    case "has_tags":
                        if (args.Count == 0) throw Error("has_tags() needs a tag");
                        return row => new JValue(args.All(a => Leaves(row["tags"]).Any(tag => Equal(tag, a(row)))));
                    case "contains":
                        Arity(1);
                        return row => new JValue(row["name"]?.Type == JTokenType.String && args[0](row)?.Type == JTokenType.String
                                                 && ((string)row["name"]).IndexOf((string)args[0](row), StringComparison.OrdinalIgnoreCase) >= 0);
                    case "distance":
                        Arity(4);
                        return row =>
                        {
                            var x = args.Select(a => Number(a(row))).ToList();
                            if (x.Any(v => v == null)) return null;
                            double Rad(decimal? deg) => (double)deg.Value * Math.PI / 180;
                            double dLat = Rad(x[2]) - Rad(x[0]), dLon = Rad(x[3]) - Rad(x[1]);
                            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(x[0])) * Math.Cos(Rad(x[2])) * Math.Pow(Math.Sin(dLon / 2), 2);
                            return new JValue(EarthRadius * 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h)));
                        };
                    default:
                        // FQL string functions such as strlen, substr, strpos and concat are not
                        // implemented in this engine and fail here as unknown.
                        throw Error("unknown function " + name + "()");
                }
            }

            // ---- values ----

            // A dotted column read through objects; through an array it reads each element.
            static JToken Path(JToken value, string[] path, int i = 0)
            {
                if (i == path.Length || value == null) return value;
                if (value is JArray array) return new JArray(array.Select(e => Path(e, path, i)).Where(e => e != null));
                return value is JObject obj ? Path(obj[path[i]], path, i + 1) : null;
            }

            static bool IsValue(JToken t) => t != null && t.Type != JTokenType.Null;

            static IEnumerable<JToken> Leaves(JToken t)
            {
                if (t is JContainer c) return c.Children().SelectMany(x => x is JProperty p ? Leaves(p.Value) : Leaves(x));
                return IsValue(t) ? new[] { t } : Enumerable.Empty<JToken>();
            }

            static decimal? Number(JToken t)
            {
                if (!(t is JValue v) || v.Value == null) return null;
                if (v.Value is bool b) return b ? 1 : 0;
                var s = Convert.ToString(v.Value, CultureInfo.InvariantCulture);
                return decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (decimal?)null;
            }

            static bool Equal(JToken a, JToken b)
            {
                if (!IsValue(a) || !IsValue(b)) return false;
                if (a is JArray aa) return aa.Any(x => Equal(x, b));
                if (b is JArray ba) return ba.Any(x => Equal(a, x));
                return Compare(a, b) == 0;
            }

            // Numbers numerically, otherwise strings ordinally; null when either side is missing or not a scalar.
            static int? Compare(JToken a, JToken b)
            {
                if (!(a is JValue va) || !(b is JValue vb) || va.Value == null || vb.Value == null) return null;
                decimal? na = Number(a), nb = Number(b);
                if (na != null && nb != null) return na.Value.CompareTo(nb.Value);
                return string.CompareOrdinal(Convert.ToString(va.Value, CultureInfo.InvariantCulture), Convert.ToString(vb.Value, CultureInfo.InvariantCulture));
            }

            // ORDER BY: missing values first, then numbers and strings as in Compare.
            static int Order(JToken a, JToken b)
            {
                bool ha = a is JValue { Value: not null }, hb = b is JValue { Value: not null };
                return ha && hb ? Compare(a, b).Value : ha.CompareTo(hb);
            }

            static bool Truthy(JToken t)
            {
                switch (t)
                {
                    case null: return false;
                    case JContainer c: return c.HasValues;
                    case JValue v when v.Value is bool b: return b;
                    case JValue v when v.Value is string s: return s.Length > 0;
                    default: return Number(t) is decimal d ? d != 0 : t.Type != JTokenType.Null;
                }
            }
        }
    }
}
