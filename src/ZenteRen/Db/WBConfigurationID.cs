/*
 * Holds one WBConfigID row per UniqueID, the primary key, with its BoxMac and ID; Database upserts
 * rows and looks them up by UniqueID.
 */
using SQLite;


namespace ZenteRen.Db
{
    [Table("WBConfigID")]
    public class WBConfigurationID
    {
        public string BoxMac { get; set; }
        [PrimaryKey]
        public string UniqueID { get; set; }
        public int ID { get; set; }

        public WBConfigurationID()
        {
        }

        public WBConfigurationID(string _mac, int _id, string _uniqueid)
        {
            BoxMac = _mac;
            ID = _id;
            UniqueID = _uniqueid;
        }

    }
}
