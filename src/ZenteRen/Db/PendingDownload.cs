/*
 * Describes one row of PendingDownloads holding a URL, MIME type and export name, keyed by an ID
 * that the caller supplies.
 */
using SQLite;

namespace ZenteRen.Db
{
    [Table("PendingDownloads")]
    public class PendingDownload
    {
        public string Url { get; set; }
        public string MimeType { get; set; }
        public string Exportname { get; set; }

        /// <summary>
        /// Without AutoIncrement the ID has to be set by the caller, and a second row with the same
        /// ID breaks the primary key.
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }

        public PendingDownload()
        {
        }

        public PendingDownload(long _id, string _url, string _exportname, string _mimetype)
        {
            Url = _url;
            ID = _id;
            Exportname = _exportname;
            MimeType = _mimetype;
        }
    }
}
