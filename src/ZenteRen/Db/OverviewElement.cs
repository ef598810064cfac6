using SQLite;

namespace ZenteRen.Db
{
    /// <summary>
    /// A cached overview entry (group or detector) of one box in one language.
    /// </summary>
    [Table("OverviewElements")]
    public class OverviewElement : EventInfo
    {
        public string BoxMac { get; set; }
        public string Language { get; set; }

        public OverviewElement()
        {
        }

        public OverviewElement(EventInfo _info, string _boxMac, string _language) : base(_info)
        {
            BoxMac = _boxMac;
            Language = _language;
        }
    }
}
