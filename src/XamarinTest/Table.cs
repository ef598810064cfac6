using System;
using System.Linq;
using Newtonsoft.Json;

namespace XamarinTest
{
    public class Table
    {

        #region from json
        public string Text { get; set; }
        public int Key { get; set; }
        public int Line { get; set; }
        public string Value { get; set; }
        public string Valuetime { get; set; }
        public int Result { get; set; }
        public string Resulttime { get; set; }
        public string Comment { get; set; }
        public string Commenttime { get; set; }
        public bool DateLock { get; set; }
        public Config Config { get; set; }
        #endregion

        /// <summary>
        /// Computed, so it is left out of the JSON the page saves.
        /// </summary>
        [JsonIgnore]
        public bool IsEnabled
        {
            get
            {
                // With DateLock, a row locks as soon as any of its three timestamps is set; for
                // example, a set Commenttime alone disables it.
                if (DateLock)
                {
                    return !(Valuetime != "" && Valuetime != null || Resulttime != "" && Resulttime != null || Commenttime != "" && Commenttime != null);
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Left out of the JSON: only Result travels, so reading a saved list back needs no
        /// option list in place.
        /// </summary>
        [JsonIgnore]
        public string ResultStr
        {
            set
            {
                // An unknown option text gives -1, and reading ResultStr afterwards then throws.
                Result = PrueflistenPage.Options.IndexOf(value);
            }
            get
            {
                // Result serves as an index into the page's shared option list, so it must lie
                // within that list.
                return PrueflistenPage.Options[Result];
            }

        }
    }
}
