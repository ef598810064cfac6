using SQLite;

namespace ZenteRen.Db
{
    /// <summary>
    /// The unique device id stored for a box; one row per box.
    /// </summary>
    [Table("UDIDs")]
    public class UDIDElement
    {
        [PrimaryKey]
        public string BoxMac { get; set; }
        public string UDID { get; set; }
    }
}
