/*
 * Holds one ConfigID row per BoxMac, its primary key, with an ID and a RouteCardID; Database
 * clears a box's cached files whenever the stored RouteCardID changes.
 */
using SQLite;


namespace ZenteRen.Db
{
    [Table("ConfigID")]
    public class ConfigurationID
    {
        [PrimaryKey]
        public string BoxMac { get; set; }
        public int ID { get; set; }
        public int RouteCardID { get; set; }

        public ConfigurationID()
        {
        }

        public ConfigurationID(string _mac, int _id, int _laufkartenid)
        {
            BoxMac = _mac;
            ID = _id;
            RouteCardID = _laufkartenid;
        }
    }
}
