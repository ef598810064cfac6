// Stands in for: the ServerBox web interface (api.php, cam.php, /websites/WebServer/) — each call of
// the protocol in Program.cs's top comment, answered from the in-memory panel state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace ServerBoxStandIn
{
    /// <summary>One request: query keys and form fields read alike (form wins).</summary>
    internal class Req
    {
        public HttpContext Ctx;
        public IFormCollection Form;
        public Session Session;

        public bool Has(string key)
        {
            return (Form != null && Form.ContainsKey(key)) || Ctx.Request.Query.ContainsKey(key);
        }

        /// <summary>The call name: an exact (case-sensitive) query key or form field.</summary>
        public bool Call(string key)
        {
            return (Form != null && Form.Keys.Contains(key, StringComparer.Ordinal)) || Ctx.Request.Query.Keys.Contains(key, StringComparer.Ordinal);
        }

        public string Get(string key, string def = "")
        {
            if (Form != null && Form.TryGetValue(key, out var f))
            {
                return f.ToString();
            }
            if (Ctx.Request.Query.TryGetValue(key, out var q))
            {
                return q.ToString();
            }
            return def;
        }

        public int Int(string key, int def = 0)
        {
            return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : def;
        }

        public uint UInt(string key)
        {
            return uint.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out uint v) ? v : 0;
        }
    }

    /// <summary>A reply: JSON text, plain text or bytes.</summary>
    internal class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body;
        public string FileName;

        public static readonly JsonSerializerOptions Opts = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, IncludeFields = true };

        public static Reply Json(object o)
        {
            return new Reply { Body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(o, Opts)) };
        }

        public static Reply Text(string s, int status = 200)
        {
            return new Reply { Body = Encoding.UTF8.GetBytes(s), ContentType = "text/plain; charset=utf-8", Status = status };
        }

        public static Reply Bytes(byte[] b, string mime, string fileName = null)
        {
            return new Reply { Body = b, ContentType = mime, FileName = fileName };
        }

        public static Reply Result(bool ok)
        {
            return Json(new { result = ok });
        }

        public static Reply NotFound()
        {
            return Text("Not found", 404);
        }
    }

    internal class Api
    {
        readonly Panel m_panel;
        readonly Func<string> m_camBase;
        int m_camFrame;

        public Api(Panel panel, Func<string> camBase)
        {
            m_panel = panel;
            m_camBase = camBase;
        }

        Panel P => m_panel;

        public async Task Handle(HttpContext ctx)
        {
            var req = new Req { Ctx = ctx };
            if (ctx.Request.HasFormContentType)
            {
                req.Form = await ctx.Request.ReadFormAsync();
            }
            Reply reply;
            try
            {
                lock (m_panel)
                {
                    reply = Dispatch(req);
                }
            }
            catch (Exception ex)
            {
                P.Output("ERROR " + ctx.Request.Path + ctx.Request.QueryString + ": " + ex.Message);
                reply = Reply.Text("[]", 500);
            }
            ctx.Response.StatusCode = reply.Status;
            ctx.Response.ContentType = reply.ContentType;
            if (reply.FileName != null)
            {
                ctx.Response.Headers["Content-Disposition"] = "attachment; filename=\"" + reply.FileName + "\"";
            }
            await ctx.Response.Body.WriteAsync(reply.Body, 0, reply.Body.Length);
        }

        Reply Dispatch(Req r)
        {
            string path = r.Ctx.Request.Path.Value ?? "";
            if (path.StartsWith("/websites/WebServer/", StringComparison.Ordinal))
            {
                return StaticFile(path.Substring("/websites/WebServer/".Length));
            }
            bool cam = path == "/cam.php";
            if (!cam && path != "/api.php")
            {
                return Reply.NotFound();
            }
            if (!cam && r.Call("Login"))
            {
                return Login(r);
            }
            string sid = r.Ctx.Request.Query["sid"].ToString();
            if (string.IsNullOrEmpty(sid))
            {
                sid = r.Ctx.Request.Cookies["PHPSESSID"] ?? "";
            }
            if (!P.Sessions.TryGetValue(sid, out r.Session))
            {
                return Reply.Text("No read rights");
            }
            if (cam)
            {
                return Camera(r);
            }
            if (r.Call("Logout")) return Logout(r);
            if (r.Call("PushToken")) return PushToken(r);
            if (r.Call("header")) return Header();
            if (r.Call("EreignisLog")) return Poll(0, int.MaxValue);
            if (r.Call("IrasBasicBox")) return Poll(r.Int("id"), r.Int("count", 25));
            if (r.Call("History")) return HistoryCall(r);
            if (r.Call("EventDetails")) return EventDetails(r);
            if (r.Call("RouteCard")) return RouteCard(r);
            if (r.Call("Document")) return Document(r);
            if (r.Call("ElementInfo")) return ElementInfo(r);
            if (r.Call("OverviewGroups")) return OverviewGroups(r);
            if (r.Call("Overview")) return Overview(r);
            if (r.Call("Command")) return Command(r);
            if (r.Call("FoxTagCommand")) return FoxTagCommand(r);
            if (r.Call("FatState")) return FatState();
            if (r.Call("FatKey")) return FatKey(r);
            if (r.Call("FbfConfig")) return Reply.Json(FbfConfig());
            if (r.Call("FbfState")) return Reply.Json(P.FbfState());
            if (r.Call("FbfKey")) return FbfKey(r);
            if (r.Call("FbfElevated")) { P.FbfElevated = r.Get("on") == "1"; return Reply.Result(true); }
            if (r.Call("RevisionActivity")) { P.RevisionActivity = r.Get("on") == "1"; return Reply.Result(true); }
            if (r.Call("RevisionData")) return RevisionData(r);
            if (r.Call("RevisionHistory")) return RevisionHistory();
            if (r.Call("RevisionOverview")) return RevisionOverview(r);
            if (r.Call("Revision")) return RoundCall(r);
            if (r.Call("Notes")) return NotesList();
            if (r.Call("Note")) return NoteGet(r);
            if (r.Call("SetNote")) return NoteSet(r);
            if (r.Call("SetTestState")) return Reply.Result(P.SetTested(r.Get("mapKey"), r.Int("revId")));
            if (r.Call("Checklist")) return Reply.Json(JsonDocument.Parse(Checklist(r.Int("revId"), r.Get("sign") == "1")).RootElement);
            if (r.Call("SaveChecklist")) return SaveChecklist(r);
            if (r.Call("Export")) return Export(r);
            if (r.Call("GenDocs")) return GenDocsList();
            if (r.Call("GenDoc")) return GenDocGet(r);
            if (r.Call("DeleteGenDoc")) return GenDocDelete(r);
            if (r.Call("PollutionRefresh")) return PollutionRefresh();
            if (r.Call("PollutionData")) return PollutionData();
            if (r.Call("PrintRouteCard")) return PrintRouteCard(r);
            if (r.Call("CamUrl")) return Reply.Json(new { url = m_camBase() + "/cam.php?sid=" + r.Session.Sid + "&key=" + r.Get("key") + "&step=1" });
            if (r.Call("WBData")) return WBData();
            if (r.Call("WBProjActivate")) return WBProjActivate(r);
            return Reply.Text("[]", 400);
        }

        // ------------------------------------------------------------ login
        Reply Login(Req r)
        {
            string user = r.Get("user");
            string password = r.Get("password");
            var now = DateTime.Now;
            if (!P.LoginCounters.TryGetValue(user, out var counter) || (counter.left == 0 && counter.bannedUntil <= now))
            {
                counter = (P.Cfg.MaxLoginAttempts, DateTime.MinValue);
            }
            if (counter.left == 0)
            {
                P.LoginCounters[user] = counter;
                return Banned(counter.bannedUntil - now);
            }
            var u = P.Cfg.Users.FirstOrDefault(x => x.Name == user);
            if (u == null || u.Password != password)
            {
                counter.left--;
                if (counter.left <= 0)
                {
                    counter = (0, now.AddSeconds(P.Cfg.BanSeconds));
                    P.LoginCounters[user] = counter;
                    P.Output("LOGIN " + user + " banned for " + P.Cfg.BanSeconds + " s");
                    return Banned(counter.bannedUntil - now);
                }
                P.LoginCounters[user] = counter;
                P.Output("LOGIN " + user + " refused, " + counter.left + " attempt(s) left");
                return Reply.Json(new { LoginIncorrect = true, AttemptsLeft = counter.left });
            }
            P.LoginCounters.Remove(user);
            var s = new Session { Sid = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(), User = u, Os = r.Int("os") };
            P.Sessions[s.Sid] = s;
            P.Output("LOGIN " + user + " session " + s.Sid);
            var c = P.Cfg;
            var features = new Dictionary<string, object>();
            foreach (var f in new[] { "AllGroups", "AsyncDocGeneration", "CUCheckState", "Checklist", "ChecklistSign", "FoxTag", "RevisionHistory", "NORAGUIRange",
                "NORASingleDetectorSupport", "PrinterActive", "SepaEvent", "SepaFlags", "SupportAnsteuern", "SupportTestmode", "UseComment" })
            {
                features[f] = c.Feature(f);
            }
            features["isNewEventAndPresentCheckVersion"] = c.Features.TryGetValue("isNewEventAndPresentCheckVersion", out var vv) && vv.ValueKind == JsonValueKind.Number ? vv.GetInt32() : 2;
            var none = new Dictionary<string, string> { ["r"] = "0", ["w"] = "0" };
            return Reply.Json(new Dictionary<string, object>
            {
                ["LoginIncorrect"] = false,
                ["sid"] = s.Sid,
                ["ApiVersion"] = c.ApiVersion,
                ["WartungsBox"] = P.WartungsBox,
                ["LoginData"] = new Dictionary<string, string>
                {
                    ["ComServerVersion"] = c.ComServerVersion,
                    ["WebVersion"] = c.WebVersion,
                    ["DBVersion"] = c.DBVersion,
                    ["ConfigVersion"] = c.ConfigVersion,
                    ["BoxIdentifier"] = c.BoxIdentifier,
                    ["ProjectName"] = P.WartungsBox ? c.WartungsBox.Name : c.ProjectName,
                    ["Logo"] = JsonSerializer.Serialize(new { name = "logo.png", version = 1, url = "logo.png", chksum = "" }),
                    ["FatLogo"] = JsonSerializer.Serialize(new { name = "fatlogo.png", version = 1, url = "fatlogo.png", chksum = "" })
                },
                ["FatRights"] = new { isAllowed = u.FatRead, isWriteable = u.FatWrite },
                // Object licences: every right refused, always.
                ["ObjektLizenzen"] = new Dictionary<string, Dictionary<string, string>> { ["FAT"] = none, ["FBF"] = none, ["Bed"] = none, ["NF3x/5x"] = none },
                ["EndState"] = new { RevisionEndWith = 0, TestModeEndWith = 0, EinzelTestModeWirktAufAlle = 0 },
                ["BoxFeatures"] = features,
                ["ExportoptionsHistory"] = ExportOptionsHistory(),
                ["ExportoptionsRevision"] = ExportOptionsRevision(),
                ["FBFConfig"] = FbfConfig()
            });
        }

        static Reply Banned(TimeSpan left)
        {
            return Reply.Json(new { LoginIncorrect = true, AttemptsLeft = 0, Banned = true, BanTime = Math.Max(1, (int)Math.Ceiling(left.TotalSeconds)) });
        }

        Reply Logout(Req r)
        {
            P.Sessions.Remove(r.Session.Sid);
            if (r.Get("removeToken") == "1" && r.Session.Token != null)
            {
                P.PushTokens.Remove(r.Session.Token);
            }
            P.Output("LOGOUT " + r.Session.User.Name);
            return Reply.Result(true);
        }

        Reply PushToken(Req r)
        {
            string token = r.Get("token");
            if (token == "")
            {
                return Reply.Result(false);
            }
            r.Session.Token = token;
            r.Session.Os = r.Int("os", r.Session.Os);
            if (!P.PushTokens.Contains(token))
            {
                P.PushTokens.Add(token);
            }
            P.Output("PUSHTOKEN " + token);
            return Reply.Result(true);
        }

        static object ExportOption(string type, string ext, string desc, string mime, string prefix, bool filter, string[] sign)
        {
            return new { type, extension = ext, description = desc, mime, prefix, filter, sign };
        }

        object[] ExportOptionsHistory()
        {
            return new[]
            {
                ExportOption("PDF", "pdf", "PDF-Dokument", "application/pdf", "Ereignisspeicher_", true, new string[0]),
                ExportOption("CSV", "csv", "CSV-Tabelle", "text/csv", "Ereignisspeicher_", true, new string[0])
            };
        }

        object[] ExportOptionsRevision()
        {
            var list = new List<object>
            {
                ExportOption("PDF", "pdf", "Revisionsprotokoll (PDF)", "application/pdf", "Revision_", true, new[] { "Wartender" }),
                ExportOption("CSV", "csv", "Revisionsprotokoll (CSV)", "text/csv", "Revision_", false, new string[0])
            };
            if (P.Cfg.Feature("Checklist"))
            {
                list.Add(ExportOption("Checkliste", "pdf", "Prüfliste", "application/pdf", "Pruefliste_", false, new[] { "Wartender", "Kunde" }));
            }
            return list.ToArray();
        }

        object FbfConfig()
        {
            string[] names = { "", "ÜE ausgelöst", "Löschanlage ausgelöst", "Brandfallsteuerung ab", "Akustische Signale ab", "BMZ rückstellen", "ÜE ab", "ÜE prüfen", "Bedienfeld in Betrieb" };
            var buttons = new List<object>();
            for (int id = 1; id <= 8; id++)
            {
                // ButtonTyp_e: 0 none, 1 Schalter, 2 Taster; LedColor_e: 2 red, 3 yellow, 4 green, 5 white
                int typ = id == 3 || id == 4 || id == 6 ? 1 : id == 5 || id == 7 ? 2 : 0;
                buttons.Add(new { buttonID = id, id, typ, name = names[id], led = 1, ledColor = id <= 2 ? 2 : id == 8 ? 4 : 3, buttonLedColor = typ != 0 ? 5 : 0, active = 1 });
            }
            return new { active = 1, name = "FBF " + P.Cfg.ProjectName, FBFFunctionComServer = 1, buttons };
        }

        // ------------------------------------------------------------ header / events / history
        Reply Header()
        {
            return Reply.Json(new { levelHeader = P.Cfg.Layers.Select(l => new { ebene = l.Ebene, levelName = l.Name, assoCodes = l.Codes }) });
        }

        object NewEvent(PanelEvent e)
        {
            return new { id = e.Id, ebene = e.Layer.ToString(CultureInfo.InvariantCulture), name = P.CodeName(e.Code) + " " + P.Address(e.Bmz, e.Gruppe, e.Melder) + " " + e.Text, notificate = 0, bmz = e.Bmz, gruppe = e.Gruppe, melder = e.Melder, typ = e.Typ, eventcode = e.Code };
        }

        Reply Poll(int lastId, int count)
        {
            var present = P.PresentEvents();
            var fresh = present.Where(e => e.Id > lastId).Take(Math.Max(0, count)).Select(NewEvent).ToList();
            if (fresh.Count == 0)
            {
                fresh.Add(new { id = 0, ebene = "0", name = "", notificate = 0, bmz = 0, gruppe = 0u, melder = 0, typ = (ushort)0, eventcode = (byte)0 });
            }
            var c = P.Cfg;
            return Reply.Json(new
            {
                ServerConnection = 1,
                irasBasicBox = new { ConfigVersion = c.ConfigVersion, BoxIdentifier = c.BoxIdentifier },
                isNewEventAndPresentCheck = new
                {
                    isNewEvent = fresh,
                    presentEvents = present.Select(e => e.Id).ToList(),
                    revisionState = new { revisionState = P.RevisionState() },
                    secureState = new { Secure = false },
                    GenDocs = new { lastid = P.GenDocs.Count == 0 ? 0 : P.GenDocs.Max(d => d.Id), count = P.GenDocs.Count },
                    FoxTagState = new { State = 0, JobNumber = "", JobLabel = "" },
                    sysState = new { AkkuState = 0, PowerState = 0, KeyState = 0, LTELevel = 0 }
                }
            });
        }

        /// <summary>The Base64 filter travels unescaped, so '+' may arrive as ' '.</summary>
        static JsonElement? ParseFilter(string b64)
        {
            if (string.IsNullOrEmpty(b64))
            {
                return null;
            }
            try
            {
                var json = Encoding.UTF8.GetString(Convert.FromBase64String(b64.Replace(' ', '+')));
                return JsonDocument.Parse(json).RootElement;
            }
            catch (Exception)
            {
                return null;
            }
        }

        static bool GetBool(JsonElement e, string name)
        {
            if (!e.TryGetProperty(name, out var v))
            {
                return false;
            }
            return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetInt32() != 0);
        }

        static long GetLong(JsonElement e, string name)
        {
            return e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt64() : 0;
        }

        bool Matches(HistoryEntry h, JsonElement? filter)
        {
            if (filter == null || filter.Value.ValueKind != JsonValueKind.Object)
            {
                return true;
            }
            var f = filter.Value;
            if (f.TryGetProperty("TimeArea", out var ta) && ta.ValueKind == JsonValueKind.Object)
            {
                if (ta.TryGetProperty("From", out var from) && DateTime.TryParse(from.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var tf) && h.Time < tf)
                {
                    return false;
                }
                if (ta.TryGetProperty("To", out var to) && DateTime.TryParse(to.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var tt) && h.Time > tt)
                {
                    return false;
                }
            }
            string dir = h.Outgoing ? "OutGoing" : "InComing";
            if (f.TryGetProperty("Levels", out var levels) && levels.ValueKind == JsonValueKind.Array && levels.GetArrayLength() > 0)
            {
                if (!levels.EnumerateArray().Any(l => GetLong(l, "Id") == h.Layer && GetBool(l, dir)))
                {
                    return false;
                }
            }
            if (f.TryGetProperty("Objects", out var objects) && objects.ValueKind == JsonValueKind.Array && objects.GetArrayLength() > 0)
            {
                if (!objects.EnumerateArray().Any(o => (GetLong(o, "Bmz") == 0 || GetLong(o, "Bmz") == h.Bmz) && (GetLong(o, "Gruppe") == 0 || GetLong(o, "Gruppe") == h.Gruppe)
                    && (GetLong(o, "Melder") == 0 || GetLong(o, "Melder") == h.Melder) && GetBool(o, dir)))
                {
                    return false;
                }
            }
            if (f.TryGetProperty("EventCodes", out var codes) && codes.ValueKind == JsonValueKind.Array && codes.GetArrayLength() > 0)
            {
                if (!codes.EnumerateArray().Any(o => GetLong(o, "Id") == h.Code && GetBool(o, dir)))
                {
                    return false;
                }
            }
            return true;
        }

        List<HistoryEntry> FilteredHistory(JsonElement? filter)
        {
            return P.History.Where(h => Matches(h, filter)).OrderByDescending(h => h.Id).ToList();
        }

        object HistoryJson(HistoryEntry h)
        {
            return new { id = h.Id, isOutGoing = h.Outgoing ? "1" : "0", eventCodeName = P.CodeName(h.Code), dateTime = Panel.Stamp(h.Time), text = h.Text ?? "", systemText = h.SystemText, bmzNr = h.Bmz, gruppe = h.Gruppe, melder = h.Melder };
        }

        Reply HistoryCall(Req r)
        {
            int from = r.Int("fromID");
            int count = r.Int("count", 40);
            var list = FilteredHistory(ParseFilter(r.Get("Filter"))).Where(h => from == 0 || h.Id < from).Take(count).Select(HistoryJson).ToList();
            return Reply.Json(new { ServerConnection = 1, history = list });
        }

        // ------------------------------------------------------------ details, files, overview
        static string Docs(GroupConfig g)
        {
            return g.Documents.Count == 0 ? "" : JsonSerializer.Serialize(g.Documents, Reply.Opts);
        }

        static string RelDoc(GroupConfig g)
        {
            return g.Documents.Count == 0 ? "" : JsonSerializer.Serialize(g.Documents[0], Reply.Opts);
        }

        static string MapKeyOrNull(GroupConfig g)
        {
            return string.IsNullOrEmpty(g.MapKey) ? null : g.MapKey;
        }

        Reply EventDetails(Req r)
        {
            if (!P.Events.TryGetValue(r.Int("id"), out var e))
            {
                return Reply.Text("[]");
            }
            var g = P.FindElement(e.Gruppe, 0)?.Group ?? new GroupConfig { Text = e.Text }; // group 0: the whole panel
            var d = g.Detectors.FirstOrDefault(x => x.Melder == e.Melder);
            return Reply.Json(new
            {
                systemText = P.CodeName(e.Code) + " " + P.Address(e.Bmz, e.Gruppe, e.Melder) + " " + e.Text,
                eventCodeName = P.CodeName(e.Code),
                mapKey = MapKeyOrNull(g),
                pathName = P.Cfg.ProjectName + " / " + g.Text,
                freeText = d != null ? d.Text : "",
                firstLine = "",
                camLink = g.CamLink,
                time = e.Time.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                date = e.Time.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                RelDocuments = RelDoc(g),
                AddDocuments = Docs(g),
                LoopNumber = g.Loop,
                DeviceAddress = d != null ? d.Address : g.Address,
                NotifierBMZNumber = e.Bmz,
                gruppe = e.Gruppe.ToString(CultureInfo.InvariantCulture),
                melder = e.Melder.ToString(CultureInfo.InvariantCulture),
                bmzNr = e.Bmz.ToString(CultureInfo.InvariantCulture),
                typ = e.Typ.ToString(CultureInfo.InvariantCulture),
                text = P.FatLines(e)
            });
        }

        Reply RouteCard(Req r)
        {
            var el = P.FindByMapKey(r.Get("mapKey"));
            if (el == null)
            {
                return Reply.NotFound();
            }
            var jpg = Drawing.RouteCard(P, el.Group);
            if (r.Get("format") == "pdf")
            {
                var lines = el.Group.Detectors.Select(d => el.Group.Gruppe + "/" + d.Melder + "  " + d.Text).ToList();
                return Reply.Bytes(Drawing.Pdf("Feuerwehr-Laufkarte " + el.Group.MapKey + " - Gruppe " + el.Group.Gruppe + ": " + el.Group.Text, lines, jpg, 800, 600), "application/pdf", el.Group.MapKey + ".pdf");
            }
            return Reply.Bytes(jpg, "image/jpeg", el.Group.MapKey + ".jpg");
        }

        Reply Document(Req r)
        {
            var el = P.FindByMapKey(r.Get("mapKey"));
            var doc = el?.Group.Documents.FirstOrDefault(d => d.DocID == r.Get("docId"));
            if (doc == null)
            {
                return Reply.NotFound();
            }
            if (doc.MimeType.StartsWith("image/", StringComparison.Ordinal))
            {
                return Reply.Bytes(Drawing.DocumentPicture(doc.DocName, doc.DocGroup + " - Gruppe " + el.Group.Gruppe + " " + el.Group.Text), "image/jpeg", doc.DocName + ".jpg");
            }
            return Reply.Bytes(Drawing.Pdf(doc.DocName, new[] { doc.DocGroup, "Gruppe " + el.Group.Gruppe + ": " + el.Group.Text, P.Cfg.ProjectName }), "application/pdf", doc.DocName + ".pdf");
        }

        Reply ElementInfo(Req r)
        {
            var el = P.FindElement(r.UInt("gruppe"), r.Int("melder"));
            if (el == null)
            {
                return Reply.Text("[]");
            }
            return Reply.Json(new { CamLink = el.Group.CamLink, AddDocuments = Docs(el.Group), RelDocuments = RelDoc(el.Group), mapKey = MapKeyOrNull(el.Group), extMapKeyUsed = false });
        }

        Reply Overview(Req r)
        {
            int from = r.Int("fromID");
            int count = r.Int("count", 25);
            var list = P.Elements.Where(e => e.OrderId > from).Take(count).Select(e => (object)new
            {
                orderID = e.OrderId,
                buttonName = e.Text,
                mapKey = MapKeyOrNull(e.Group),
                pathName = P.Cfg.ProjectName + " / " + e.Group.Text,
                AddDocuments = Docs(e.Group),
                RelDocuments = RelDoc(e.Group),
                webCamID = e.Group.CamLink,
                link = "",
                bmz = P.Cfg.PanelNumber,
                gruppe = e.Group.Gruppe,
                melder = e.Melder,
                loopnumber = e.Group.Loop,
                NotifierBMZNumber = P.Cfg.PanelNumber,
                deviceaddress = e.Detector?.Address ?? e.Group.Address,
                devicetype = e.Type
            }).ToList();
            if (list.Count == 0)
            {
                list.Add(new { orderID = 0 });
            }
            return Reply.Json(list);
        }

        Reply OverviewGroups(Req r)
        {
            // The list continues after the fromID-th group (the client keeps what it has).
            return Reply.Json(P.Cfg.Groups.Skip(r.Int("fromID")).Select(g => new
            {
                bmz = P.Cfg.PanelNumber,
                gruppe = (int)g.Gruppe,
                melder = 0,
                mapKey = g.MapKey,
                text = g.Text,
                DeviceType = g.Type,
                DeviceAddress = g.Address,
                LoopNumber = g.Loop,
                NotifierBMZNumber = P.Cfg.PanelNumber,
                RouteCardPresent = !string.IsNullOrEmpty(g.MapKey)
            }));
        }

        // ------------------------------------------------------------ commands, FAT, FBF
        static Dictionary<string, string> ParamOf(Req r)
        {
            string p = r.Get("param");
            if (string.IsNullOrEmpty(p))
            {
                return new Dictionary<string, string>();
            }
            try
            {
                return JsonSerializer.Deserialize<Dictionary<string, string>>(p);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        Reply Command(Req r)
        {
            var param = ParamOf(r);
            if (param == null)
            {
                return Reply.Result(false);
            }
            return Reply.Result(P.ExecuteCommand(r.Get("name"), r.Get("value"), param));
        }

        Reply FoxTagCommand(Req r)
        {
            var round = P.CurrentRound() ?? P.Rounds.LastOrDefault();
            if (r.Get("name") != "SENDE_FOXTAG_REVEVENTS" || round == null || !P.Cfg.Feature("FoxTag"))
            {
                return Reply.Result(false);
            }
            round.FoxTagSent = true;
            foreach (var item in round.Items)
            {
                item.FoxTagState = "success";
            }
            P.Output("FOXTAG " + round.Items.Count + " item(s) sent");
            return Reply.Result(true);
        }

        Reply FatState()
        {
            var e = P.FatEvent();
            return Reply.Json(new { Summer = P.Summer, EventId = e?.Id ?? 0, Lines = P.FatLines(e) });
        }

        Reply FatKey(Req r)
        {
            if (!r.Session.User.FatWrite || r.Int("key", -1) != 0)
            {
                return Reply.Result(false);
            }
            P.Summer = false;
            P.Output("FAT Summer ab");
            return Reply.Result(true);
        }

        Reply FbfKey(Req r)
        {
            if (!P.FbfElevated)
            {
                return Reply.Result(false);
            }
            return Reply.Result(P.FbfKey(r.Int("key")));
        }

        // ------------------------------------------------------------ revision
        Reply RoundCall(Req r)
        {
            var (ok, id) = P.RoundAction(r.Get("action"), r.Get("name"), r.Session);
            return Reply.Json(new { result = ok, revisionID = id });
        }

        object RevItemJson(RevItem i)
        {
            return new
            {
                id = i.Id,
                isOutGoing = i.Outgoing ? "1" : "0",
                dateTime = Panel.Stamp(i.Time),
                eventCodeName = i.CodeName,
                text = i.Text,
                mapKey = i.MapKey,
                setedFlags = P.FlagsOf(i.Bmz, i.Gruppe, i.Melder),
                gruppe = i.Gruppe,
                melder = i.Melder,
                bmzNr = i.Bmz,
                typ = i.Typ,
                FoxTagState = i.FoxTagState,
                FoxTagErrorText = ""
            };
        }

        Reply RevisionData(Req r)
        {
            var round = P.RoundById(r.Int("revId"));
            int from = r.Int("fromID");
            var items = round == null ? new List<object>() : round.Items.Where(i => i.Id > from).Select(RevItemJson).ToList();
            // The send is finished once the items are marked: "still sending" is reported on the first poll only.
            bool sending = round != null && round.FoxTagSent;
            if (sending)
            {
                round.FoxTagSent = false;
            }
            return Reply.Json(new
            {
                revModeVersion = "1",
                revItems = items,
                revTestMode = P.TestMode.Select(t => new { bmz = P.Cfg.PanelNumber, gruppe = t.Item1, melder = t.Item2, typ = P.FindElement(t.Item1, t.Item2)?.Type ?? 0 }),
                FoxTagCount = round == null ? 0 : round.Items.Count(i => i.FoxTagState != ""),
                FoxTagSendState = sending ? 1 : 0
            });
        }

        Reply RevisionHistory()
        {
            return Reply.Json(P.Rounds.Select(x => new
            {
                revisionID = x.Id.ToString(CultureInfo.InvariantCulture),
                start = new { dateTime = Panel.Stamp(x.Start), userID = x.UserId.ToString(CultureInfo.InvariantCulture) },
                stop = x.Stop == null ? null : new { dateTime = Panel.Stamp(x.Stop.Value), userID = x.UserId.ToString(CultureInfo.InvariantCulture) },
                state = x.State.ToString(CultureInfo.InvariantCulture),
                name = x.Name
            }));
        }

        Reply RevisionOverview(Req r)
        {
            int from = r.Int("fromID");
            int count = r.Int("count", 100);
            int bmz = P.Cfg.PanelNumber;
            var list = P.Elements.Where(e => e.OrderId > from).Take(count).Select(e => (object)new
            {
                orderID = e.OrderId,
                buttonName = e.Text,
                bmz,
                gruppe = e.Group.Gruppe,
                melder = e.Melder,
                typ = e.Type,
                Notes = P.Notes.Any(n => n.Bmz == bmz && n.Gruppe == e.Group.Gruppe && n.Melder == e.Melder),
                Flags = P.FlagsOf(bmz, e.Group.Gruppe, e.Melder)
            }).ToList();
            if (list.Count == 0)
            {
                list.Add(new { orderID = 0 });
            }
            return Reply.Json(list);
        }

        Reply NotesList()
        {
            var list = new List<object>();
            foreach (var n in P.Notes)
            {
                string name = P.FindElement(n.Gruppe, n.Melder)?.Text ?? "";
                var flags = n.Flags.Length == 0 ? new[] { 0 } : n.Flags;
                foreach (var f in flags)
                {
                    list.Add(new { id = n.Id, bmz = n.Bmz, gruppe = (int)n.Gruppe, melder = n.Melder, name, text = n.Text, FlagID = f, DeviceType = n.Typ });
                }
            }
            list.Add(new { id = 0, bmz = 0, gruppe = 0, melder = 0, name = "", text = "", FlagID = 0, DeviceType = 0 });
            return Reply.Json(list);
        }

        static object NoteJson(NoteEntry n)
        {
            return new { id = n.Id, bmz = n.Bmz, gruppe = n.Gruppe, melder = n.Melder, text = n.Text, Flags = n.Flags, DeviceType = n.Typ };
        }

        Reply NoteGet(Req r)
        {
            int bmz = r.Int("bmz"), melder = r.Int("melder"), typ = r.Int("typ");
            uint gruppe = r.UInt("gruppe");
            var n = P.FindNote(bmz, gruppe, melder, typ) ?? new NoteEntry { Bmz = bmz, Gruppe = gruppe, Melder = melder, Typ = typ, Text = "", Flags = new int[0] };
            return Reply.Json(NoteJson(n));
        }

        Reply NoteSet(Req r)
        {
            int[] flags;
            try
            {
                flags = string.IsNullOrEmpty(r.Get("flags")) ? new int[0] : JsonSerializer.Deserialize<int[]>(r.Get("flags"));
            }
            catch (JsonException)
            {
                return Reply.Text("[]", 400);
            }
            int bmz = r.Int("bmz"), melder = r.Int("melder");
            uint gruppe = r.UInt("gruppe");
            if (P.FindElement(gruppe, melder) == null)
            {
                return Reply.Text("[]", 400);
            }
            var n = P.SetNote(bmz, gruppe, melder, r.Int("typ"), r.Get("text"), flags, r.Int("id"));
            P.Output("NOTE " + n.Id + " " + P.Address(bmz, gruppe, melder) + " \"" + n.Text + "\"");
            return Reply.Json(NoteJson(n));
        }

        // ------------------------------------------------------------ checklist
        string Checklist(int revId, bool sign)
        {
            var round = P.RoundById(revId);
            if (round?.Checklist != null)
            {
                return round.Checklist;
            }
            string now = Panel.Stamp(DateTime.Now);
            var header = new List<object>
            {
                new { Text = "Objekt", Key = "object", Line = 1, Alignment = 1, Value = P.Cfg.ProjectName, Time = now },
                new { Text = "Revision", Key = "revision", Line = 2, Alignment = 1, Value = round?.Name ?? "", Time = now },
                new { Text = "Datum", Key = "date", Line = 2, Alignment = 2, Value = DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), Time = now }
            };
            var footer = new List<object>
            {
                new { Text = "Bemerkung", Key = "comment", Line = 1, Alignment = 1, Value = "", Time = "" },
                new { Text = "Name", Key = "name", Line = 2, Alignment = 1, Value = "", Time = "" },
                new { Text = "Datum/Uhrzeit", Key = "datetime", Line = 2, Alignment = 2, Value = "", Time = "" }
            };
            if (sign)
            {
                footer.Add(new { Text = "Unterschrift Wartender", Key = "sign_maintener", Line = 3, Alignment = 1, Value = "", Time = "" });
                footer.Add(new { Text = "Unterschrift Kunde", Key = "sign_customer", Line = 3, Alignment = 2, Value = "", Time = "" });
            }
            int key = 1;
            var table = P.Cfg.Groups.Select(g => new
            {
                Text = "Gruppe " + g.Gruppe + ": " + g.Text,
                Key = key,
                Line = key++,
                Value = "",
                Valuetime = "",
                Result = 0,
                Resulttime = "",
                Comment = "",
                Commenttime = "",
                DateLock = false,
                Config = new { showvalue = false, showcomment = true, showresult = true }
            }).ToList();
            return JsonSerializer.Serialize(new { Header = header, Footer = footer, Table = table, Options = new[] { "", "i.O.", "n.i.O.", "nicht geprüft" } }, Reply.Opts);
        }

        Reply SaveChecklist(Req r)
        {
            var round = P.RoundById(r.Int("revId"));
            string data = r.Get("data");
            if (round == null)
            {
                return Reply.Result(false);
            }
            try
            {
                using (JsonDocument.Parse(data))
                {
                }
            }
            catch (JsonException)
            {
                return Reply.Result(false);
            }
            round.Checklist = data;
            P.Output("CHECKLIST saved for revision " + round.Id);
            return Reply.Result(true);
        }

        // ------------------------------------------------------------ exports and generated documents
        Reply Export(Req r)
        {
            string what = r.Get("what");
            string type = r.Get("type");
            var filter = ParseFilter(r.Get("Filter"));
            string title, prefix, docTyp;
            List<string> lines;
            List<string> csv;
            if (what == "history")
            {
                var h = FilteredHistory(filter);
                title = "Ereignisspeicher " + P.Cfg.ProjectName;
                prefix = "Ereignisspeicher_";
                docTyp = "Ereignisspeicher";
                lines = h.Select(x => x.Id + "  " + Panel.Stamp(x.Time) + "  " + (x.Outgoing ? "geht " : "kommt") + "  " + x.SystemText).ToList();
                csv = new List<string> { "ID;Zeit;Richtung;Ereignis;BMZ;Gruppe;Melder;Text" };
                csv.AddRange(h.Select(x => x.Id + ";" + Panel.Stamp(x.Time) + ";" + (x.Outgoing ? "geht" : "kommt") + ";" + P.CodeName(x.Code) + ";" + x.Bmz + ";" + x.Gruppe + ";" + x.Melder + ";" + x.Text));
            }
            else if (what == "revision")
            {
                var round = P.RoundById(r.Int("revId"));
                if (round == null)
                {
                    return Reply.NotFound();
                }
                prefix = type == "Checkliste" ? "Pruefliste_" : "Revision_";
                docTyp = type == "Checkliste" ? "Prüfliste" : "Revisionsprotokoll";
                title = docTyp + " " + round.Name + " - " + P.Cfg.ProjectName;
                if (type == "Checkliste")
                {
                    lines = ChecklistLines(Checklist(round.Id, false));
                    type = "PDF";
                }
                else
                {
                    lines = round.Items.Select(i => Panel.Stamp(i.Time) + "  " + (i.Outgoing ? "geht " : "kommt") + "  " + i.CodeName + "  " + P.Address(i.Bmz, i.Gruppe, i.Melder) + "  " + i.Text).ToList();
                }
                csv = new List<string> { "ID;Zeit;Richtung;Ereignis;BMZ;Gruppe;Melder;Text" };
                csv.AddRange(round.Items.Select(i => i.Id + ";" + Panel.Stamp(i.Time) + ";" + (i.Outgoing ? "geht" : "kommt") + ";" + i.CodeName + ";" + i.Bmz + ";" + i.Gruppe + ";" + i.Melder + ";" + i.Text));
            }
            else if (what == "pollution")
            {
                P.PollutionTick();
                title = "Melderverschmutzung";
                prefix = "Verschmutzung_";
                docTyp = "Melderverschmutzung";
                var items = PollutionItems();
                lines = items.Select(i => i.ToString()).ToList();
                csv = new List<string> { "BMZ;Gruppe;Melder;Ring;Adresse;Typ;Verschmutzung %;Auslesezeit" };
                csv.AddRange(PollutionRows());
                type = "CSV";
            }
            else
            {
                return Reply.Text("[]", 400);
            }
            if (r.Has("Filter") && filter == null && r.Get("Filter") != "")
            {
                return Reply.Text("[]", 400);
            }
            byte[] bytes;
            string ext, mime;
            if (type == "CSV")
            {
                bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(string.Join("\r\n", csv) + "\r\n")).ToArray();
                ext = "csv";
                mime = "text/csv";
            }
            else if (type == "PDF")
            {
                var signers = Signers(r);
                if (signers.Count > 0)
                {
                    lines.Add("");
                    lines.AddRange(signers);
                }
                bytes = Drawing.Pdf(title, lines);
                ext = "pdf";
                mime = "application/pdf";
            }
            else
            {
                return Reply.Text("[]", 400);
            }
            if (r.Get("NewWay") == "1")
            {
                var doc = P.AddGenDoc(r.Session, docTyp, ext, mime, prefix, bytes);
                return Reply.Json(new { result = true, id = doc.Id });
            }
            return Reply.Bytes(bytes, mime, prefix + DateTime.Now.ToString("yyyy_MM_dd_HHmmss", CultureInfo.InvariantCulture) + "." + ext);
        }

        /// <summary>The signers of an async export (SignData = Base64 JSON [{"Signer","Ort"}], Sign_n = Base64 PNG).</summary>
        static List<string> Signers(Req r)
        {
            var list = new List<string>();
            if (r.Get("SignData") == "")
            {
                return list;
            }
            try
            {
                var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(r.Get("SignData"))));
                int i = 1;
                foreach (var s in doc.RootElement.EnumerateArray())
                {
                    bool signed = r.Get("Sign_" + i) != "";
                    list.Add("Unterschrift " + i + ": " + (s.TryGetProperty("Signer", out var n) ? n.GetString() : "") + ", " + (s.TryGetProperty("Ort", out var o) ? o.GetString() : "") + (signed ? " (unterschrieben)" : ""));
                    i++;
                }
            }
            catch (Exception)
            {
            }
            return list;
        }

        static List<string> ChecklistLines(string json)
        {
            var lines = new List<string>();
            var root = JsonDocument.Parse(json).RootElement;
            var options = root.TryGetProperty("Options", out var o) ? o.EnumerateArray().Select(x => x.GetString()).ToList() : new List<string>();
            foreach (var part in new[] { "Header", "Table", "Footer" })
            {
                if (!root.TryGetProperty(part, out var arr) || arr.ValueKind != JsonValueKind.Array)
                {
                    continue;
                }
                foreach (var e in arr.EnumerateArray())
                {
                    string text = e.TryGetProperty("Text", out var t) ? t.GetString() : "";
                    string value = e.TryGetProperty("Value", out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
                    string res = "";
                    if (e.TryGetProperty("Result", out var rs) && rs.ValueKind == JsonValueKind.Number && rs.GetInt32() >= 0 && rs.GetInt32() < options.Count)
                    {
                        res = "  [" + options[rs.GetInt32()] + "]";
                    }
                    if (value.Length > 60)
                    {
                        value = "(" + value.Length + " Zeichen)";
                    }
                    lines.Add(text + ": " + value + res);
                }
                lines.Add("");
            }
            return lines;
        }

        Reply GenDocsList()
        {
            return Reply.Json(P.GenDocs.Select(d => new
            {
                id = d.Id,
                UniqDocKey = d.Key,
                UserID = d.UserId,
                DocTyp = d.DocTyp,
                Extension = d.Extension,
                MimeTyp = d.Mime,
                Date = Panel.Stamp(d.Date),
                DownloadName = d.DownloadName,
                UserName = d.UserName,
                Erasable = true
            }));
        }

        Reply GenDocGet(Req r)
        {
            var d = P.GenDocs.FirstOrDefault(x => x.Id == r.Int("id"));
            return d == null ? Reply.NotFound() : Reply.Bytes(d.Bytes, d.Mime, d.DownloadName);
        }

        Reply GenDocDelete(Req r)
        {
            var d = P.GenDocs.FirstOrDefault(x => x.Id == r.Int("id"));
            if (d == null)
            {
                return Reply.Result(false);
            }
            P.GenDocs.Remove(d);
            P.Output("GENDOC " + d.Id + " deleted");
            return Reply.Result(true);
        }

        // ------------------------------------------------------------ pollution
        Reply PollutionRefresh()
        {
            P.PollutionTick();
            if (P.PollutionState != 1)
            {
                P.PollutionReadout++;
                P.PollutionState = 1;
                P.PollutionStart = DateTime.Now;
            }
            return Reply.Result(true);
        }

        IEnumerable<(GroupConfig g, DetectorConfig d)> PollutionDetectors()
        {
            return P.Cfg.Groups.SelectMany(g => g.Detectors.Select(d => (g, d)));
        }

        List<object> PollutionItems()
        {
            if (P.PollutionState != 2)
            {
                return new List<object>();
            }
            int id = 1;
            return PollutionDetectors().Select(x => (object)new
            {
                id = id++,
                readoutTime = Panel.Stamp(P.PollutionTime),
                bmz = P.Cfg.PanelNumber,
                gruppe = x.g.Gruppe,
                melder = x.d.Melder,
                LoopNumber = x.g.Loop,
                DeviceAddress = x.d.Address,
                DeviceType = x.d.Type,
                PolDegreeValue = x.d.Type == 207 ? P.PollutionValue(x.g.Gruppe, x.d.Melder) : 0,
                unittyp = x.d.Type == 207 ? 2 : 1
            }).ToList();
        }

        IEnumerable<string> PollutionRows()
        {
            if (P.PollutionState != 2)
            {
                return new string[0];
            }
            return PollutionDetectors().Select(x => P.Cfg.PanelNumber + ";" + x.g.Gruppe + ";" + x.d.Melder + ";" + x.g.Loop + ";" + x.d.Address + ";" + x.d.Type + ";"
                + (x.d.Type == 207 ? P.PollutionValue(x.g.Gruppe, x.d.Melder).ToString(CultureInfo.InvariantCulture) : "-") + ";" + Panel.Stamp(P.PollutionTime));
        }

        Reply PollutionData()
        {
            P.PollutionTick();
            return Reply.Json(new { id = P.PollutionReadout.ToString(CultureInfo.InvariantCulture), state = P.PollutionState, items = PollutionItems() });
        }

        // ------------------------------------------------------------ printing, camera, static files, WartungsBox
        Reply PrintRouteCard(Req r)
        {
            var el = P.FindByMapKey(r.Get("mapKey"));
            if (el == null || !P.Cfg.Feature("PrinterActive"))
            {
                return Reply.Result(false);
            }
            P.Output("PRINT " + el.Group.MapKey + " (Gruppe " + el.Group.Gruppe + " " + el.Group.Text + ")");
            return Reply.Result(true);
        }

        Reply Camera(Req r)
        {
            string key = r.Get("key");
            var g = P.Cfg.Groups.FirstOrDefault(x => x.CamLink != "" && x.CamLink == key);
            switch (r.Get("step"))
            {
                case "1":
                    return g == null ? Reply.Json(new { urlempty = true, error = "unknown camera" }) : Reply.Json(new { urlempty = false, error = "" });
                case "2":
                    return Reply.Result(g != null);
                case "3":
                    return g == null ? Reply.NotFound() : Reply.Bytes(Drawing.CameraFrame(P, g, key, ++m_camFrame), "image/jpeg");
            }
            return Reply.Text("[]", 400);
        }

        Reply StaticFile(string path)
        {
            if (path == "logo.png")
            {
                return Reply.Bytes(Drawing.Logo(P.Cfg.ProjectName, false), "image/png");
            }
            if (path == "fatlogo.png")
            {
                return Reply.Bytes(Drawing.Logo(P.Cfg.ProjectName, true), "image/png");
            }
            return Reply.NotFound();
        }

        Reply WBData()
        {
            if (!P.WartungsBox)
            {
                return Reply.Text("[]");
            }
            var c = P.Cfg;
            return Reply.Json(new
            {
                projects = c.WartungsBox.Projects,
                box = new { mac = c.BoxIdentifier, config = int.TryParse(c.ConfigVersion, out int cv) ? cv : 0, actprojid = P.ActiveWbProject, wbname = c.WartungsBox.Name, connectstate = P.WbConnectState, timeout = 0 }
            });
        }

        Reply WBProjActivate(Req r)
        {
            int id = r.Int("id", -1);
            if (!P.WartungsBox || (id != -1 && !P.Cfg.WartungsBox.Projects.Any(p => p.ID == id)))
            {
                return Reply.Result(false);
            }
            P.ActiveWbProject = id.ToString(CultureInfo.InvariantCulture);
            P.Output("WB project " + id + " active");
            return Reply.Result(true);
        }
    }
}
