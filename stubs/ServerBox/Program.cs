// Stands in for: the ServerBox gateway (the box the apps reach a fire-alarm panel through). A plain
// console program holding a simulated panel in memory (stubs/ServerBox/panel.json); every answer is
// computed from that state, commands change it. Object licences are always refused ("0").
//
// ================================ WIRE PROTOCOL (the one place it is written) ================================
// Transport: HTTP (or HTTPS with --https, self-signed) on 127.0.0.1:<port>. Replies JSON (UTF-8) unless noted.
//   API = BuildApiUrl(sid) + "Name=1&k=v…"  where BuildApiUrl(sid) = UrlPrefix + ServerUrl + "/api.php?sid=" + sid + "&".
//   The session id travels in the query (sid=) and/or the cookie PHPSESSID (either is enough; query wins when non-empty).
//   CAM = UrlPrefix + ServerUrl + "/cam.php?sid=<sid>&key=<camKey>&step=<n>".  Static files: GET /websites/WebServer/<path>.
//   Every call except Login answers exactly `No read rights` (HTTP 200) for an unknown/expired session.
//   GET and POST are both accepted for every call; form fields and query keys are read alike (form wins).
//   `{"result":b}` below = {"result":true|false}. Ids are ints, `gruppe` uint, `ebene` a string in isNewEvent but an int in levelHeader.
//
// Login         POST API(sid="")+"Login=1"  form user, password, os (int, 4 = AndroidFCM), uniqueID
//   ok  → {"LoginIncorrect":false,"sid":"<32 hex>","ApiVersion":13,"WartungsBox":false,
//          "LoginData":{"ComServerVersion":"…","WebVersion":"…","DBVersion":"…","ConfigVersion":"17","BoxIdentifier":"0011223344AA",
//                       "ProjectName":"…","Logo":"{\"name\":\"logo.png\",\"version\":1,\"url\":\"logo.png\",\"chksum\":\"\"}","FatLogo":"<same form>"},
//          "FatRights":{"isAllowed":true,"isWriteable":true},                       (RightConfig → FatIsReadable / FatIsWritable)
//          "ObjektLizenzen":{"FAT":{"r":"0","w":"0"},"FBF":{"r":"0","w":"0"},"Bed":{"r":"0","w":"0"},"NF3x/5x":{"r":"0","w":"0"}},  (always)
//          "EndState":{"RevisionEndWith":0,"TestModeEndWith":0,"EinzelTestModeWirktAufAlle":0},
//          "BoxFeatures":{"AllGroups":b,"AsyncDocGeneration":b,"CUCheckState":b,"Checklist":b,"ChecklistSign":b,"FoxTag":b,"RevisionHistory":b,
//                         "NORAGUIRange":b,"NORASingleDetectorSupport":b,"PrinterActive":b,"SepaEvent":b,"SepaFlags":b,"SupportAnsteuern":b,
//                         "SupportTestmode":b,"UseComment":b,"isNewEventAndPresentCheckVersion":2},   (HasRevisionHistory() = RevisionHistory)
//          "ExportoptionsHistory":[{"type":"PDF","extension":"pdf","description":"…","mime":"application/pdf","prefix":"…","filter":true,"sign":[]},…],
//          "ExportoptionsRevision":[… same form …, {"type":"Checkliste","extension":"pdf",…,"sign":["Wartender","Kunde"]}],
//          "FBFConfig":{"active":1,"name":"FBF","FBFFunctionComServer":1,"buttons":[{"buttonID","id"(FBFCellID_e 1-8),"typ","name","led","ledColor","buttonLedColor","active"}]}}
//   wrong user/password → {"LoginIncorrect":true,"AttemptsLeft":n}   (n counts down from MaxLoginAttempts, per user name)
//   no attempt left / banned → {"LoginIncorrect":true,"AttemptsLeft":0,"Banned":true,"BanTime":<seconds left>}   (also for a right password while banned)
// Logout        GET  API+"Logout=1&removeToken=0|1" → {"result":true}  (session dropped; removeToken=1 also forgets its push token)
// Push token    POST API+"PushToken=1"  form token, os → {"result":true}
// Header (P2)   GET  API+"header=1" → {"levelHeader":[{"ebene":1,"levelName":"Brand","assoCodes":[0]},…]}
// Event poll(P3)GET|POST API+"IrasBasicBox=1&ConfigData=1&isNewEventAndPresentCheck=<v>&speed=1&id=<lastId>&count=<n>[&events=<ids>]"  (POST: form events=<id,id,…>)
//   → {"ServerConnection":1,"irasBasicBox":{"ConfigVersion":"17","BoxIdentifier":"0011223344AA"},
//      "isNewEventAndPresentCheck":{"isNewEvent":[{"id":101,"ebene":"1","name":"…","notificate":0,"bmz":1,"gruppe":12,"melder":3,"typ":199,"eventcode":0}],
//        "presentEvents":[99,101],"revisionState":{"revisionState":<0 paused|1 running|2 finished|254 none>},"secureState":{"Secure":false},
//        "GenDocs":{"lastid":<highest doc id>,"count":<docs>},"FoxTagState":{"State":0,"JobNumber":"","JobLabel":""},
//        "sysState":{"AkkuState":0,"PowerState":0,"KeyState":0,"LTELevel":0}}}
//   isNewEvent = present events with id > lastId, ascending, at most count; none → exactly [{"id":0,"ebene":"0",…zeros}]. presentEvents = all present ids.
//   (RevisionState_e.Activ must be 1 = running.)
// EreignisLog   GET  API+"EreignisLog=1" → same reply, isNewEvent = all present events (id 0 element if none).
// Event details GET  API+"EventDetails=1&id=<eventId>" → JSONEventDetails {"systemText","eventCodeName","mapKey"(null = no route card),"pathName","freeText",
//                 "firstLine","camLink","time":"HH:mm:ss","date":"dd.MM.yyyy","RelDocuments":"<JSON string of one AddDocument or \"\">","AddDocuments":"<JSON string [AddDocument]>",
//                 "LoopNumber","DeviceAddress","NotifierBMZNumber","gruppe":"12","melder":"3","bmzNr":"1","typ":"199","text":["FAT line 1","line 2","line 3"]}
//                 AddDocument = {"DocGroup","DocID","DocName","MimeType"}. Unknown id → `[]`.
// Route card    GET  API+"RouteCard=1&mapKey=<k>&format=jpg" → image/jpeg bytes;  "…&format=pdf" → application/pdf bytes. Unknown key → 404.
//               (GetPicUrlForEventAsync: details.mapKey null/"" → "N/A"; GetPdfUrlForEvent(JSONRevisionEvent) uses its mapKey.)
// Document      GET  API+"Document=1&mapKey=<k>&docId=<DocID>&ext=pdf|jpg" → the document bytes (GetFileUrlForID(mapKey, docId); client picks ext from
//                 the document's MimeType, "image/…" → jpg else pdf; the box answers by the document's MimeType). Unknown → 404.
// Element info  GET  API+"ElementInfo=1&bmz=1&gruppe=12&melder=3" → JSONElementInfo {"CamLink","AddDocuments","RelDocuments","mapKey","extMapKeyUsed":false}
// Overview      GET  API+"Overview=1&fromID=<orderID>&count=<n>" → [ServerBoxOverviewElement {"orderID","buttonName","mapKey","pathName","AddDocuments","RelDocuments",
//                 "webCamID","link","bmz","gruppe","melder","loopnumber","NotifierBMZNumber","deviceaddress","devicetype"}], orderID > fromID ascending;
//                 none left → [{"orderID":0}]
// Groups        GET  API+"OverviewGroups=1&fromID=<orderID>" → [JSONAllGroupsElement {"bmz","gruppe","melder":0,"mapKey","text","DeviceType","DeviceAddress","LoopNumber",
//                 "NotifierBMZNumber","RouteCardPresent"}] (the groups after the fromID-th)
// Command (P8)  POST API+"Command=1"  form name, value, param (JSON object of strings) → {"result":b}
//   name "C01": value = Bedienung.Command X2; param BMZ "01", Group "00000012", Detector "03" (decimal, zero-padded), Type X4 DeviceType.
//     01 ABSCHALTEN (adds a disablement event, code 19; group 0 = the whole panel's device of that Type) / 02 EINSCHALTEN (removes it) / 03 ZENTRALE_RUECKSETZEN (clears fire+fault events) /
//     04 ZENTRALENSUMMER_AUS (buzzer off) / 12,13 TESTBETRIEB_EIN/AUS (group test mode: adds/removes a test event, code 38) / 14…21 FBF keys (18/19 FBF_BFS_AB/EIN with a Type: also the disablement
//     of that Type, as 01/02 with group 0); others accepted, no state.
//   name "BEF_<CODE NAME>" (e.g. BEF_TESTBETRIEB_EIN "0C", BEF_ZENTRALE_RUECKSETZEN "03"): param BMZ, GRUPPE (8 digits), MELDER (2 digits), TYPE (hex) — same effect.
//   Unknown name/value, or an address the panel lacks (except 0 = whole panel/group) → {"result":false}.
// FoxTag cmd    POST API+"FoxTagCommand=1"  form name (SENDE_FOXTAG_REVEVENTS), value (FD), param ({}) → {"result":b}  (round's revision items get FoxTagState "success"; the next RevisionData poll reports FoxTagSendState 1, later ones 0)
// FAT           GET  API+"FatState=1" → {"Summer":b,"EventId":<id of the shown event or 0>,"Lines":["…","…","…"]}   (first fire event, else first present event)
//               GET  API+"FatKey=1&key=<FatKey int, 0 = SummerAb>" → {"result":b}  (SummerAb: Summer=false; needs FAT write right)
// FBF           GET  API+"FbfConfig=1" → FBFConfig (as in login);  GET API+"FbfState=1" → {"IsKeyAkkustischeSignaleAb":b,"IsKeyBmzRueckstellen":b,
//                 "IsKeyBrandfallsteuerungAb":b,"IsKeyUeAb":b,"IsKeyUePruefen":b,"IsLedAkkustischeSignaleAb":b,"IsLedBetrieb":b,"IsLedBrandfallsteuerungAb":b,
//                 "IsLedLoeschanlageAusgelöst":b,"IsLedRuecksetzen":b,"IsLedUeAb":b,"IsLedUeAusgeloest":b}
//               GET  API+"FbfKey=1&key=<FBFCellID_e int 1-8>" → {"result":b}  (3,4,6 toggle; 5 resets the panel; 7 tests the UE; 1,2,8 are LEDs → false;
//                 false unless FbfElevated on=1 was sent before)
//               GET  API+"FbfElevated=1&on=1|0" → {"result":true}  (StartElevatedFBFActivity / Stop…)
// Rev. activity GET  API+"RevisionActivity=1&on=1|0" → {"result":true}
// Round         GET  API+"Revision=1&action=start|pause|continue|stop[&name=<text>]" → {"result":b,"revisionID":<id>}   (state → revisionState in the poll;
//                 start ends an unfinished round first)
// Rev. data     GET  API+"RevisionData=1&revId=<id, 0 = current>&fromID=<last item id>" → JSONRevisionRequestData {"revModeVersion":"1",
//                 "revItems":[{"id","isOutGoing":"0|1","dateTime":"dd.MM.yyyy HH:mm:ss","eventCodeName","text","mapKey","setedFlags":[int],"gruppe","melder","bmzNr","typ",
//                 "FoxTagState":"","FoxTagErrorText":""}],"revTestMode":[{"bmz","gruppe","melder","typ"}],"FoxTagCount":n,"FoxTagSendState":0|1}
//                 (items = events logged while that round ran, id > fromID ascending)
// Rounds        GET  API+"RevisionHistory=1" → [{"revisionID":"1","start":{"dateTime","userID"},"stop":{…}|null,"state":"1","name":"…"}]
// Rev. overview GET  API+"RevisionOverview=1&fromID=<orderID>&count=<n>&revId=<id>" → [{"orderID","buttonName","bmz","gruppe","melder","typ","Notes":b,"Flags":[int]}]
//                 none left → [{"orderID":0}]
// Notes list    GET  API+"Notes=1&revId=<id>" → [{"id","bmz","gruppe","melder","name","text","FlagID","DeviceType"}] one entry per flag (FlagID 0 when none),
//                 last entry all-zero address = complete
// Note get      GET  API+"Note=1&bmz=1&gruppe=12&melder=3&typ=199&revId=<id>" → {"id":n(0 = none),"bmz","gruppe","melder","text","Flags":[int],"DeviceType"}
// Note set      POST API+"SetNote=1"  form bmz, gruppe, melder, typ, text, flags (JSON int array), id, revId → the stored note (same shape); empty text + no flags deletes
//                 (answer: the deleted note's id, empty text, no flags)
// Test state    GET  API+"SetTestState=1&mapKey=<k>&revId=<id>" → {"result":b}  (element marked tested: a revision item "Prüfung erfolgreich")
// Checklist     GET  API+"Checklist=1&revId=<id>&sign=0|1&history=0|1" → {"Header":[…],"Footer":[…],"Table":[…],"Options":[…]} (the saved one if any)
//               POST API+"SaveChecklist=1"  form revId, data (the checklist JSON) → {"result":b}  (false: unknown round or not JSON)
//               (revId 0 = the latest round, for every call taking revId)
// Export (P10)  API+"Export=1&what=history&type=<TYPE>&Filter=<Base64 JSON ExportFilter>"
//               API+"Export=1&what=revision&type=<PDF|CSV|Checkliste>&revId=<id>&Filter=<Base64>"
//               API+"Export=1&what=pollution&type=CSV"
//               GET → the file bytes (Content-Type = mime);  POST …&NewWay=1 (form Sign_1…n, SignData) → {"result":true,"id":<gen doc id>}, becomes a generated doc
// Gen. docs     GET  API+"GenDocs=1" → [JSONGenDocs {"id","UniqDocKey","UserID","DocTyp","Extension","MimeTyp","Date","DownloadName","UserName","Erasable"}]
//               GET  API+"GenDoc=1&id=<id>&ext=<Extension>" → the bytes;  GET API+"DeleteGenDoc=1&id=<id>" → {"result":b}
// Pollution     GET  API+"PollutionRefresh=1" → {"result":true} (a readout runs ~2 s);
//               GET  API+"PollutionData=1" → {"id":"<readout no>","state":<0 none|1 reading|2 done>,"items":[{"id","readoutTime","bmz","gruppe","melder",
//                 "LoopNumber","DeviceAddress","DeviceType","PolDegreeValue","unittyp":2}]}
// Print card    GET  API+"PrintRouteCard=1&mapKey=<k>" → {"result":b}  (needs PrinterActive; console prints "PRINT <k>")
// Cam URL       GET  API+"CamUrl=1&key=<camLink>" → {"url":"<CAM with step=1>"}
// Box cam (P13) GET  CAM step=1 → {"urlempty":false,"error":""} (unknown key: {"urlempty":true,"error":"unknown camera"}); step=2 → {"result":true}; step=3 → image/jpeg bytes
// WartungsBox   GET  API+"WBData=1" → {"projects":[{"ID","name","changingDate","beschr","configFile"}],"box":{"mac","config","actprojid","wbname","connectstate","timeout"}}
//                 (without --wartungsbox → `[]`; connectstate 0 until the console's connect 1);  GET API+"WBProjActivate=1&id=<ID, -1 = none>" → {"result":b}
//                 (the project becomes actprojid)
// Beacon (P14)  with --beacon: UDP datagram "ServerBox <BoxIdentifier> <port>" to 127.0.0.1:8513 every 3 s.
// Any other api.php call → `[]` with HTTP 400.
// Console (stdin): alarm|fault|disable BMZ GROUP DETECTOR · clear ID · reset · connect 0|1 (WartungsBox connectstate) · events · help · quit
// Start: dotnet run --project stubs/ServerBox -- [--port 8080] [--https] [--wartungsbox] [--beacon] [--panel FILE]
// In-process (tests): var box = ServerBoxStandIn.ServerBoxHost.Start(port /*0 = free*/, https, wartungsbox, panelFile, beacon, output);
//   box.Port, box.BaseUrl, box.ServerUrl ("127.0.0.1:PORT"), box.Console("alarm 1 12 3") → output text, box.Stop().
// Panel users (panel.json): admin/admin (FAT read+write), gast/gast (FAT read only); 3 login attempts, then a 60 s ban.
// ==============================================================================================================
using System;

namespace ServerBoxStandIn
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            int port = 8080;
            bool https = false, wartungsbox = false, beacon = false;
            string panel = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--https": https = true; break;
                    case "--wartungsbox": wartungsbox = true; break;
                    case "--beacon": beacon = true; break;
                    case "--panel": panel = args[++i]; break;
                    default:
                        Console.Error.WriteLine("usage: ServerBox [--port N] [--https] [--wartungsbox] [--beacon] [--panel FILE]");
                        return 2;
                }
            }
            var box = ServerBoxHost.Start(port, https, wartungsbox, panel, beacon, Console.WriteLine);
            Console.WriteLine("type help for the console commands");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                string output = box.Console(line);
                if (output != "")
                {
                    Console.WriteLine(output);
                }
            }
            box.Stop();
            return 0;
        }
    }
}
