// Stand-in for the Core API membership service and its OAuth token server, which cannot be had
// here. In memory, loaded from seed.json beside it; it does the real work that the client library
// relies on (tokens, scopes, CRUD, list parameters, paging totals and the query options), for the
// example and the tests. Unsigned tokens: it is no security boundary.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CoreApiEmulator
{
    public static class Emulator
    {
        /// <summary>
        /// Starts serving at the given addresses and returns the running app; stop it with StopAsync.
        /// </summary>
        public static WebApplication Start(string apiUrl = "http://localhost:3010", string tokenUrl = "http://localhost:3020")
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add(apiUrl);
            app.Urls.Add(tokenUrl);

            var store = new Store();
            app.MapPost("/token", IssueToken);
            app.MapPost("/refresh-data", () => { store.Load(); return Results.Ok(); });
            app.MapFallback("{**path}", ctx => new Request(ctx, store).Handle());
            app.Start();
            return app;
        }

        static async Task<IResult> IssueToken(HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            string clientId = form["client_id"], secret = form["client_secret"];
            // Here any non-empty client id and secret get a token. An OAuth token server issues
            // one only to a registered client whose secret matches.
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(secret))
                return Results.Json(new { error = "access_denied", error_description = "Unknown client or wrong secret." }, statusCode: 403);

            // The token carries every scope asked for. An OAuth server may grant fewer scopes than
            // were requested.
            var claims = new JsonObject
            {
                ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
                ["scope"] = form["scope"].ToString(),
                ["sub"] = clientId
            };
            var token = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(claims.ToJsonString()) + ".unsigned";
            return Results.Json(new { access_token = token, token_type = "Bearer" });
        }

        static string Base64Url(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// The collections, as JSON records keyed by their camelCase field names.
    /// </summary>
    class Store
    {
        public readonly object Lock = new object();
        public Dictionary<string, List<JsonObject>> Collections { get; private set; }

        public Store() => Load();

        public void Load()
        {
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            var collections = seed.ToDictionary(c => c.Key, c => c.Value.AsArray().Select(r => r.DeepClone().AsObject()).ToList());
            lock (Lock)
                Collections = collections;
        }

        public JsonObject Find(string collection, string uid) =>
            Collections[collection].FirstOrDefault(r => (string)r["uid"] == uid);
    }

    /// <summary>
    /// One API request: token and scope checks, then the collection action.
    /// </summary>
    class Request
    {
        // Path prefix, collection, and the scope resource that guards it.
        static readonly (string Path, string Collection, string Resource)[] Routes =
        {
            ("v2/persons", "persons", "persons"),
            ("countries", "countries", "countries"),
            ("v2/orgs", "orgs", "orgs"),
            ("affiliations", "affiliations", "persons.affiliations"),
            ("consents", "consents", "persons.consents"),
            ("relations", "relations", "persons.relations"),
            ("roleAssignments", "roleAssignments", "persons.role_assignments"),
            ("roles", "roles", "roles"),
            ("groups", "groups", "groups"),
        };

        // Lists of these leave out records whose validTo has passed, unless the options include them.
        static readonly string[] Expiring = { "affiliations", "consents", "roleAssignments", "relations" };

        readonly HttpContext _ctx;
        readonly Store _store;

        public Request(HttpContext ctx, Store store)
        {
            _ctx = ctx;
            _store = store;
        }

        public async Task Handle()
        {
            try
            {
                var scopes = TokenScopes();
                if (scopes == null)
                {
                    await Error(401, "invalid-token", "A valid bearer token is required.");
                    return;
                }

                var path = _ctx.Request.Path.Value ?? "";
                if (path.EndsWith("/"))
                    path = path[..^1];
                var route = Routes.FirstOrDefault(r => (path + "/").StartsWith("/" + r.Path + "/"));
                if (route.Path == null || (path + "/").Contains("//"))
                {
                    await Error(404, "not-found", "No such path.");
                    return;
                }

                var rest = path[(route.Path.Length + 1)..].Split('/', StringSplitOptions.RemoveEmptyEntries);
                var method = _ctx.Request.Method;
                var access = method == "GET" ? "#read" : "#write";
                if (!scopes.Contains(route.Resource + access))
                {
                    await Error(403, "missing-scopes", $"The token lacks the scope {route.Resource}{access}.");
                    return;
                }

                string collection = route.Collection, groupUid = null;
                if (collection == "groups" && rest.Length >= 2 && rest[1] == "members")
                {
                    groupUid = rest[0];
                    collection = "members";
                    rest = rest[2..];
                }

                var body = await ReadBody();
                JsonNode answer;
                lock (_store.Lock)
                {
                    if (groupUid != null && _store.Find("groups", groupUid) == null)
                        answer = null;
                    else
                        answer = Act(collection, groupUid, rest, method, body);
                }

                if (answer == null)
                    await Error(404, "not-found", "No such record.");
                else
                    await Send(200, answer);
            }
            catch (QueryException e)
            {
                await Error(400, e.Code, e.Message);
            }
        }

        JsonNode Act(string collection, string groupUid, string[] rest, string method, JsonNode body)
        {
            var records = _store.Collections[collection];
            var inGroup = groupUid == null ? records : records.Where(r => (string)r["groupUid"] == groupUid).ToList();

            if (collection == "persons" && rest.Length == 2 && rest[0] == "personID" && method == "GET")
            {
                var person = _store.Find("persons", rest[1]);
                return person == null ? null : new JsonObject { ["data"] = person["personID"]?.DeepClone() };
            }

            if (rest.Length == 0 && method == "GET")
                return List(collection, inGroup);

            if (rest.Length == 0 && method == "POST")
            {
                if (body is not JsonObject fields)
                    throw new QueryException("invalid-body", "The body must be a JSON object.");
                var record = new JsonObject { ["uid"] = Guid.NewGuid().ToString() };
                if (collection == "persons")
                    record["personID"] = records.Select(r => (int?)r["personID"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                foreach (var field in fields)
                    record[field.Key] = field.Value?.DeepClone();
                if (groupUid != null)
                    record["groupUid"] = groupUid;
                records.Add(record);
                return Data(record);
            }

            if (rest.Length != 1)
                return null;

            var found = inGroup.FirstOrDefault(r => (string)r["uid"] == rest[0]);
            if (found == null)
                return null;

            switch (method)
            {
                case "GET":
                    return Data(found);
                case "PATCH":
                    if (body is not JsonObject changes)
                        throw new QueryException("invalid-body", "The body must be a JSON object.");
                    foreach (var field in changes.Where(f => f.Key != "uid" && f.Key != "personID"))
                        found[field.Key] = field.Value?.DeepClone();
                    return Data(found);
                case "DELETE":
                    records.Remove(found);
                    return Data(found);
                default:
                    return null;
            }
        }

        JsonNode List(string collection, List<JsonObject> records)
        {
            var query = _ctx.Request.Query;
            IEnumerable<JsonObject> matches = records;

            var options = ParseJson(query["options"], "options") as JsonObject;
            var includeInactive = (options?["IncludeInactive"] as JsonArray)?.Select(n => (string)n).ToArray() ?? Array.Empty<string>();
            if (Expiring.Contains(collection) && !includeInactive.Contains(collection))
            {
                var now = JsonValue.Create(DateTime.UtcNow.ToString("O"));
                matches = matches.Where(r => !(Compare(r["validTo"], now) < 0));
            }
            if (collection == "orgs" && !includeInactive.Contains("orgs"))
                matches = matches.Where(r => (string)r["activeStatus"] != "Inactive");
            if (collection == "persons" && options?["IncludePersonsWithoutChurchAffiliation"]?.GetValue<bool>() != true)
                matches = matches.Where(HasChurchAffiliation);

            if (ParseJson(query["filter"], "filter") is JsonNode filter)
                matches = matches.Where(r => Matches(r, filter));

            string search = query["search"];
            if (!string.IsNullOrEmpty(search))
                matches = matches.Where(r => r.Any(f => f.Value?.GetValueKind() == JsonValueKind.String
                    && ((string)f.Value).Contains(search, StringComparison.OrdinalIgnoreCase)));

            string sort = query["sort"];
            if (!string.IsNullOrEmpty(sort))
            {
                IOrderedEnumerable<JsonObject> sorted = null;
                foreach (var key in sort.Split(','))
                {
                    var descending = key.StartsWith("-");
                    var field = key.TrimStart('-');
                    var comparer = Comparer<JsonObject>.Create((a, b) => Compare(Field(a, field), Field(b, field)) ?? NullsFirst(Field(a, field), Field(b, field)));
                    sorted = sorted == null
                        ? (descending ? matches.OrderByDescending(r => r, comparer) : matches.OrderBy(r => r, comparer))
                        : (descending ? sorted.ThenByDescending(r => r, comparer) : sorted.ThenBy(r => r, comparer));
                }
                matches = sorted;
            }

            var all = matches.ToList();
            int offset = Int(query["offset"]), limit = Int(query["limit"]);
            var page = all.Skip(offset);
            if (limit > 0)
                page = page.Take(limit);
            if (query["aggregate"] == "count")
                page = Enumerable.Empty<JsonObject>();

            string[] fields = query["fields"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split('.')[0]).ToArray();
            string[] expands = query["expand"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
            var data = new JsonArray(page.Select(r => (JsonNode)Shape(r, fields, expands)).ToArray());

            return new JsonObject
            {
                ["data"] = data,
                ["meta"] = new JsonObject { ["total"] = all.Count, ["limit"] = limit, ["skipped"] = offset }
            };
        }

        bool HasChurchAffiliation(JsonObject person) =>
            _store.Collections["affiliations"].Any(a => (string)a["personUid"] == (string)person["uid"]
                && (string)_store.Find("orgs", (string)a["orgUid"])?["type"] == "Church");

        /// <summary>
        /// A copy keeping only the asked fields, with each expanded record embedded.
        /// </summary>
        JsonObject Shape(JsonObject record, string[] fields, string[] expands)
        {
            var shaped = new JsonObject();
            foreach (var field in record.Where(f => fields.Length == 0 || fields.Contains(f.Key)))
                shaped[field.Key] = field.Value?.DeepClone();
            foreach (var expand in expands)
            {
                var collection = expand switch
                {
                    "person" => "persons",
                    "org" => "orgs",
                    _ => throw new QueryException("invalid-query", $"Cannot expand {expand}.")
                };
                shaped[expand] = _store.Find(collection, (string)record[expand + "Uid"])?.DeepClone();
            }
            return shaped;
        }

        static bool Matches(JsonObject record, JsonNode filter)
        {
            if (filter is not JsonObject conditions)
                throw new QueryException("invalid-query", "A filter must be a JSON object.");

            foreach (var (key, condition) in conditions)
            {
                bool holds = key switch
                {
                    "_and" => Clauses(condition).All(c => Matches(record, c)),
                    "_or" => Clauses(condition).Any(c => Matches(record, c)),
                    _ => condition is JsonObject ops
                        ? ops.All(op => Holds(Field(record, key), op.Key, op.Value))
                        : throw new QueryException("invalid-query", $"The condition on {key} must be an object of operators.")
                };
                if (!holds)
                    return false;
            }
            return true;
        }

        static IEnumerable<JsonNode> Clauses(JsonNode node) =>
            node as JsonArray ?? throw new QueryException("invalid-query", "_and and _or take a list.");

        static bool Holds(JsonNode value, string op, JsonNode arg)
        {
            switch (op)
            {
                case "_eq": return Equal(value, arg);
                case "_neq": return !Equal(value, arg);
                case "_lt": return Compare(value, arg) < 0;
                case "_lte": return Compare(value, arg) <= 0;
                case "_gt": return Compare(value, arg) > 0;
                case "_gte": return Compare(value, arg) >= 0;
                case "_in": return Clauses(arg).Any(a => Equal(value, a));
                case "_nin": return !Clauses(arg).Any(a => Equal(value, a));
                case "_null": return (value == null) == (bool)arg;
                case "_nnull": return (value != null) == (bool)arg;
                case "_contains": return Contains(value, arg);
                case "_ncontains": return !Contains(value, arg);
                case "_starts_with": return Text(value)?.StartsWith(Text(arg) ?? "", StringComparison.Ordinal) == true;
                case "_nstarts_with": return Text(value)?.StartsWith(Text(arg) ?? "", StringComparison.Ordinal) != true;
                case "_ends_with": return Text(value)?.EndsWith(Text(arg) ?? "", StringComparison.Ordinal) == true;
                case "_nends_with": return Text(value)?.EndsWith(Text(arg) ?? "", StringComparison.Ordinal) != true;
                default: throw new QueryException("invalid-query", $"Unknown operator {op}.");
            }
        }

        static bool Contains(JsonNode value, JsonNode arg) => value switch
        {
            JsonArray items => items.Any(i => Equal(i, arg)),
            _ => Text(value) is string text && Text(arg) is string part && text.Contains(part, StringComparison.Ordinal)
        };

        static string Text(JsonNode node) => node?.GetValueKind() == JsonValueKind.String ? (string)node : null;

        static bool Equal(JsonNode a, JsonNode b) =>
            a == null || b == null ? a == null && b == null : Compare(a, b) == 0 || JsonNode.DeepEquals(a, b);

        /// <summary>
        /// Orders numbers, dates and text; null where the two can't be ordered.
        /// </summary>
        static int? Compare(JsonNode a, JsonNode b)
        {
            if (a == null || b == null)
                return null;
            if (a.GetValueKind() == JsonValueKind.Number && b.GetValueKind() == JsonValueKind.Number)
                return a.GetValue<double>().CompareTo(b.GetValue<double>());
            if (Text(a) is not string x || Text(b) is not string y)
                return null;
            return IsDate(x) && IsDate(y) ? Date(x).CompareTo(Date(y)) : string.CompareOrdinal(x, y);
        }

        static bool IsDate(string text) => Regex.IsMatch(text, @"^\d{4}-\d{2}-\d{2}");

        static DateTime Date(string text) =>
            DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        static int NullsFirst(JsonNode a, JsonNode b) => (a != null).CompareTo(b != null);

        /// <summary>
        /// Follows a dotted camelCase path, e.g. "person.firstName".
        /// </summary>
        static JsonNode Field(JsonObject record, string path)
        {
            JsonNode node = record;
            foreach (var name in path.Split('.'))
                node = (node as JsonObject)?[name];
            return node;
        }

        static JsonNode ParseJson(string text, string name)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                return JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                throw new QueryException("invalid-query", $"The {name} parameter is not valid JSON.");
            }
        }

        static int Int(string text) => int.TryParse(text, out var n) && n > 0 ? n : 0;

        static JsonObject Data(JsonObject record) => new JsonObject { ["data"] = record.DeepClone() };

        async Task<JsonNode> ReadBody()
        {
            if (_ctx.Request.Method != "POST" && _ctx.Request.Method != "PATCH")
                return null;
            var text = await new StreamReader(_ctx.Request.Body).ReadToEndAsync();
            try
            {
                return JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                throw new QueryException("invalid-body", "The body is not valid JSON.");
            }
        }

        /// <summary>
        /// The space-separated scopes of a valid, unexpired bearer token, or null.
        /// </summary>
        string[] TokenScopes()
        {
            var header = _ctx.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer "))
                return null;
            var parts = header["Bearer ".Length..].Split('.');
            if (parts.Length != 3 || parts[2] == "")
                return null;
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                var claims = JsonNode.Parse(Convert.FromBase64String(payload));
                if ((long)claims["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                    return null;
                return ((string)claims["scope"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidOperationException || e is NullReferenceException)
            {
                return null;
            }
        }

        Task Error(int status, string code, string message) =>
            Send(status, new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } });

        Task Send(int status, JsonNode body)
        {
            _ctx.Response.StatusCode = status;
            _ctx.Response.ContentType = "application/json";
            return _ctx.Response.WriteAsync(body.ToJsonString());
        }
    }

    class QueryException : Exception
    {
        public string Code { get; }

        public QueryException(string code, string message) : base(message) => Code = code;
    }
}
