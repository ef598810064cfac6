/*
 * Data shapes for server commands, revision history entries, projects and box status, an
 * all-groups entry and signature data, mostly with public properties for Newtonsoft.Json. SignData
 * keeps its Sign property out of serialization through JsonIgnore.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZenteRen.Api
{
    public class Command
    {
        public string name;
        public string value;
        /// <summary>
        /// param has no initializer and is null unless set.
        /// </summary>
        public Dictionary<string, string> param;
    }

    public class Start
    {
        public string dateTime { get; set; }

        public string userID { get; set; }
    }

    public class Stop
    {
        public string dateTime { get; set; }

        public string userID { get; set; }
    }

    public class RevisionHistory
    {
        public string revisionID { get; set; }

        public Start start { get; set; }

        public Stop stop { get; set; }

        public string state { get; set; }

        public string name { get; set; }

        public override string ToString()
        {
            // Returns name alone, null when no name was set.
            return name;
        }
    }

    public class Project
    {
        public int ID { get; set; }

        public string name { get; set; }

        public string changingDate { get; set; }

        public string beschr { get; set; }

        public string configFile { get; set; }
    }
    
    public class Box
    {
        public string mac { get; set; }

        public int config { get; set; }

        public string actprojid { get; set; }

        public string wbname { get; set; }

        public int connectstate { get; set; }

        public int timeout { get; set; }
    }

    public class WBData
    {
        public List<Project> projects { get; set; }
        public Box box { get; set; }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [System.Diagnostics.DebuggerDisplay("{DebStr}")]
    public class JSONAllGroupsElement
    {
        public int bmz { get; set; }
        public int gruppe { get; set; }
        public int melder { get; set; }
        
        public string mapKey { get; set; }
        public string text { get; set; }
        public int DeviceType { get; set; }
        public int DeviceAddress { get; set; }
        public int LoopNumber { get; set; }
        public int NotifierBMZNumber { get; set; }
        public bool RouteCardPresent { get; set; }
        /// <summary>
        /// Example: bmz 1, gruppe 12, melder 3 and DeviceType 5 give "1-12/3 (5)".
        /// </summary>
        public string DebStr => bmz.ToString() + "-" + gruppe.ToString() + "/" + melder.ToString() + " (" + DeviceType.ToString() + ")";

        public JSONAllGroupsElement()
        {
            // RouteCardPresent starts as true; the other members keep their type defaults.
            RouteCardPresent = true;
        }

    }


    public class SignData
    {
        public string Signer
        { get; set; }

        public string Ort
        { get; set; }

        /// <summary>
        /// Newtonsoft.Json skips Sign when serializing and deserializing, so only Signer and Ort
        /// are written.
        /// </summary>
        [JsonIgnoreAttribute]
        public string Sign
        {
            get;
            set;
        }
    }
}
