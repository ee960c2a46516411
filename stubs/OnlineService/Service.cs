// Stand-in for the online service: answers the requests of the program's clients (002, 003, 006) from its State.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OnlineService
{
    public sealed class Service : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly State _state;
        // Session id to the signed-in user's number; 0 for a session without a user.
        readonly Dictionary<string, int> _sessions = new Dictionary<string, int>();
        readonly Relay _relay = new Relay();

        public string BaseUrl { get; }

        Service(int port, string folder)
        {
            _state = new State(folder);
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
        }

        public static Service Start(int port, string folder)
        {
            var service = new Service(port, folder);
            service._listener.Start();
            Task.Run(service.Listen);
            return service;
        }

        public void Dispose() => _listener.Close();

        async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        class Request
        {
            public string Method;
            public string[] Path;
            public NameValueCollection Query;
            public JToken Body;
            public HttpListenerRequest Raw;
            public User User;
            public string Q(string name) => Query[name];
            public int Int(string name, int fallback) => int.TryParse(Query[name], out int value) ? value : fallback;
        }

        class Reply
        {
            public int Status = 200;
            public object Json;
            public string FilePath;
            public string Text;
        }

        void Answer(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var request = new Request {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray(),
                    Query = context.Request.QueryString,
                    Raw = context.Request,
                };
                if (context.Request.HasEntityBody && context.Request.ContentType?.StartsWith("application/json") == true)
                {
                    using var reader = new StreamReader(context.Request.InputStream);
                    string text = reader.ReadToEnd();
                    request.Body = text.Length > 0 ? JToken.Parse(text) : null;
                }
                lock (_state)
                {
                    string auth = context.Request.Headers["Authorization"];
                    if (auth != null && auth.StartsWith("Bearer ") && _sessions.TryGetValue(auth.Substring(7), out int number))
                        request.User = _state.Users.FirstOrDefault(u => u.UserNumber == number);
                    reply = request.Path.Length > 2 && request.Path[0] == "api" && request.Path[1] == "v1"
                        ? AnswerBFF(request, request.Path.Skip(2).ToArray())
                        : AnswerService(request);
                }
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is System.Xml.XmlException)
            {
                reply = new Reply { Status = 400, Json = new { message = e.Message } };
            }
            var response = context.Response;
            response.StatusCode = reply.Status;
            byte[] bytes = reply.FilePath != null ? File.ReadAllBytes(reply.FilePath)
                : Encoding.UTF8.GetBytes(reply.Text ?? (reply.Json == null ? "" : JsonConvert.SerializeObject(reply.Json, s_Json)));
            response.ContentType = reply.FilePath != null ? "application/octet-stream" : reply.Text != null ? "text/plain" : "application/json";
            response.OutputStream.Write(bytes);
            response.Close();
        }

        // Absent values are left out, so a client keeps its own defaults.
        static readonly JsonSerializerSettings s_Json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        static Reply Json(object value, int status = 200) => new Reply { Json = value, Status = status };
        static readonly Reply NotFound = new Reply { Status = 404, Json = new { message = "not found" } };
        static readonly Reply Unauthorized = new Reply { Status = 401, Json = new { ReturnCode = 1, ReturnMessage = "Not signed in." } };

        string NewSession(int userNumber)
        {
            string id = Guid.NewGuid().ToString("N");
            _sessions[id] = userNumber;
            return id;
        }

        #region The service's own API (002)

        Reply AnswerService(Request r)
        {
            string route = r.Method + " " + string.Join("/", r.Path.Select(p => Regex.IsMatch(p, "^[0-9]+$") ? "#" : p));
            int id = r.Path.Length > 1 && int.TryParse(r.Path[1], out int n) ? n : 0;
            // The update server's files (version list, new-parts history and updates) from the state's Studio folder.
            if (r.Method == "GET" && r.Path[0] == "Studio")
            {
                string file = Path.Combine(_state.Folder, Path.Combine(r.Path));
                return File.Exists(file) ? new Reply { FilePath = file } : NotFound;
            }
            // The Build Together relay (relay/<action>), where the external links point the program at it.
            if (r.Path[0] == "relay" && r.Path.Length == 2)
                return _relay.Answer(r.Path[1], r.Query, r.Body, r.Raw.RemoteEndPoint.Address.ToString()) is object answer ? Json(answer) : NotFound;
            switch (route)
            {
                case "POST login":
                {
                    string username = (string)r.Body?["username"], password = (string)r.Body?["password"];
                    User user = _state.Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
                    if (user == null || user.Password != password)
                        return Json(new { ReturnCode = 1, ReturnMessage = "Invalid username or password." }, 401);
                    return Json(new {
                        ReturnCode = 0, SessionId = NewSession(user.UserNumber),
                        User = new { UserId = user.Username, user.Username, user.UserNumber },
                    });
                }
                case "GET session":
                    return Json(new { ReturnCode = 0, SessionId = NewSession(0) });
                case "GET status":
                    return Json(new { IsOnline = true });
                case "POST activities":
                    return Json(new { ReturnCode = 0 });
                case "POST wanted-list":
                {
                    if (r.User == null) return Unauthorized;
                    var numbers = XDocument.Parse((string)r.Body["xml"] ?? "<INVENTORY/>").Descendants("ITEMID").Select(e => e.Value).ToList();
                    r.User.WantedLists.Add(r.Body);
                    _state.Save();
                    return Json(new {
                        ReturnCode = 0, NumberOfUnknownItems = numbers.Count(number => _state.FindItem(number) == null),
                        CompleteUploadUrl = BaseUrl + "wanted/" + r.User.WantedLists.Count,
                    });
                }
                case "GET items/key":
                {
                    string key = _state.FindItem(r.Q("id"))?.Key;
                    return key == null ? NotFound : Json(key);
                }
                case "POST models/upload":
                    return Upload(r);
                case "POST sketchfab/v3/models":
                    return SketchfabUpload(r);
                case "GET models":
                {
                    int userId = r.Int("userId", 0);
                    var models = Gallery(r.Q("category")).Where(m => userId == 0 || m.UserNumber == userId);
                    return Json(ModelList(r, Filter(models, r.Q("published"), r.Q("visibility"), r.Q("text")), r.Q("sortType"), r.Q("sortOrder")));
                }
                case "GET models/liked":
                {
                    if (r.User == null) return Unauthorized;
                    var liked = Filter(LikedBy(r.User).Where(m => m.Published && Category(m, r.Q("category"))), r.Q("published"), r.Q("visibility"), null);
                    return Json(ModelList(r, liked, r.Q("sortType"), r.Q("sortOrder"), r.User));
                }
                case "GET models/mine":
                {
                    if (r.User == null) return Unauthorized;
                    var mine = _state.Models.Where(m => m.UserNumber == r.User.UserNumber && PublishStatus(m, r.Q("publishStatus")));
                    var sorted = Sort(mine, r.Q("sortType") ?? "CreationDate", r.Q("sortOrder"), r.User).ToList();
                    return Json(new { StartIndex = 0, TotalCount = sorted.Count, Models = sorted.Select(m => UserModel(m, r.User)) });
                }
                case "POST models/liked-status":
                    return Json(r.Body.Values<int>().Select(modelId => r.User?.Liked.Contains(modelId) == true).ToArray());
                case "GET models/#":
                {
                    Model model = Visible(id, r.User);
                    if (model == null) return NotFound;
                    if (r.Q("incrementViewCount") == "True") { model.ViewCount++; _state.Save(); }
                    return Json(ModelDetail(model, r.User));
                }
                case "POST models/#/like":
                {
                    Model model = Visible(id, r.User);
                    if (r.User == null) return Unauthorized;
                    if (model == null) return NotFound;
                    if (!r.User.Liked.Remove(id)) r.User.Liked.Add(id);
                    _state.Save();
                    return Json(new { ReturnCode = 0 });
                }
                case "GET models/#/file":
                    return ModelFile(Visible(id, r.User));
                case "GET my-parts":
                    if (r.User == null) return Unauthorized;
                    return Json(r.User.Collection.Where(e => IsType(e.ItemType, "Part")).Select((e, i) => new {
                        ItemNo = e.ItemNumber, InvItemID = i + 1, InvQty = e.Quantity, InvColorID = e.ColorId,
                    }));
                case "GET my-collection":
                {
                    if (r.User == null) return Unauthorized;
                    var items = r.User.Collection.Where(e => IsType(e.ItemType, r.Q("itemType"))).Select((e, i) => new {
                        ItemNumber = Base(e.ItemNumber), SequenceNumber = Sequence(e.ItemNumber), Color = e.ColorId, e.Quantity, InventoryItemID = i + 1,
                    });
                    items = r.Q("sortType")?.Contains("Quantity") == true ? items.OrderBy(e => e.Quantity) : items.OrderBy(e => e.ItemNumber);
                    if (r.Q("sortOrder") != "Ascending") items = items.Reverse();
                    return Json(Page(items, r.Int("page", 1), r.Int("pageSize", 20)));
                }
                case "POST subsets":
                    return Json(Requested(r).Select(number => _state.Sets.FirstOrDefault(s => s.SetNumber == number)).Where(s => s != null).Select(s => new {
                        Id = s.SetNumber, s.PreviewImage, Name = s.SetName, s.ReleaseYear,
                        Parts = s.Inventory.Select(e => new { Entries = new[] { new {
                            Item = new { e.ItemNumber, Name = _state.FindItem(e.ItemNumber)?.Name, Type = e.ItemType.ToUpperInvariant() },
                            e.ColorId, e.Quantity, e.ExtraQuantity,
                        } } }),
                    }));
                case "POST items/physical":
                    return Json(Requested(r).Select(_state.FindItem).Where(i => i != null)
                        .Select(i => new { i.ItemNumber, i.Name, i.Weight, i.DimensionX, i.DimensionY, i.DimensionZ }));
                case "POST items/known-colors":
                    return Json(Requested(r).Select(_state.FindItem).Where(i => i != null)
                        .Select(i => new { Id = i.ItemNumber, Colors = i.Colors.Select(c => new { Id = c }) }));
                case "POST price-guides":
                    return Json(r.Body.Select(c => _state.Prices.FirstOrDefault(p => p.ItemNumber == (string)c["Item"]?["ItemNumber"] && p.ColorId == (int)c["ColorId"]))
                        .Where(p => p != null).Select(p => new {
                            item = new { p.ItemNumber, _state.FindItem(p.ItemNumber)?.Name }, p.ColorId, p.OrderedNew, p.OrderedUsed, p.InventoryNew, p.InventoryUsed,
                        }));
                case "GET recommendations/most-wanted-sets":
                {
                    var wanted = _state.Sets.Where(s => s.Popular).OrderByDescending(s => _state.Users.Count(u => u.Wanted.Any(e => e.ItemNumber == s.SetNumber)))
                        .Select(s => new { ItemBasic = new { ItemNumber = Base(s.SetNumber), ItemNumberFull = s.SetNumber, ItemName = s.SetName } });
                    return Json(Page(wanted, r.Int("page", 1), r.Int("pageSize", 20)));
                }
                case "POST relationships":
                {
                    var types = (r.Q("types") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                    return Json(Requested(r).Select(_state.FindItem).Where(i => i != null).Select(i => new {
                        i.ItemNumber,
                        Relationships = i.Related.Where(p => types.Length == 0 || types.Contains(p.Key)).Select(p => new {
                            RelationshipType = p.Key,
                            RelatedItems = p.Value.Select(number => new { ItemNumber = number, ItemNumberFull = number, ItemName = _state.FindItem(number)?.Name }),
                        }),
                    }));
                }
                case "POST wanted/search":
                {
                    if (r.User == null) return Unauthorized;
                    // The client sends its item types as the numbers of its enum.
                    var types = r.Body?["ItemTypes"]?.Select(t => t.Type == JTokenType.Integer ? s_ItemTypes[(int)t] : (string)t).ToList();
                    var items = r.User.Wanted.Where(e => types == null || types.Count == 0 || types.Any(t => IsType(e.ItemType, t)))
                        .Select(e => new { ItemNumber = Base(e.ItemNumber), ItemSequenceNumber = Sequence(e.ItemNumber) });
                    if (r.Q("sortOrder") == "Descending") items = items.Reverse();
                    return Json(new { WantedItems = Page(items, r.Int("page", 1), r.Int("pageSize", 20)) });
                }
            }
            if (r.Method == "GET" && r.Path.Length <= 2 && r.Path[0] == "contest")
                return Contest(r.Path.Length == 2 ? r.Path[1] : null);
            return NotFound;
        }

        Reply Upload(Request r)
        {
            if (r.User == null) return Unauthorized;
            var (fileName, bytes) = ReadFormFile(r.Raw);
            if (bytes == null) return Json(new { ReturnCode = 1, ReturnMessage = "No file." }, 400);
            int id = _state.Models.Count == 0 ? 1 : _state.Models.Max(m => m.ModelId) + 1;
            string file = Path.Combine("uploads", id + ".io");
            Directory.CreateDirectory(Path.Combine(_state.Folder, "uploads"));
            File.WriteAllBytes(Path.Combine(_state.Folder, file), bytes);
            _state.Models.Add(new Model {
                ModelId = id, ModelName = r.Q("name") ?? Path.GetFileNameWithoutExtension(fileName), UserNumber = r.User.UserNumber,
                CreationDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, PublishDate = DateTime.UtcNow, File = file,
            });
            _state.Save();
            return Json(new { ReturnCode = 0 });
        }

        // The file part of a multipart/form-data body: its name and bytes.
        static (string, byte[]) ReadFormFile(HttpListenerRequest request)
        {
            var boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            using var buffer = new MemoryStream();
            request.InputStream.CopyTo(buffer);
            byte[] body = buffer.ToArray();
            string text = Encoding.Latin1.GetString(body);
            foreach (Match part in Regex.Matches(text, "--" + Regex.Escape(boundary) + "\r\n(.*?)\r\n\r\n", RegexOptions.Singleline))
            {
                var name = Regex.Match(part.Groups[1].Value, "filename=\"?([^\";\r\n]+)");
                if (!name.Success) continue;
                int start = part.Index + part.Length, end = text.IndexOf("\r\n--" + boundary, start, StringComparison.Ordinal);
                return (name.Groups[1].Value, body[start..end]);
            }
            return (null, null);
        }

        Reply ModelFile(Model model)
        {
            if (model == null || model.File == null || !model.Downloadable) return NotFound;
            string path = Path.Combine(_state.Folder, model.File);
            if (!File.Exists(path)) return NotFound;
            model.DownloadCount++;
            _state.Save();
            return new Reply { FilePath = path };
        }

        Reply Contest(string name)
        {
            string folder = Path.Combine(_state.Folder, "contest");
            if (name == null)
                return new Reply { Text = Directory.Exists(folder) ? string.Join("\n", Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f)) : "" };
            string path = Path.Combine(folder, Path.GetFileName(name));
            return File.Exists(path) ? new Reply { FilePath = path } : NotFound;
        }

        #endregion

        #region Gallery rules, shared by both APIs

        // A published model is in the gallery; its owner sees it unpublished too.
        Model Visible(int id, User user) => _state.Models.FirstOrDefault(m => m.ModelId == id && (m.Published || m.UserNumber == user?.UserNumber));

        IEnumerable<Model> Gallery(string category) => _state.Models.Where(m => m.Published && Category(m, category));

        static bool Category(Model model, string category)
        {
            switch (category)
            {
                case null: case "": case "All": case "Everything": case "Unfiltered": case "Invalid": case "Popular": case "TotalPopular": case "Daily":
                    return true;
                // The home screen asks for its staff picks as LEGOModel.
                case "StaffPicks": case "Featured": case "FeatureDesign": case "LEGOModel":
                    return model.StaffPick;
                default:
                    return string.Equals(model.Category?.TrimEnd('s'), category.TrimEnd('s'), StringComparison.OrdinalIgnoreCase);
            }
        }

        static IEnumerable<Model> Filter(IEnumerable<Model> models, string published, string visibility, string text)
        {
            TimeSpan? age = published switch {
                "Day" or "Last24h" or "Past24Hours" => TimeSpan.FromDays(1),
                "Week" or "LastWeek" or "PastWeek" => TimeSpan.FromDays(7),
                "Month" or "LastMonth" or "PastMonth" => TimeSpan.FromDays(30),
                _ => null,
            };
            return models.Where(m => (age == null || (m.PublishDate ?? m.CreationDate) >= DateTime.UtcNow - age)
                && (visibility switch { "Downloadable" => m.Downloadable, "ForDisplay" or "ForDisplayOnly" => !m.Downloadable, _ => true })
                && (string.IsNullOrEmpty(text) || m.ModelName?.Contains(text, StringComparison.OrdinalIgnoreCase) == true));
        }

        static bool PublishStatus(Model model, string status) => status switch {
            "Unpublished" or "Private" => !model.Published,
            "StudioGallery" or "Published" => model.Published,
            _ => true,
        };

        IEnumerable<Model> LikedBy(User user) => Enumerable.Reverse(user.Liked).Select(id => _state.Models.FirstOrDefault(m => m.ModelId == id)).Where(m => m != null);

        // Descending unless asked otherwise; "recently liked" keeps the order of the user's likes.
        IEnumerable<Model> Sort(IEnumerable<Model> models, string sortType, string sortOrder, User user)
        {
            Func<Model, IComparable> key = sortType switch {
                "Views" => m => m.ViewCount,
                "Downloads" => m => m.DownloadCount,
                "Likes" or "TotalLikes" or "Top" or "Popular" => m => _state.LikeCount(m),
                "ModelName" or "Name" => m => m.ModelName ?? "",
                "ModifiedDate" or "LastUpdatedDate" => m => m.ModifiedDate ?? m.CreationDate,
                "CreatedDate" or "CreationDate" => m => m.CreationDate,
                "RecentlyLiked" when user != null => m => -user.Liked.IndexOf(m.ModelId),
                _ => m => m.PublishDate ?? m.CreationDate,
            };
            var sorted = models.OrderBy(key).ThenBy(m => m.ModelId);
            return sortOrder == "Ascending" ? sorted : sorted.Reverse();
        }

        static IEnumerable<T> Page<T>(IEnumerable<T> items, int page, int pageSize) => items.Skip(Math.Max(0, page - 1) * pageSize).Take(pageSize);

        object ModelList(Request r, IEnumerable<Model> models, string sortType, string sortOrder, User user = null)
        {
            var all = Sort(models, sortType, sortOrder, user ?? r.User).ToList();
            int page = r.Int("page", 1), pageSize = r.Int("pageSize", 20);
            return new { StartIndex = (page - 1) * pageSize, TotalCount = all.Count, Models = Page(all, page, pageSize).Select(m => UserModel(m, r.User)) };
        }

        static long Unix(DateTime date) => new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Utc)).ToUnixTimeMilliseconds();

        Dictionary<string, object> UserModel(Model m, User viewer)
        {
            User owner = _state.Users.FirstOrDefault(u => u.UserNumber == m.UserNumber);
            return new Dictionary<string, object> {
                ["ModelId"] = m.ModelId, ["ModelName"] = m.ModelName, ["ModelStatus"] = 3,
                ["UserBuilder"] = new { User = new { UserId = m.UserNumber, UserName = owner?.Username } },
                ["ViewCount"] = m.ViewCount, ["DownloadCount"] = m.DownloadCount, ["LikesCount"] = _state.LikeCount(m),
                ["IsModelLiked"] = viewer?.Liked.Contains(m.ModelId) == true, ["IsDownloadable"] = m.Downloadable,
                ["CreationDate"] = Unix(m.CreationDate), ["ModifiedDate"] = m.ModifiedDate == null ? null : Unix(m.ModifiedDate.Value),
                ["PublishDate"] = m.PublishDate == null ? null : Unix(m.PublishDate.Value), ["IsForcedPrivate"] = false,
            };
        }

        // Sketchfab's model upload (multipart: modelFile, name), with a user's token ("Authorization: Token <SketchfabToken>"):
        // the file is kept as sketchfab/<uid>/<file name>.
        Reply SketchfabUpload(Request r)
        {
            string auth = r.Raw.Headers["Authorization"];
            // Only the "Token <key>" scheme is accepted here; Sketchfab also accepts OAuth
            // "Bearer" tokens.
            if (_state.Users.All(u => u.SketchfabToken == null || auth != "Token " + u.SketchfabToken))
                return Json(new { detail = "Invalid token." }, 401);
            // This takes the first form part that carries a file name, whatever its field is
            // called, and never reads the name field; Sketchfab expects the file under modelFile
            // and uses name as the model's title.
            var (fileName, bytes) = ReadFormFile(r.Raw);
            if (bytes == null) return Json(new { detail = "No model file." }, 400);
            string uid = Guid.NewGuid().ToString("N");
            string folder = Path.Combine(_state.Folder, "sketchfab", uid);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(fileName)), bytes);
            return Json(new { uid }, 201);
        }

        object ModelDetail(Model m, User viewer)
        {
            var detail = UserModel(m, viewer);
            detail["ModelFileName"] = Path.GetFileName(m.File);
            detail["ItemsCount"] = m.PartCount;
            detail["LotsCount"] = m.LotCount;
            detail["ColorsCount"] = m.ColorCount;
            detail["UserModelContents"] = m.Description == null ? new object[0] : new object[] { new { ContentType = 1, m.Description } };
            return detail;
        }

        #endregion

        #region The BFF API (006) and the backend's gallery activities (003), under /api/v1/

        Reply AnswerBFF(Request r, string[] path)
        {
            string route = r.Method + " " + string.Join("/", path.Select(p => Regex.IsMatch(p, "^[0-9]+$") ? "#" : p));
            int id = path.Select(p => int.TryParse(p, out int n) ? n : 0).FirstOrDefault(n => n != 0);
            switch (route)
            {
                case "GET status":
                    return Json(new { Status = "Active" });
                case "GET third-party-services/services-status":
                    return Json(new { IsPriviNexOnline = true });
                case "GET blmembership/authorize":
                    return r.User == null ? Unauthorized : Json(new { IsMember = r.User.Member });
                case "GET content/notifications/critical":
                    return Json(new { Notifications = ForVersion(_state.Content["Notifications"], r.Q("appVersion")) });
                case "GET content/notifications/feedback":
                    return Json(new { FeedbackNotifications = ForVersion(_state.Content["FeedbackNotifications"], r.Q("appVersion")) });
                case "GET content/external-links":
                    return Json(new { Links = _state.Content["Links"] ?? new JArray() });
                case "GET content/featured-items":
                    return Json(new { FeaturedItems = _state.Content["FeaturedItems"] ?? new JArray() });
                case "GET gallery/activities":
                    return Json(new { Activities = _state.Activities.Select(a => new { a.EventId, a.Name }) });
                case "GET gallery/activities/#/models":
                {
                    Activity activity = _state.Activities.FirstOrDefault(a => a.EventId == id);
                    if (activity == null) return NotFound;
                    return BFFModelList(r, Gallery(null).Where(m => activity.ModelIds.Contains(m.ModelId)));
                }
                case "GET gallery/models/staffpicks":
                    return BFFModelList(r, Gallery("StaffPicks"));
                case "GET gallery/models/my-models":
                    if (r.User == null) return Unauthorized;
                    return BFFModelList(r, _state.Models.Where(m => m.UserNumber == r.User.UserNumber && PublishStatus(m, r.Q("publishStatus"))));
                case "GET gallery/models/my-liked-models":
                    if (r.User == null) return Unauthorized;
                    return BFFModelList(r, LikedBy(r.User).Where(m => m.Published && Category(m, r.Q("galleryCategoryFilter"))));
                case "GET gallery/models/is-liked":
                    return Json(new { ModelsLiked = (r.Query.GetValues("modelIds") ?? new string[0]).Select(int.Parse)
                        .Select(modelId => new { ModelId = modelId, IsLiked = r.User?.Liked.Contains(modelId) == true }) });
                case "GET gallery/models/#":
                {
                    Model model = Visible(id, r.User);
                    return model == null ? NotFound : Json(new { Model = BFFModel(model, true) });
                }
                case "GET gallery/models/#/file":
                    return Visible(id, r.User) == null ? NotFound : Json(new { DownloadUrl = BaseUrl + "models/" + id + "/file" });
                case "GET gallery/models/#/is-liked":
                    return Json(new { ModelId = id, IsLiked = r.User?.Liked.Contains(id) == true });
                case "PUT gallery/models/#/is-liked":
                {
                    if (r.User == null) return Unauthorized;
                    if (Visible(id, r.User) == null) return NotFound;
                    r.User.Liked.Remove(id);
                    if (r.Body?.Value<bool>() == true) r.User.Liked.Add(id);
                    _state.Save();
                    return Json(null);
                }
                case "POST gallery/models/#/view":
                {
                    Model model = Visible(id, r.User);
                    if (model == null) return NotFound;
                    model.ViewCount++;
                    _state.Save();
                    return Json(null);
                }
                case "POST info/batch/meta":
                    return Json(new { Items = BatchIds(r).Select(_state.FindItem).Where(i => i != null).Select(i => new { i.ItemNumber, i.ItemType, i.Name, i.Weight }) });
                case "POST info/batch/similar":
                    return Json(new { Items = BatchIds(r).Select(_state.FindItem).Where(i => i != null).Select(i => new {
                        i.ItemNumber, SimilarItems = i.Related.Values.SelectMany(v => v).Distinct(),
                    }) });
                case "GET sets":
                    return SetList(r, _state.Sets);
                case "GET sets/popular":
                    return SetList(r, _state.Sets.Where(s => s.Popular));
                case "GET sets/collection":
                    if (r.User == null) return Unauthorized;
                    return SetList(r, _state.Sets.Where(s => r.User.Collection.Any(e => e.ItemNumber == s.SetNumber)));
                case "GET sets/wanted":
                    if (r.User == null) return Unauthorized;
                    return SetList(r, _state.Sets.Where(s => r.User.Wanted.Any(e => e.ItemNumber == s.SetNumber)));
                case "GET sets/categories":
                    return Json(new { Categories = _state.Sets.Select(s => s.CategoryName).Where(c => c != null).Distinct().OrderBy(c => c) });
                case "POST price-guide/batch":
                    return Json(new { PriceGuides = (r.Body?["items"] as JArray ?? new JArray())
                        .Select(q => _state.Prices.FirstOrDefault(p => p.ItemNumber == (string)q["itemNumber"] && p.ColorId == (int?)q["colorId"]))
                        .Where(p => p != null) });
                case "POST wanted/upload":
                {
                    if (r.User == null) return Unauthorized;
                    r.User.WantedLists.Add(r.Body);
                    _state.Save();
                    return Json(new { CompleteUploadUrl = BaseUrl + "wanted/" + r.User.WantedLists.Count });
                }
            }
            if (r.Method == "GET" && path.Length == 4 && path[0] == "gallery" && path[1] == "models" && path[2] == "category")
                return BFFModelList(r, Gallery(path[3]));
            if (r.Method == "GET" && path.Length == 4 && path[0] == "info" && path[3] == "inventory")
                return Inventory(path[1], path[2]);
            return NotFound;
        }

        // The notifications of a content list for the version asked: those naming no AppVersion, and those naming it.
        static JArray ForVersion(JToken list, string version) =>
            new JArray((list ?? new JArray()).Where(n => n["AppVersion"] == null || (string)n["AppVersion"] == version));

        Reply Inventory(string itemType, string itemNumber)
        {
            LEGOSet set = _state.Sets.FirstOrDefault(s => string.Equals(s.SetNumber, itemNumber, StringComparison.OrdinalIgnoreCase));
            if (set == null || !IsType("Set", itemType)) return NotFound;
            return Json(new { Items = new[] { new {
                ItemNumber = set.SetNumber, ItemType = "Set", Name = set.SetName,
                Entries = set.Inventory.Select(e => new {
                    Item = new { e.ItemNumber, e.ItemType, _state.FindItem(e.ItemNumber)?.Name, e.ColorId, e.Quantity, e.ExtraQuantity },
                    StickerVariants = new object[0],
                }),
            } } });
        }

        static IEnumerable<string> BatchIds(Request r) => (r.Body?["itemIds"] as JArray ?? new JArray()).Select(t => (string)t["itemNumber"] ?? (string)t);

        Reply SetList(Request r, IEnumerable<LEGOSet> sets)
        {
            string category = r.Q("category"), text = r.Q("textFilter");
            var list = sets.Where(s => string.IsNullOrEmpty(category) || s.CategoryName == category)
                .Where(s => string.IsNullOrEmpty(text) || s.SetName?.Contains(text, StringComparison.OrdinalIgnoreCase) == true
                    || s.SetNumber.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            Func<LEGOSet, IComparable> key = r.Q("sortType") switch {
                "SetName" => s => s.SetName ?? "",
                "ReleaseYear" => s => s.ReleaseYear,
                "PartCount" => s => s.Inventory.Sum(e => e.Quantity),
                _ => s => s.SetNumber,
            };
            var sorted = (r.Q("sortOrder") == "Descending" ? list.OrderByDescending(key) : list.OrderBy(key)).ToList();
            int page = r.Int("pageNumber", 1);
            return Json(new {
                PageNumber = page, TotalCount = sorted.Count,
                Sets = Page(sorted, page, r.Int("pageSize", 20)).Select(s => new {
                    s.SetNumber, s.SetName, s.CategoryName, s.ReleaseYear, PartCount = s.Inventory.Sum(e => e.Quantity), LotCount = s.Inventory.Count,
                }),
            });
        }

        Reply BFFModelList(Request r, IEnumerable<Model> models)
        {
            var filtered = Filter(models, r.Q("galleryPublishDateFilter"), r.Q("visibilityFilter"), r.Q("searchText"));
            var sorted = Sort(filtered, r.Q("sortType"), r.Q("sortOrder"), r.User).ToList();
            int page = r.Int("page", 1);
            return Json(new { PageNumber = page, TotalCount = sorted.Count, Models = Page(sorted, page, r.Int("pageSize", 20)).Select(m => BFFModel(m, false)) });
        }

        object BFFModel(Model m, bool details)
        {
            User owner = _state.Users.FirstOrDefault(u => u.UserNumber == m.UserNumber);
            var model = new Dictionary<string, object> {
                ["Category"] = m.Category, ["ModelId"] = m.ModelId, ["ModelName"] = m.ModelName,
                ["Creator"] = new { UserId = m.UserNumber, owner?.Username },
                ["ViewCount"] = m.ViewCount, ["DownloadCount"] = m.DownloadCount, ["LikeCount"] = _state.LikeCount(m), ["CommentCount"] = 0,
                ["CreationDate"] = m.CreationDate, ["PublishDate"] = m.PublishDate, ["ModifiedDate"] = m.ModifiedDate ?? m.CreationDate,
                ["IsDownloadable"] = m.Downloadable, ["IsPartsListAvailable"] = false, ["IsForcedPrivate"] = false,
                ["IsPublished"] = m.Published, ["PublishStatus"] = m.Published ? "Publish" : "Private",
            };
            if (details)
            {
                model["PartCount"] = m.PartCount;
                model["LotCount"] = m.LotCount;
                model["ColorCount"] = m.ColorCount;
                model["DescriptionContents"] = m.Description == null ? new object[0] : new object[] { new { ContentType = "HTMLText", HtmlText = m.Description } };
            }
            return model;
        }

        #endregion

        static IEnumerable<string> Requested(Request r) => (r.Body as JArray ?? new JArray()).Select(t => (string)t["ItemNumber"] ?? (string)t["Item"]?["ItemNumber"]);

        static readonly string[] s_ItemTypes = { "PART", "SET", "MINIFIG", "Part", "Set", "Minifig", "Book", "Gear", "Catalog", "Instruction", "UnsortedLot", "OriginalBox" };

        // A set's number is its base number and sequence (6467-1); other items have no sequence.
        static string Base(string number) => Sequence(number) > 0 ? number.Substring(0, number.LastIndexOf('-')) : number;
        static int Sequence(string number) => int.TryParse(number.Substring(number.LastIndexOf('-') + 1), out int n) && number.Contains('-') ? n : 0;

        static bool IsType(string type, string asked) => string.IsNullOrEmpty(asked) || string.Equals(type, asked, StringComparison.OrdinalIgnoreCase)
            || string.Equals(type?.Substring(0, 1), asked, StringComparison.OrdinalIgnoreCase);
    }
}
