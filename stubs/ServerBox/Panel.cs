// Stands in for: the fire-alarm panel behind the ServerBox — the simulated panel state (events,
// history, disablements, test mode, revision rounds, notes, checklists, FAT/FBF, documents).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace ServerBoxStandIn
{
    // ---------------------------------------------------------------- panel file (panel.json)
    internal class PanelConfig
    {
        public int PanelNumber { get; set; } = 1;
        public string ProjectName { get; set; } = "";
        public string BoxIdentifier { get; set; } = "0011223344AA";
        public string ConfigVersion { get; set; } = "1";
        public string ComServerVersion { get; set; } = "";
        public string WebVersion { get; set; } = "";
        public string DBVersion { get; set; } = "";
        public int ApiVersion { get; set; } = 13;
        public int MaxLoginAttempts { get; set; } = 3;
        public int BanSeconds { get; set; } = 60;
        public List<UserConfig> Users { get; set; } = new List<UserConfig>();
        public Dictionary<string, JsonElement> Features { get; set; } = new Dictionary<string, JsonElement>();
        public List<LayerConfig> Layers { get; set; } = new List<LayerConfig>();
        public Dictionary<string, string> CodeNames { get; set; } = new Dictionary<string, string>();
        public List<GroupConfig> Groups { get; set; } = new List<GroupConfig>();
        public WartungsBoxConfig WartungsBox { get; set; } = new WartungsBoxConfig();

        public bool Feature(string name)
        {
            return Features.TryGetValue(name, out var v) && v.ValueKind == JsonValueKind.True;
        }
    }

    internal class UserConfig
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public int Id { get; set; }
        public bool FatRead { get; set; }
        public bool FatWrite { get; set; }
    }

    internal class LayerConfig
    {
        public int Ebene { get; set; }
        public string Name { get; set; }
        public List<int> Codes { get; set; } = new List<int>();
    }

    internal class DocumentConfig
    {
        public string DocGroup { get; set; }
        public string DocID { get; set; }
        public string DocName { get; set; }
        public string MimeType { get; set; }
    }

    internal class DetectorConfig
    {
        public int Melder { get; set; }
        public string Text { get; set; }
        public int Type { get; set; }
        public int Address { get; set; }
    }

    internal class GroupConfig
    {
        public uint Gruppe { get; set; }
        public string Text { get; set; }
        public int Type { get; set; } = 199;
        public string MapKey { get; set; } = "";
        public int Loop { get; set; }
        public int Address { get; set; }
        public string CamLink { get; set; } = "";
        public List<DocumentConfig> Documents { get; set; } = new List<DocumentConfig>();
        public List<DetectorConfig> Detectors { get; set; } = new List<DetectorConfig>();
    }

    internal class WbProjectConfig
    {
        public int ID { get; set; }
        public string name { get; set; }
        public string changingDate { get; set; }
        public string beschr { get; set; }
        public string configFile { get; set; }
    }

    internal class WartungsBoxConfig
    {
        public string Name { get; set; } = "WartungsBox";
        public List<WbProjectConfig> Projects { get; set; } = new List<WbProjectConfig>();
    }

    // ---------------------------------------------------------------- state
    internal class PanelEvent
    {
        public int Id;
        public byte Code;
        public int Layer;
        public int Bmz;
        public uint Gruppe;
        public int Melder;
        public ushort Typ;
        public string Text;
        public DateTime Time;
        public bool Present;
    }

    internal class HistoryEntry
    {
        public int Id;
        public bool Outgoing;
        public byte Code;
        public int Layer;
        public int Bmz;
        public uint Gruppe;
        public int Melder;
        public string Text;
        public string SystemText;
        public DateTime Time;
    }

    internal class RevItem
    {
        public int Id;
        public bool Outgoing;
        public DateTime Time;
        public string CodeName;
        public string Text;
        public string MapKey;
        public int Bmz;
        public uint Gruppe;
        public int Melder;
        public int Typ;
        public string FoxTagState = "";
    }

    internal class Round
    {
        public int Id;
        public string Name;
        public DateTime Start;
        public DateTime? Stop;
        public int State; // 0 paused, 1 running, 2 finished
        public int UserId;
        public List<RevItem> Items = new List<RevItem>();
        public string Checklist;
        public bool FoxTagSent;
    }

    internal class NoteEntry
    {
        public int Id;
        public int Bmz;
        public uint Gruppe;
        public int Melder;
        public int Typ;
        public string Text;
        public int[] Flags;
    }

    internal class GenDoc
    {
        public int Id;
        public string Key;
        public int UserId;
        public string UserName;
        public string DocTyp;
        public string Extension;
        public string Mime;
        public DateTime Date;
        public string DownloadName;
        public byte[] Bytes;
    }

    internal class Session
    {
        public string Sid;
        public UserConfig User;
        public string Token;
        public int Os;
    }

    /// <summary>One element of the panel (a group with melder 0, or a detector), in overview order.</summary>
    internal class Element
    {
        public int OrderId;
        public GroupConfig Group;
        public DetectorConfig Detector;
        public int Melder => Detector?.Melder ?? 0;
        public int Type => Detector?.Type ?? Group.Type;
        public string Text => Detector != null ? Detector.Text : Group.Text;
    }

    internal class Panel
    {
        public readonly PanelConfig Cfg;
        public readonly bool WartungsBox;
        public readonly List<Element> Elements = new List<Element>();
        public readonly Dictionary<int, PanelEvent> Events = new Dictionary<int, PanelEvent>();
        public readonly List<HistoryEntry> History = new List<HistoryEntry>();
        public readonly List<Round> Rounds = new List<Round>();
        public readonly List<NoteEntry> Notes = new List<NoteEntry>();
        public readonly List<GenDoc> GenDocs = new List<GenDoc>();
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<string, (int left, DateTime bannedUntil)> LoginCounters = new Dictionary<string, (int, DateTime)>();
        public readonly HashSet<(uint, int)> TestMode = new HashSet<(uint, int)>();
        public readonly List<string> PushTokens = new List<string>();

        int m_nextEventId = 100;
        int m_nextHistoryId = 1;
        int m_nextRevItemId = 1;
        int m_nextNoteId = 1;
        int m_nextDocId = 1;

        public bool Summer;
        public bool FbfElevated;
        public bool RevisionActivity;
        public bool FbfAkustikAb, FbfUeAb, FbfBfsAb, FbfUePruefen;
        public int PollutionReadout;
        public int PollutionState; // 0 none, 1 reading, 2 done
        public DateTime PollutionStart;
        public DateTime PollutionTime;
        public string ActiveWbProject = "-1";
        public int WbConnectState; // 0: the maintenance box has no connection of its own (console: connect 0|1)

        /// <summary>Lines the panel prints (commands, printouts); the host shows them on the console.</summary>
        public Action<string> Output = s => { };

        public Panel(PanelConfig cfg, bool wartungsbox)
        {
            Cfg = cfg;
            WartungsBox = wartungsbox;
            int order = 1;
            foreach (var g in cfg.Groups)
            {
                Elements.Add(new Element { OrderId = order++, Group = g });
                foreach (var d in g.Detectors)
                {
                    Elements.Add(new Element { OrderId = order++, Group = g, Detector = d });
                }
            }
        }

        public static PanelConfig LoadConfig(string file)
        {
            string json;
            if (file != null)
            {
                json = File.ReadAllText(file);
            }
            else if (File.Exists(Path.Combine(AppContext.BaseDirectory, "panel.json")))
            {
                json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "panel.json"));
            }
            else
            {
                using (var s = typeof(Panel).Assembly.GetManifestResourceStream("ServerBoxStandIn.panel.json"))
                using (var r = new StreamReader(s, Encoding.UTF8))
                {
                    json = r.ReadToEnd();
                }
            }
            return JsonSerializer.Deserialize<PanelConfig>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip });
        }

        // ------------------------------------------------------------ lookups
        public Element FindElement(uint gruppe, int melder)
        {
            return Elements.FirstOrDefault(e => e.Group.Gruppe == gruppe && e.Melder == melder);
        }

        public Element FindByMapKey(string mapKey)
        {
            if (string.IsNullOrEmpty(mapKey))
            {
                return null;
            }
            return Elements.FirstOrDefault(e => e.Detector == null && e.Group.MapKey == mapKey);
        }

        public int LayerOf(int code)
        {
            int layer = 0;
            foreach (var l in Cfg.Layers)
            {
                if (l.Codes.Contains(code))
                {
                    layer = l.Ebene;
                }
            }
            return layer;
        }

        public string CodeName(int code)
        {
            return Cfg.CodeNames.TryGetValue(code.ToString(CultureInfo.InvariantCulture), out var n) ? n : "Ereignis " + code;
        }

        public static string Stamp(DateTime t)
        {
            return t.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public string Address(int bmz, uint gruppe, int melder)
        {
            return melder == 0 ? "Gruppe " + gruppe : "Gruppe " + gruppe + "/" + melder;
        }

        public List<PanelEvent> PresentEvents()
        {
            return Events.Values.Where(e => e.Present).OrderBy(e => e.Id).ToList();
        }

        public Round CurrentRound()
        {
            return Rounds.LastOrDefault(r => r.State != 2);
        }

        public Round RoundById(int id)
        {
            return id == 0 ? Rounds.LastOrDefault() : Rounds.FirstOrDefault(r => r.Id == id);
        }

        public int RevisionState()
        {
            var last = Rounds.LastOrDefault();
            return last == null ? 254 : last.State;
        }

        // ------------------------------------------------------------ events
        /// <summary>Raises an event; null when the address is not on the panel or no layer takes the code. Group 0 with a device type is the whole panel.</summary>
        public PanelEvent Raise(byte code, int bmz, uint gruppe, int melder, ushort typ = 0)
        {
            var el = gruppe == 0 && typ != 0 ? new Element { Group = new GroupConfig { Text = "Zentrale", Type = typ } } : FindElement(gruppe, melder);
            int layer = LayerOf(code);
            if (el == null || bmz != Cfg.PanelNumber || layer == 0)
            {
                return null;
            }
            var ev = new PanelEvent
            {
                Id = m_nextEventId++,
                Code = code,
                Layer = layer,
                Bmz = bmz,
                Gruppe = gruppe,
                Melder = melder,
                Typ = (ushort)el.Type,
                Text = el.Text,
                Time = DateTime.Now,
                Present = true
            };
            Events.Add(ev.Id, ev);
            Log(ev, false);
            if (layer == 1)
            {
                Summer = true;
            }
            Output("EVENT " + ev.Id + " " + CodeName(code) + " " + Address(bmz, gruppe, melder) + " " + ev.Text);
            return ev;
        }

        public bool Clear(int id)
        {
            if (!Events.TryGetValue(id, out var ev) || !ev.Present)
            {
                return false;
            }
            ev.Present = false;
            Log(ev, true);
            Output("CLEARED " + ev.Id + " " + CodeName(ev.Code) + " " + Address(ev.Bmz, ev.Gruppe, ev.Melder));
            return true;
        }

        void Log(PanelEvent ev, bool outgoing)
        {
            string systemText = CodeName(ev.Code) + " " + Address(ev.Bmz, ev.Gruppe, ev.Melder) + " " + ev.Text;
            History.Add(new HistoryEntry
            {
                Id = m_nextHistoryId++,
                Outgoing = outgoing,
                Code = ev.Code,
                Layer = ev.Layer,
                Bmz = ev.Bmz,
                Gruppe = ev.Gruppe,
                Melder = ev.Melder,
                Text = ev.Text,
                SystemText = systemText,
                Time = DateTime.Now
            });
            var round = CurrentRound();
            if (round != null && round.State == 1)
            {
                AddRevItem(round, outgoing, CodeName(ev.Code), ev.Text, ev.Bmz, ev.Gruppe, ev.Melder, ev.Typ);
            }
        }

        void AddRevItem(Round round, bool outgoing, string codeName, string text, int bmz, uint gruppe, int melder, int typ)
        {
            var g = FindElement(gruppe, 0);
            round.Items.Add(new RevItem
            {
                Id = m_nextRevItemId++,
                Outgoing = outgoing,
                Time = DateTime.Now,
                CodeName = codeName,
                Text = text,
                MapKey = g != null && g.Group.MapKey != "" ? g.Group.MapKey : null,
                Bmz = bmz,
                Gruppe = gruppe,
                Melder = melder,
                Typ = typ
            });
        }

        /// <summary>Clears fire, fault and technical events (every layer except disablement and test).</summary>
        public int Reset()
        {
            int n = 0;
            foreach (var ev in PresentEvents())
            {
                if (ev.Code != 19 && ev.Code != 38)
                {
                    Clear(ev.Id);
                    n++;
                }
            }
            Summer = false;
            FbfUePruefen = false;
            Output("RESET " + n + " event(s) cleared");
            return n;
        }

        PanelEvent PresentWith(byte code, uint gruppe, int melder)
        {
            return Events.Values.FirstOrDefault(e => e.Present && e.Code == code && e.Gruppe == gruppe && e.Melder == melder);
        }

        public bool Disable(int bmz, uint gruppe, int melder)
        {
            if (PresentWith(19, gruppe, melder) != null)
            {
                return FindElement(gruppe, melder) != null;
            }
            return Raise(19, bmz, gruppe, melder) != null;
        }

        /// <summary>A whole-panel command (group 0) on a device type: a disablement of that type while it is off.</summary>
        bool DisableType(int bmz, ushort typ, bool off)
        {
            var ev = Events.Values.FirstOrDefault(e => e.Present && e.Code == 19 && e.Gruppe == 0 && e.Typ == typ);
            if (off)
            {
                return ev != null || Raise(19, bmz, 0, 0, typ) != null;
            }
            return ev == null || Clear(ev.Id);
        }

        public bool Enable(int bmz, uint gruppe, int melder)
        {
            if (FindElement(gruppe, melder) == null || bmz != Cfg.PanelNumber)
            {
                return false;
            }
            var ev = PresentWith(19, gruppe, melder);
            if (ev != null)
            {
                Clear(ev.Id);
            }
            return true;
        }

        public bool SetTestMode(int bmz, uint gruppe, int melder, bool on)
        {
            if (FindElement(gruppe, melder) == null || bmz != Cfg.PanelNumber)
            {
                return false;
            }
            var ev = PresentWith(38, gruppe, melder);
            if (on)
            {
                TestMode.Add((gruppe, melder));
                if (ev == null)
                {
                    Raise(38, bmz, gruppe, melder);
                }
            }
            else
            {
                TestMode.Remove((gruppe, melder));
                if (ev != null)
                {
                    Clear(ev.Id);
                }
            }
            return true;
        }

        // ------------------------------------------------------------ commands (P8)
        static readonly string[] CommandNames =
        {
            "", "BEF_ABSCHALTEN", "BEF_EINSCHALTEN", "BEF_ZENTRALE_RUECKSETZEN", "BEF_ZENTRALENSUMMER_AUS", "BEF_AKUSTIK_STUMM", "BEF_AKUSTIK_LAUT",
            "BEF_VERZOEGERT_AKTIV", "BEF_VERZOEGERT_INAKTIV", "BEF_ERKUNDEN_START", "BEF_REVISION_EIN", "BEF_REVISION_AUS", "BEF_TESTBETRIEB_EIN",
            "BEF_TESTBETRIEB_AUS", "BEF_FBF_AKUSTIK_AB", "BEF_FBF_AKUSTIK_EIN", "BEF_FBF_UE_AB", "BEF_FBF_UE_EIN", "BEF_FBF_BFS_AB", "BEF_FBF_BFS_EIN",
            "BEF_FBF_UE_PRUEFEN", "BEF_FBF_BMZ_RUECKSETZEN", "BEF_IFAMSUMMER_AUS"
        };

        static bool Number(Dictionary<string, string> p, string key, out long v)
        {
            v = 0;
            if (p == null || !p.TryGetValue(key, out var s) || string.IsNullOrEmpty(s))
            {
                return true; // absent = 0
            }
            return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
        }

        public bool ExecuteCommand(string name, string value, Dictionary<string, string> param)
        {
            int code;
            long bmz, gruppe, melder;
            if (name == "C01")
            {
                if (!int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
                    || !Number(param, "BMZ", out bmz) || !Number(param, "Group", out gruppe) || !Number(param, "Detector", out melder))
                {
                    return false;
                }
            }
            else
            {
                code = Array.IndexOf(CommandNames, name);
                if (code <= 0)
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(value) && (!int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int v) || v != code))
                {
                    return false;
                }
                if (!Number(param, "BMZ", out bmz) || !Number(param, "GRUPPE", out gruppe) || !Number(param, "MELDER", out melder))
                {
                    return false;
                }
            }
            if (code <= 0 || code >= CommandNames.Length)
            {
                return false;
            }
            if (bmz == 0)
            {
                bmz = Cfg.PanelNumber;
            }
            ushort.TryParse(param?.GetValueOrDefault("Type") ?? param?.GetValueOrDefault("TYPE"), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort typ);
            bool ok = Operate(code, (int)bmz, (uint)gruppe, (int)melder, typ);
            Output("COMMAND " + CommandNames[code] + " " + Address((int)bmz, (uint)gruppe, (int)melder) + " -> " + (ok ? "ok" : "refused"));
            return ok;
        }

        bool Operate(int code, int bmz, uint gruppe, int melder, ushort typ)
        {
            switch (code)
            {
                case 1: return gruppe != 0 ? Disable(bmz, gruppe, melder) : DisableType(bmz, typ, true);
                case 2: return gruppe != 0 ? Enable(bmz, gruppe, melder) : DisableType(bmz, typ, false);
                case 3:
                case 21: Reset(); return true;
                case 4:
                case 22: Summer = false; return true;
                case 5:
                case 14: FbfAkustikAb = true; return true;
                case 6:
                case 15: FbfAkustikAb = false; return true;
                case 12: return gruppe != 0 && SetTestMode(bmz, gruppe, melder, true);
                case 13: return gruppe != 0 && SetTestMode(bmz, gruppe, melder, false);
                case 16: FbfUeAb = true; return true;
                case 17: FbfUeAb = false; return true;
                case 18: FbfBfsAb = true; return typ == 0 || DisableType(bmz, typ, true);
                case 19: FbfBfsAb = false; return typ == 0 || DisableType(bmz, typ, false);
                case 20: FbfUePruefen = true; return true;
                default: return true; // 7-11: accepted, no state kept
            }
        }

        // ------------------------------------------------------------ FAT / FBF
        public PanelEvent FatEvent()
        {
            var present = PresentEvents();
            return present.FirstOrDefault(e => e.Layer == 1) ?? present.FirstOrDefault();
        }

        public string[] FatLines(PanelEvent ev)
        {
            if (ev == null)
            {
                return new[] { Fat(Cfg.ProjectName), Fat("Normalbetrieb"), Fat(DateTime.Now.ToString("dd.MM.yy HH:mm", CultureInfo.InvariantCulture)) };
            }
            var el = FindElement(ev.Gruppe, 0);
            return new[]
            {
                Fat(CodeName(ev.Code) + " " + ev.Gruppe + (ev.Melder != 0 ? "/" + ev.Melder : "")),
                Fat(el != null ? el.Group.Text : ""),
                Fat(ev.Melder != 0 ? ev.Text : "")
            };
        }

        static string Fat(string s)
        {
            return s.Length > 21 ? s.Substring(0, 21) : s;
        }

        public bool FbfKey(int key)
        {
            switch (key)
            {
                case 3: FbfBfsAb = !FbfBfsAb; break;
                case 4: FbfAkustikAb = !FbfAkustikAb; break;
                case 5: Reset(); break;
                case 6: FbfUeAb = !FbfUeAb; break;
                case 7: FbfUePruefen = true; break;
                default: return false;
            }
            Output("FBF key " + key);
            return true;
        }

        public Dictionary<string, object> FbfState()
        {
            bool fire = PresentEvents().Any(e => e.Layer == 1);
            return new Dictionary<string, object>
            {
                ["IsKeyAkkustischeSignaleAb"] = FbfAkustikAb,
                ["IsKeyBmzRueckstellen"] = false,
                ["IsKeyBrandfallsteuerungAb"] = FbfBfsAb,
                ["IsKeyUeAb"] = FbfUeAb,
                ["IsKeyUePruefen"] = FbfUePruefen,
                ["IsLedAkkustischeSignaleAb"] = FbfAkustikAb,
                ["IsLedBetrieb"] = true,
                ["IsLedBrandfallsteuerungAb"] = FbfBfsAb,
                ["IsLedLoeschanlageAusgelöst"] = false,
                ["IsLedRuecksetzen"] = false,
                ["IsLedUeAb"] = FbfUeAb,
                ["IsLedUeAusgeloest"] = (fire && !FbfUeAb) || FbfUePruefen
            };
        }

        // ------------------------------------------------------------ revision
        public (bool ok, int id) RoundAction(string action, string name, Session s)
        {
            var cur = CurrentRound();
            switch (action)
            {
                case "start":
                    if (cur != null)
                    {
                        RoundAction("stop", null, s);
                    }
                    var r = new Round
                    {
                        Id = Rounds.Count + 1,
                        Name = string.IsNullOrEmpty(name) ? "Revision " + (Rounds.Count + 1) : name,
                        Start = DateTime.Now,
                        State = 1,
                        UserId = s.User.Id
                    };
                    Rounds.Add(r);
                    Output("REVISION " + r.Id + " started");
                    return (true, r.Id);
                case "pause":
                    if (cur == null || cur.State != 1)
                    {
                        return (false, cur?.Id ?? 0);
                    }
                    cur.State = 0;
                    return (true, cur.Id);
                case "continue":
                    if (cur == null || cur.State != 0)
                    {
                        return (false, cur?.Id ?? 0);
                    }
                    cur.State = 1;
                    return (true, cur.Id);
                case "stop":
                    if (cur == null)
                    {
                        return (false, 0);
                    }
                    cur.State = 2;
                    cur.Stop = DateTime.Now;
                    Output("REVISION " + cur.Id + " stopped");
                    return (true, cur.Id);
            }
            return (false, 0);
        }

        public bool SetTested(string mapKey, int revId)
        {
            var el = FindByMapKey(mapKey);
            var round = revId == 0 ? CurrentRound() : Rounds.FirstOrDefault(r => r.Id == revId);
            if (el == null || round == null || round.State == 2)
            {
                return false;
            }
            AddRevItem(round, false, "Prüfung", "Prüfung erfolgreich: " + el.Group.Text, Cfg.PanelNumber, el.Group.Gruppe, 0, el.Group.Type);
            return true;
        }

        public NoteEntry FindNote(int bmz, uint gruppe, int melder, int typ)
        {
            return Notes.FirstOrDefault(n => n.Bmz == bmz && n.Gruppe == gruppe && n.Melder == melder && (typ == 0 || n.Typ == typ));
        }

        public NoteEntry SetNote(int bmz, uint gruppe, int melder, int typ, string text, int[] flags, int id)
        {
            var note = id != 0 ? Notes.FirstOrDefault(n => n.Id == id) : FindNote(bmz, gruppe, melder, typ);
            if (string.IsNullOrEmpty(text) && (flags == null || flags.Length == 0))
            {
                if (note != null)
                {
                    Notes.Remove(note);
                }
                return new NoteEntry { Id = note?.Id ?? 0, Bmz = bmz, Gruppe = gruppe, Melder = melder, Typ = typ, Text = "", Flags = new int[0] };
            }
            if (note == null)
            {
                note = new NoteEntry { Id = m_nextNoteId++ };
                Notes.Add(note);
            }
            note.Bmz = bmz;
            note.Gruppe = gruppe;
            note.Melder = melder;
            note.Typ = typ;
            note.Text = text ?? "";
            note.Flags = flags ?? new int[0];
            return note;
        }

        public int[] FlagsOf(int bmz, uint gruppe, int melder)
        {
            var n = Notes.FirstOrDefault(x => x.Bmz == bmz && x.Gruppe == gruppe && x.Melder == melder);
            return n?.Flags ?? new int[0];
        }

        // ------------------------------------------------------------ documents
        public GenDoc AddGenDoc(Session s, string docTyp, string ext, string mime, string prefix, byte[] bytes)
        {
            var now = DateTime.Now;
            var d = new GenDoc
            {
                Id = m_nextDocId++,
                Key = Guid.NewGuid().ToString("N"),
                UserId = s.User.Id,
                UserName = s.User.Name,
                DocTyp = docTyp,
                Extension = ext,
                Mime = mime,
                Date = now,
                DownloadName = prefix + now.ToString("yyyy_MM_dd_HHmmss", CultureInfo.InvariantCulture) + "." + ext,
                Bytes = bytes
            };
            GenDocs.Add(d);
            Output("GENDOC " + d.Id + " " + d.DownloadName);
            return d;
        }

        // ------------------------------------------------------------ pollution
        public void PollutionTick()
        {
            if (PollutionState == 1 && (DateTime.Now - PollutionStart).TotalSeconds >= 2)
            {
                PollutionState = 2;
                PollutionTime = DateTime.Now;
            }
        }

        public int PollutionValue(uint gruppe, int melder)
        {
            return (int)((gruppe * 37 + (uint)melder * 17 + (uint)PollutionReadout * 11) % 90) + 5;
        }

        // ------------------------------------------------------------ console
        public string Console(string line)
        {
            // What a console command does is told by its own answer, not printed twice.
            var output = Output;
            Output = s => { };
            try
            {
                return RunConsole(line);
            }
            finally
            {
                Output = output;
            }
        }

        string RunConsole(string line)
        {
            var parts = (line ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return "";
            }
            switch (parts[0].ToLowerInvariant())
            {
                case "alarm":
                case "fault":
                case "disable":
                    {
                        if (parts.Length != 4 || !int.TryParse(parts[1], out int bmz) || !uint.TryParse(parts[2], out uint grp) || !int.TryParse(parts[3], out int det))
                        {
                            return "usage: " + parts[0] + " BMZ GROUP DETECTOR";
                        }
                        byte code = parts[0] == "alarm" ? (byte)0 : parts[0] == "fault" ? (byte)1 : (byte)19;
                        PanelEvent ev;
                        if (code == 19 && PresentWith(19, grp, det) != null)
                        {
                            return "already disabled";
                        }
                        ev = Raise(code, bmz, grp, det);
                        return ev == null ? "no such element: " + bmz + "/" + grp + "/" + det : "event " + ev.Id + " " + CodeName(code) + " " + Address(bmz, grp, det) + " " + ev.Text;
                    }
                case "clear":
                    {
                        if (parts.Length != 2 || !int.TryParse(parts[1], out int id))
                        {
                            return "usage: clear ID";
                        }
                        return Clear(id) ? "event " + id + " cleared" : "no present event " + id;
                    }
                case "reset":
                    return Reset() + " event(s) cleared";
                case "connect":
                    if (parts.Length != 2 || (parts[1] != "0" && parts[1] != "1"))
                    {
                        return "usage: connect 0|1";
                    }
                    WbConnectState = parts[1] == "1" ? 1 : 0;
                    return "connectstate " + WbConnectState;
                case "events":
                    {
                        var sb = new StringBuilder();
                        foreach (var e in PresentEvents())
                        {
                            sb.AppendLine(e.Id + " layer " + e.Layer + " " + CodeName(e.Code) + " BMZ " + e.Bmz + " " + Address(e.Bmz, e.Gruppe, e.Melder) + " " + e.Text + " " + Stamp(e.Time));
                        }
                        if (sb.Length == 0)
                        {
                            sb.AppendLine("no events");
                        }
                        return sb.ToString().TrimEnd();
                    }
                case "help":
                    return "alarm BMZ GROUP DETECTOR | fault BMZ GROUP DETECTOR | disable BMZ GROUP DETECTOR | clear ID | reset | connect 0|1 | events | help | quit\n"
                        + "elements: " + string.Join(", ", Elements.Select(e => Cfg.PanelNumber + " " + e.Group.Gruppe + " " + e.Melder + " (" + e.Text + ")"));
                case "quit":
                    return "bye";
            }
            return "unknown command, try help";
        }
    }
}
