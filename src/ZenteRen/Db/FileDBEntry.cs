/*
 * Maps one cached file to a row of FileDBEntrys: Url holds the storage key, BoxMac the owning box
 * and Data the raw bytes, under an auto-increment ID.
 */
using SQLite;

namespace ZenteRen.Db
{
    [Table("FileDBEntrys")]
    public class FileDBEntry
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Url { get; set; }
        public string BoxMac { get; set; }
        public byte[] Data { get; set; }

        public FileDBEntry()
        {
        }

        public FileDBEntry(string _url, string _boxMac, byte[] _data)
        {
            Url = _url;
            Data = _data;
            BoxMac = _boxMac;
        }
    }
}
