// Working replacement of the library's REST server (not its code). It answers from its catalogue
// and its state: it issues tokens and checks them on every API call, filters and pages, counts each
// user's downloads left per case, checks download tokens and serves files with their length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LibraryServer
{
    public sealed class Server : IDisposable
    {
        sealed class DownloadLog
        {
            public int Id;
            public string Token;
            public string Email;
            public int CaseId;
            public string StartedAt;
            public string FinishedAt;
        }

        readonly object gate = new object();
        readonly JsonObject catalogue;
        readonly string media;
        readonly Dictionary<string, JsonObject> tokens = new Dictionary<string, JsonObject>();
        readonly Dictionary<(string, int), int> downloadsLeft = new Dictionary<(string, int), int>();
        readonly List<DownloadLog> logs = new List<DownloadLog>();
        readonly WebApplication app;

        public string Root { get; }

        /// <summary>A slow line: files are sent at this rate when it is above 0.</summary>
        public int BytesPerSecond { get; set; }

        /// <summary>Clients that send a lower clientversion get clientVersionValid false.</summary>
        public string MinimumClientVersion { get; set; }

        Server(int port, string dataFolder)
        {
            catalogue = JsonNode.Parse(System.IO.File.ReadAllText(Path.Combine(dataFolder, "catalogue.json"))).AsObject();
            media = Path.Combine(dataFolder, "media");
            MinimumClientVersion = (string)catalogue["minimum_client_version"];
            foreach (JsonObject user in Users)
                foreach (var pair in user["downloads"].AsObject())
                    downloadsLeft[((string)user["email"], int.Parse(pair.Key))] = (int)pair.Value;

            Root = "http://127.0.0.1:" + port + "/";
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = dataFolder });
            builder.WebHost.UseUrls(Root);
            builder.Logging.ClearProviders();
            app = builder.Build();
            app.Use(Authenticate);
            Map();
        }

        public static Server Start(int port, string dataFolder)
        {
            Server server = new Server(port, dataFolder);
            Task.Run(() => server.app.StartAsync()).GetAwaiter().GetResult();
            return server;
        }

        public void WaitForShutdown() => app.WaitForShutdown();

        public void Dispose() => Task.Run(() => app.StopAsync()).GetAwaiter().GetResult();

        IEnumerable<JsonObject> Users => catalogue["users"].AsArray().Select(u => u.AsObject());
        IEnumerable<JsonObject> All(string list) => catalogue[list].AsArray().Select(n => n.AsObject());
        static JsonObject ById(IEnumerable<JsonObject> items, int id) => items.FirstOrDefault(i => (int)i["id"] == id);
        JsonObject CaseOf(int id) => ById(All("cases"), id);

        void Map()
        {
            app.MapPost("/oauth/token", IssueToken);
            app.MapGet("/api/testrequest", (HttpContext c) => Dto(c, new JsonObject()));
            app.MapGet("/api/version/check", (HttpContext c) => Dto(c, new JsonObject()));
            app.MapGet("/api/user", (HttpContext c) => Dto(c, new JsonObject
            {
                ["data"] = new JsonObject { ["name"] = (string)User(c)["name"], ["phone"] = (string)User(c)["phone"], ["email"] = (string)User(c)["email"], ["company"] = (string)User(c)["company"] },
            }));
            app.MapGet("/api/procedures", (HttpContext c) =>
            {
                IEnumerable<JsonObject> procedures = All("procedures");
                if (int.TryParse(c.Request.Query["specialty_id"], out int specialtyId)) procedures = procedures.Where(p => (int)p["specialty_id"] == specialtyId);
                return Page(c, Filtered(c, procedures).Select(Procedure));
            });
            app.MapGet("/api/procedurecases", (HttpContext c) =>
            {
                IEnumerable<JsonObject> cases = All("cases");
                if (int.TryParse(c.Request.Query["procedure_id"], out int procedureId)) cases = cases.Where(p => (int)p["procedure_id"] == procedureId);
                return Page(c, Filtered(c, cases).Select(pc => CaseSummary(c, pc)));
            });
            app.MapGet("/api/procedurecases/{id:int}", (HttpContext c, int id) =>
                CaseOf(id) is JsonObject pc ? Dto(c, new JsonObject { ["procedureCase"] = CaseFull(c, pc) }) : Dto(c, new JsonObject { ["procedureCase"] = null }, 404));
            app.MapPost("/api/procedurecasedownload/{id:int}/startdownload", StartDownload);
            app.MapPost("/api/procedurecasedownload/{id:int}/finishdownload/{token}", FinishDownload);
            app.MapGet("/api/procedurecasedownload/{step:int}/videos/{viewpoint:int}/{resolution:int}/downloadlink/{token}", (HttpContext c, int step, int viewpoint, int resolution, string token) =>
            {
                (JsonObject pc, JsonObject s) = StepOf(step);
                if (s == null || FindLog(c, (int)pc["id"], token) == null || !HasVideo(pc, viewpoint, resolution))
                    return Dto(c, new JsonObject { ["downloadlink"] = null }, 403);
                return Dto(c, new JsonObject { ["downloadlink"] = Root + $"api/proceduresteps/{step}/videos/{viewpoint}/{resolution}?token={token}" });
            });
            app.MapGet("/api/proceduresteps/{step:int}/videos/{viewpoint:int}/{resolution:int}", (HttpContext c, int step, int viewpoint, int resolution) =>
            {
                (JsonObject pc, JsonObject s) = StepOf(step);
                if (s != null && FindLog(c, (int)pc["id"], c.Request.Query["token"]) == null) return Results.StatusCode(403);
                return s != null && HasVideo(pc, viewpoint, resolution) ? File((string)s["video"], "video/mp4") : Results.NotFound();
            });
            app.MapGet("/api/procedurecases/sponsorlogo/{id:int}", (int id) =>
                CaseOf(id) is JsonObject pc && pc["sponsor_logo"] != null ? File((string)pc["sponsor_logo"], "image/png") : Results.NotFound());
            app.MapGet("/api/image/{id:int}", (int id) =>
            {
                JsonObject image = All("cases").SelectMany(pc => pc["steps"].AsArray()).Select(s => s["image"].AsObject()).FirstOrDefault(i => (int)i["id"] == id);
                return image != null ? File((string)image["file"], "image/png") : Results.NotFound();
            });
        }

        /// <summary>Every /api call but testrequest needs a token this server issued.</summary>
        async Task Authenticate(HttpContext context, Func<Task> next)
        {
            string path = context.Request.Path.Value ?? "";
            if (path.StartsWith("/api/") && path != "/api/testrequest")
            {
                string header = context.Request.Headers.Authorization.ToString();
                JsonObject user = null;
                lock (gate)
                {
                    if (header.StartsWith("Bearer ")) tokens.TryGetValue(header.Substring(7), out user);
                }
                if (user == null)
                {
                    context.Response.StatusCode = 401;
                    await context.Response.WriteAsJsonAsync(new JsonObject { ["isError"] = true, ["errorMessage"] = "Unauthenticated. Please sign in again." });
                    return;
                }
                context.Items["user"] = user;
            }
            await next();
        }

        static JsonObject User(HttpContext c) => (JsonObject)c.Items["user"];

        async Task<IResult> IssueToken(HttpRequest request)
        {
            JsonNode body = await JsonNode.ParseAsync(request.Body);
            JsonObject client = catalogue["client"].AsObject();
            JsonObject user = Users.FirstOrDefault(u => (string)u["email"] == (string)body?["username"] && (string)u["password"] == (string)body?["password"]);
            if ((string)body?["grant_type"] != "password" || (int?)body?["client_id"] != (int)client["id"] || (string)body?["client_secret"] != (string)client["secret"])
                return Results.Json(new JsonObject { ["error"] = "invalid_client", ["message"] = "Client authentication failed" }, statusCode: 401);
            if (user == null)
                return Results.Json(new JsonObject { ["error"] = "invalid_grant", ["message"] = "The user credentials were incorrect." }, statusCode: 400);
            // Tokens kept here stay valid until the process stops, even though expires_in is sent.
            // An OAuth server refuses an access token once that lifetime has passed.
            string token = Guid.NewGuid().ToString("N");
            lock (gate) tokens[token] = user;
            // This refresh token is random and is never stored, and only the password grant is
            // accepted. A client therefore cannot refresh its token here, as it can with an OAuth
            // server that issues refresh tokens.
            return Results.Json(new JsonObject
            {
                ["token_type"] = "Bearer", ["expires_in"] = (int)catalogue["token_lifetime_seconds"], ["access_token"] = token, ["refresh_token"] = Guid.NewGuid().ToString("N"),
            });
        }

        IResult StartDownload(HttpContext c, int id)
        {
            string email = (string)User(c)["email"];
            lock (gate)
            {
                if (CaseOf(id) == null || DownloadsLeft(email, id) <= 0)
                    return Dto(c, new JsonObject { ["procedureCaseDownloadLog"] = null, ["message"] = "No downloads left for this case." }, 403);
                downloadsLeft[(email, id)] = DownloadsLeft(email, id) - 1;
                DownloadLog log = new DownloadLog { Id = logs.Count + 1, Token = Guid.NewGuid().ToString("N"), Email = email, CaseId = id, StartedAt = Now() };
                logs.Add(log);
                return Dto(c, new JsonObject { ["procedureCaseDownloadLog"] = LogJson(c, log) });
            }
        }

        IResult FinishDownload(HttpContext c, int id, string token)
        {
            lock (gate)
            {
                DownloadLog log = FindLog(c, id, token);
                if (log == null) return Dto(c, new JsonObject { ["procedureCaseDownloadLog"] = null }, 404);
                log.FinishedAt = Now();
                return Dto(c, new JsonObject { ["procedureCaseDownloadLog"] = LogJson(c, log) });
            }
        }

        /// <summary>Whether the user has finished a download of this case.</summary>
        public bool DownloadFinished(string email, int caseId)
        {
            lock (gate) return logs.Any(l => l.Email == email && l.CaseId == caseId && l.FinishedAt != null);
        }

        public int DownloadsLeftFor(string email, int caseId)
        {
            lock (gate) return DownloadsLeft(email, caseId);
        }

        /// <summary>The user's unfinished download of this case with this token.</summary>
        DownloadLog FindLog(HttpContext c, int caseId, string token)
        {
            lock (gate) return logs.FirstOrDefault(l => l.Token == token && l.CaseId == caseId && l.Email == (string)User(c)["email"] && l.FinishedAt == null);
        }

        static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        static JsonObject LogJson(HttpContext c, DownloadLog log) => new JsonObject
        {
            ["id"] = log.Id, ["token"] = log.Token, ["procedure_case_download_id"] = log.CaseId, ["download_ip_address"] = c.Connection.RemoteIpAddress?.ToString(),
            ["started_at"] = log.StartedAt, ["finished_at"] = log.FinishedAt, ["created_at"] = log.StartedAt, ["updated_at"] = log.FinishedAt ?? log.StartedAt,
        };

        int DownloadsLeft(string email, int caseId) => downloadsLeft.TryGetValue((email, caseId), out int left) ? left : 0;

        /// <summary>The DTO fields every answer carries, the client version check among them.</summary>
        IResult Dto(HttpContext c, JsonObject body, int status = 200)
        {
            bool valid = Version.TryParse(c.Request.Headers["clientversion"], out Version version) && version >= Version.Parse(MinimumClientVersion);
            body["clientVersionValid"] = valid;
            body["clientVersionMessage"] = valid ? null : "This version of the app is no longer supported. Please install version " + MinimumClientVersion + " or later.";
            body["isError"] = false;
            body["errorMessage"] = null;
            return Results.Json(body, statusCode: status);
        }

        static IEnumerable<JsonObject> Filtered(HttpContext c, IEnumerable<JsonObject> items)
        {
            string keyword = c.Request.Query["keyword"];
            return string.IsNullOrEmpty(keyword) ? items : items.Where(i => ((string)i["name"]).Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A Laravel page of the items, from ?page=N.</summary>
        IResult Page(HttpContext c, IEnumerable<JsonObject> items)
        {
            List<JsonObject> all = items.ToList();
            int perPage = (int)catalogue["per_page"];
            int page = int.TryParse(c.Request.Query["page"], out int p) && p > 0 ? p : 1;
            int lastPage = Math.Max(1, (all.Count + perPage - 1) / perPage);
            List<JsonObject> data = all.Skip((page - 1) * perPage).Take(perPage).ToList();
            string path = Root.TrimEnd('/') + c.Request.Path;
            return Dto(c, new JsonObject
            {
                ["current_page"] = page, ["data"] = new JsonArray(data.ToArray<JsonNode>()), ["path"] = path, ["per_page"] = perPage, ["total"] = all.Count, ["last_page"] = lastPage,
                ["from"] = data.Count > 0 ? (page - 1) * perPage + 1 : null, ["to"] = data.Count > 0 ? (page - 1) * perPage + data.Count : null,
                ["first_page_url"] = path + "?page=1", ["last_page_url"] = path + "?page=" + lastPage,
                ["prev_page_url"] = page > 1 ? path + "?page=" + (page - 1) : null, ["next_page_url"] = page < lastPage ? path + "?page=" + (page + 1) : null,
            });
        }

        JsonObject Procedure(JsonObject p)
        {
            JsonObject procedure = (JsonObject)p.DeepClone();
            procedure["specialty"] = ById(All("specialties"), (int)p["specialty_id"]).DeepClone();
            return procedure;
        }

        long Size(string file) => new FileInfo(Path.Combine(media, file)).Length;

        JsonObject CaseSummary(HttpContext c, JsonObject pc)
        {
            string logo = (string)pc["sponsor_logo"];
            JsonObject summary = new JsonObject();
            foreach (string field in new[] { "id", "procedure_id", "name", "description", "recording_location", "recording_date", "surgeon", "subject_gender", "subject_age", "level_of_difficulty", "type_of_pathology", "sponsor_name" })
                summary[field] = pc[field]?.DeepClone();
            summary["sponsor_logo_file_name"] = logo;
            summary["sponsor_logo_file_size"] = logo == null ? 0 : Size(logo);
            lock (gate) summary["downloadsLeft"] = DownloadsLeft((string)User(c)["email"], (int)pc["id"]);
            return summary;
        }

        JsonObject CaseFull(HttpContext c, JsonObject pc)
        {
            JsonObject full = CaseSummary(c, pc);
            full["procedure"] = Procedure(ById(All("procedures"), (int)pc["procedure_id"]));
            full["viewpoints"] = new JsonArray(pc["viewpoint_ids"].AsArray().Select(v => ById(All("viewpoints"), (int)v).DeepClone()).ToArray());
            full["video_resolutions"] = new JsonArray(pc["video_resolution_ids"].AsArray().Select(r => ById(All("video_resolutions"), (int)r).DeepClone()).ToArray());
            full["steps"] = new JsonArray(pc["steps"].AsArray().Select(s => Step(pc, s.AsObject())).ToArray<JsonNode>());
            return full;
        }

        JsonObject Step(JsonObject pc, JsonObject s)
        {
            int stepId = (int)s["id"];
            JsonObject image = s["image"].AsObject();
            string video = (string)s["video"];
            JsonArray videos = new JsonArray();
            foreach (int viewpoint in pc["viewpoint_ids"].AsArray().Select(v => (int)v))
                foreach (int resolution in pc["video_resolution_ids"].AsArray().Select(r => (int)r))
                    videos.Add(new JsonObject
                    {
                        ["id"] = stepId * 100 + viewpoint * 10 + resolution, ["procedure_step_id"] = stepId, ["viewpoint_id"] = viewpoint, ["video_resolution_id"] = resolution,
                        ["video_file_name"] = Path.GetFileNameWithoutExtension(video), ["video_file_extension"] = "mp4", ["video_file_path"] = "media/" + video,
                        ["video_file_size"] = Size(video), ["initial_lat"] = s["initial_lat"]?.DeepClone() ?? 0, ["initial_lon"] = s["initial_lon"]?.DeepClone() ?? 0,
                    });
            return new JsonObject
            {
                ["id"] = stepId, ["procedure_case_id"] = (int)pc["id"], ["order_nr"] = (int)s["order_nr"], ["name"] = (string)s["name"], ["description"] = (string)s["description"],
                ["content_type"] = "video", ["image_id"] = (int)image["id"],
                ["image"] = new JsonObject { ["id"] = (int)image["id"], ["file_name"] = (string)image["file"], ["file_size"] = Size((string)image["file"]) },
                ["videos"] = videos,
            };
        }

        (JsonObject, JsonObject) StepOf(int stepId)
        {
            foreach (JsonObject pc in All("cases"))
                foreach (JsonNode s in pc["steps"].AsArray())
                    if ((int)s["id"] == stepId) return (pc, s.AsObject());
            return (null, null);
        }

        static bool HasVideo(JsonObject pc, int viewpoint, int resolution) =>
            pc["viewpoint_ids"].AsArray().Any(v => (int)v == viewpoint) && pc["video_resolution_ids"].AsArray().Any(r => (int)r == resolution);

        /// <summary>The file's bytes, with its Content-Length, at BytesPerSecond when that is set.</summary>
        IResult File(string name, string contentType)
        {
            string path = Path.Combine(media, name);
            return BytesPerSecond <= 0 ? Results.File(path, contentType) : new SlowFile(path, contentType, BytesPerSecond);
        }

        sealed class SlowFile : IResult
        {
            readonly string path, contentType;
            readonly int bytesPerSecond;

            public SlowFile(string path, string contentType, int bytesPerSecond)
            {
                this.path = path;
                this.contentType = contentType;
                this.bytesPerSecond = bytesPerSecond;
            }

            public async Task ExecuteAsync(HttpContext context)
            {
                byte[] bytes = await System.IO.File.ReadAllBytesAsync(path);
                context.Response.ContentType = contentType;
                context.Response.ContentLength = bytes.Length;
                int chunk = Math.Max(1, bytesPerSecond / 10);
                for (int offset = 0; offset < bytes.Length; offset += chunk)
                {
                    await context.Response.Body.WriteAsync(bytes.AsMemory(offset, Math.Min(chunk, bytes.Length - offset)), context.RequestAborted);
                    await context.Response.Body.FlushAsync(context.RequestAborted);
                    await Task.Delay(100, context.RequestAborted);
                }
            }
        }
    }
}
