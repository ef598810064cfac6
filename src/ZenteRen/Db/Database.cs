/*
 * Wraps one lazily opened sqlite-net connection to a local database file and offers static helpers
 * that cache downloaded files, overview items, configuration IDs, UDID rows and project settings
 * per box identifier. Other than SetDBFileName and InitDB's own steps, every method does its
 * database work inside a lock on the shared connection object, so calls from different threads run
 * one at a time. Async helpers move that locked work onto the thread pool with Task.Run, and
 * methods that await release the lock first, because C# allows no await inside a lock body.
 * SetDBFileName has to run before the first connection access; InitDB then opens the file, brings
 * the table layouts up to date and migrates old project settings. Exceptions from the database
 * calls are caught in place, reported through Systemtools and turned into null, empty, zero or
 * false results.
 */
using ZenteRen.IrasBasicCommon.Utility;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ZenteRen.Db
{
    internal static class Database
    {
        /// <summary>
        /// Holds the single connection for the process. The getter opens it on first access and
        /// returns the same object afterwards, which is why that object can serve as the shared
        /// lock.
        /// </summary>
        class DBConnection
        {
            /// <summary>
            /// Stays null until connection is first read and is never reset, so changing dbFileName
            /// after the file is open has no effect.
            /// </summary>
            static SQLite.SQLiteConnection _connection;
            /// <summary>
            /// An empty value selects the default file name. It is read only when the connection is
            /// first created.
            /// </summary>
            public static string dbFileName = "";

            public static SQLite.SQLiteConnection connection
            {
                get
                {
                    if (_connection == null)
                    {
                        // ReadWrite together with Create opens an existing file or makes a new
                        // one; FullMutex makes SQLite serialize use of the connection across
                        // threads.
                        SQLite.SQLiteOpenFlags Flags =
                            //open the database in read/write mode
                            SQLiteOpenFlags.ReadWrite |
                            // create the database if it doesn't exist
                            SQLiteOpenFlags.Create |
                            // enable multi-threaded database access
                            SQLiteOpenFlags.FullMutex;

                        int _ReturnCode = 0;
                        // This is the constructor that internally open/creates a database, etc
                        string baseDir = Systemtools.ApplicationLibraryDirectory;
                        // Example: with dbFileName empty the file is Irasdb.db3 in
                        // Systemtools.ApplicationLibraryDirectory; after
                        // SetDBFileName("Other.db3") and before first use it is Other.db3 in the
                        // same folder.
                        string fileName = dbFileName.Length == 0 ? "Irasdb.db3" : dbFileName;

                        string databasePath = System.IO.Path.Combine(baseDir, fileName);

                        if (_ReturnCode == 0)
                        {
                            // The third argument is sqlite-net's storeDateTimeAsTicks flag, so
                            // DateTime columns are stored as tick counts.
                            _connection = new SQLite.SQLiteConnection(databasePath, Flags,true);
                        }
                    }
                    return _connection;
                }
            }
        }
        static object m_dblock = new object();

        /// <summary>
        /// Set the database file name. this helps with a setting with multiple setting with big differences.
        /// </summary>
        /// <param name="_dbFileName"></param>
        internal static void SetDBFileName(string _dbFileName)
        {
            // Takes effect only if it is called before anything reads DBConnection.connection,
            // since the path is fixed when the connection is created.
            DBConnection.dbFileName = _dbFileName;
        }


        /// <summary>
        /// Init the DB.
        /// </summary>
        internal static void InitDB()
        {
            try
            {
                // Reading the property opens or creates the database file before any table is
                // checked.
                var dummycon = DBConnection.connection;
                // Each call creates the table for that type or adds its missing columns; see
                // checkTableObject.
                checkTableObject<ConfigurationID>();
                checkTableObject<FileDBEntry>();
                checkTableObject<IrasProjectUserSettingsWB>();
                checkTableObject<OverviewElement>();
                checkTableObject<UDIDElement>();
                checkTableObject<WBConfigurationID>();


                // Rows still in the old settings table are converted through the
                // IrasProjectUserSettingsWB constructor. When the old table is absent or
                // unreadable the list is empty and this step does nothing.
                var oldprojects = GetOldProjects();
                if (oldprojects.Count > 0)
                {
                    List<IrasProjectUserSettingsWB> newprojects = new List<IrasProjectUserSettingsWB>();

                    foreach (var item in oldprojects)
                    {
                        newprojects.Add(new IrasProjectUserSettingsWB(item));
                    }

                    try
                    {
                        // The insert and the emptying of the old table share one transaction. A
                        // failure rolls both back, so the old rows remain and are migrated again
                        // at the next InitDB.
                        DBConnection.connection.BeginTransaction();
                        DBConnection.connection.InsertAll(newprojects, true);
                        // Dropping and recreating leaves an empty old table, so GetOldProjects
                        // returns nothing on later starts and the migration is not repeated.
                        DBConnection.connection.DropTable<IrasProjectUserSettings_alt>();
                        DBConnection.connection.CreateTable<IrasProjectUserSettings_alt>();
                        DBConnection.connection.Commit();
                    }
                    catch (Exception ex)
                    {
                        DBConnection.connection.Rollback();
                        Systemtools.Report(ex);
                        Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                    }

                }
            }
            catch (Exception e)
            {
                Systemtools.Report(e);
                Systemtools.ConsoleWriteLine(e.Message + e.StackTrace);
            }
        }


        /// <summary>
        /// Check consinistency of objecte
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private static void checkTableObject<T>()
        {
            try
            {
                // Locks the same connection object as every other helper, so the layout check
                // cannot interleave with queries.
                lock (DBConnection.connection)
                {
                    // Only types that carry sqlite-net's Table attribute are checked; a type
                    // without it is skipped entirely. GetTableInfo reads the columns of the table
                    // named in that attribute, for example FileDBEntrys for FileDBEntry.
                    var atts = typeof(T).GetCustomAttributes(false);
                    Log.Write(LogCategory.DB, "checking " + typeof(T).Name);
                    foreach (var att in atts)
                    {
                        if (att is TableAttribute)
                        {
                            PropertyInfo[] props = typeof(T).GetProperties();
                            var objAttributes = DBConnection.connection.GetTableInfo((att as TableAttribute).Name);
                            var tableName = typeof(T).Name;
                            // FileDBEntry maps four properties, so a FileDBEntrys table with
                            // exactly three columns is dropped and recreated, which discards every
                            // cached file in it. The break leaves the attribute loop, so the
                            // column check below is skipped for that case.
                            if (objAttributes.Count == 3 && typeof(T).Name == "FileDBEntry")
                            {
                                //recreate table that still has the old structure.
                                DBConnection.connection.DropTable<T>();
                                DBConnection.connection.CreateTable<T>();
                                break;
                            }
                            // Each public property needs a column with the same name. For a table
                            // that does not exist yet GetTableInfo returns no columns, so the
                            // first property fails to match and CreateTable creates the table.
                            foreach (var prop in props)
                            {
                                Log.Write(LogCategory.DB, "checking property " + prop.Name + " ");
                                bool found = false;

                                foreach (var attribute in objAttributes)
                                {
                                    if (prop.Name == attribute.Name)
                                    {
                                        Log.Write(LogCategory.DB, "OK");
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    Log.Write(LogCategory.DB, "not found!");
                                    // On an existing table sqlite-net's CreateTable adds the
                                    // columns it lacks, so one call covers every missing property,
                                    // and the break stops at the first miss.
                                    DBConnection.connection.CreateTable<T>();
                                    break;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Systemtools.Report(e);
                Systemtools.ConsoleWriteLine(e.Message + e.StackTrace);
            }
        }



        /// <summary>
        /// Builds the stored key the same way GetFileAsync does for ordinary keys, as mapKey plus
        /// an extension taken from url, and deletes the matching row for the project's box
        /// identifier. Example: mapKey "Plan" with a url ending in ".pdf" deletes the row whose Url
        /// is "Plan.pdf".
        /// </summary>
        internal static void DeleteFile(IrasProject project, string mapKey, string url)
        {          
            string extension = string.Empty;
            // "jpg" is tested before "pdf", so a url that contains both gets .jpg, and a url with
            // neither leaves the key without an extension.
            if (url.Contains("jpg"))
                extension = ".jpg";
            else if (url.Contains("pdf"))
                extension = ".pdf";

            lock (DBConnection.connection)
            {
                try
                {
                    // A key with no row is not an error; the statement simply affects nothing.
                    DBConnection.connection.CreateCommand("Delete from FileDBEntrys where Url = ? AND BoxMac = ?", mapKey + extension, project.UserSettings.BoxIdentifier).ExecuteNonQuery();
                    Log.Write(LogCategory.DB, "from db: " + mapKey);
                }
                catch ( Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message +" -> "+ ex.StackTrace + " " + mapKey + " " +project.UserSettings.BoxIdentifier + " "+ project.ProjectName);
                }
            }
        }


        /// <summary>
        /// Looks up a cached file by its storage key and the project's box identifier and, when
        /// allowed, downloads and caches it if it is missing. Returns null for an empty mapKey, and
        /// also null when no row exists and no download succeeds.
        /// </summary>
        internal static async Task<FileDBEntry> GetFileAsync(IrasProject project, string mapKey, bool _withdownload, string url, string _filename = "")
        {
            if (string.IsNullOrEmpty(mapKey))
                return null;
            FileDBEntry ret = null;

            var dbfilename = "";
            SQLiteCommand cmd;
            string extension = string.Empty;

            // Storage key rules: "Logo" and "LogoFAT" are used as is (IrasProject deletes them by
            // these names), "File" uses _filename, and any other key gets an extension from url,
            // the same way DeleteFile builds it.
            if (mapKey != "Logo" && mapKey != "LogoFAT")
            {
                if (mapKey != "File")
                {
                    //normal image file
                    if (url.Contains("jpg"))
                        extension = ".jpg";
                    else if (url.Contains("pdf"))
                        extension = ".pdf";
                    // Example: mapKey "Doc7" with a url ending in ".jpg" gives the key "Doc7.jpg".
                    dbfilename = mapKey + extension;

                }
                else
                {
                    // _filename is used unchanged as the whole key, with no extension taken from
                    // url.
                    dbfilename = _filename;
                }
            }
            else
            {
                dbfilename = mapKey;
            }

            lock (DBConnection.connection)
            {
                try
                {
                    // The Url column holds the storage key built above, not the download address.
                    cmd = DBConnection.connection.CreateCommand("Select * from FileDBEntrys where Url = ? AND BoxMac = ?", dbfilename, project.UserSettings.BoxIdentifier);

                    // FirstOrDefault yields null when no row matches. SetFile keeps each Url and
                    // BoxMac pair to a single row, so at most one match is expected.
                    ret = cmd.ExecuteQuery<FileDBEntry>().FirstOrDefault();
                    Log.Write(LogCategory.DB, "from db: " + mapKey);
                }
                catch ( Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + " -> " + ex.StackTrace + " " + mapKey + " " + project.UserSettings.BoxIdentifier + " " + project.ProjectName);
                }
            }
            // A download is tried only when url is not "N/A", when no row was found or the row's
            // Data is null, and when _withdownload is true. It runs outside the lock because await
            // is not allowed inside a lock body.
            if ((!url.Equals("N/A") && ( ret == null  || ret.Data == null)) & _withdownload)
            {
                try
                {
                    // Only addresses starting with "http", which includes https, are fetched; for
                    // any other url the method returns whatever the lookup found.
                    if (url.StartsWith("http"))
                    {
                        Systemtools.ConsoleWriteLine("Download File " + url + " and put it into the Database");
                        Log.Write(LogCategory.DB, "Download File " + url + " and put it into the Database");
                        var data = await project.WebAccess.DownloadFileAsync(url, 120000);
                        if (data != null)
                        {
                            Systemtools.ConsoleWriteLine("Download File " + url + " and put it into the Database finished");
                            Log.Write(LogCategory.DB, "Download File " + url + " and put it into the Database");
                             // The new entry is returned even if SetFile declines to store it, so
                             // the caller still gets the bytes when free space is short.
                             ret = new FileDBEntry(dbfilename, project.UserSettings.BoxIdentifier, data);
                            SetFile(ret, project);
                        }
                        else
                            Log.Write(LogCategory.DB, "Download of File " + url + " failed");
                    }
                }
                catch (Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
            }
            return ret;
        }


        /// <summary>
        /// Stores an entry only while Systemtools.GetRemainingSpace() exceeds GetMinFreeSpace();
        /// otherwise it returns without storing or reporting anything.
        /// </summary>
        internal static void SetFile(FileDBEntry _entry, IrasProject _project)
        {
            if ((Systemtools.GetRemainingSpace()) > Systemtools.GetMinFreeSpace())
            {

                lock (DBConnection.connection)
                {
                    try
                    {
                        // Count(*) is read back as text and parsed, and a failed parse leaves
                        // pcount at 0, which leads to an insert. An existing row for the same Url
                        // and BoxMac is left as it is, so a second call with new Data does not
                        // replace it.
                        Int32.TryParse(DBConnection.connection.CreateCommand("Select Count(*) from FileDBEntrys where Url = ? AND BoxMac= ?", _entry.Url, _entry.BoxMac).ExecuteScalar<string>(), out int pcount);

                        if (pcount == 0)
                        {
                            DBConnection.connection.Insert(_entry);
                            // The project's running cache size grows by the entry's byte count
                            // only when a row is actually inserted.
                            _project.CachedMediaFileSize += _entry.Data.Length;
                        }
                    }
                    catch (Exception ex)
                    {
                        Systemtools.Report(ex);
                        Systemtools.ConsoleWriteLine(ex.Message);
                        Systemtools.ConsoleWriteLine(ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Upsert keyed by UniqueID, the table's primary key: an existing row is overwritten with
        /// the new BoxMac and ID, and otherwise a row is inserted.
        /// </summary>
        internal static void SetWBConfigurationID(string _mac, int _id, string _uniqueid)
        {
            lock (DBConnection.connection)
            {
                try
                {
                    // GetWBConfigurationID takes the same lock again. A C# lock is reentrant on
                    // the same thread, so this nested call does not block.
                    if(GetWBConfigurationID(_uniqueid) != null)
                        DBConnection.connection.Update(new WBConfigurationID(_mac, _id, _uniqueid));
                    else
                        DBConnection.connection.Insert(new WBConfigurationID(_mac, _id, _uniqueid));
                }
                catch ( Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns the row for _uniqueid, or null when no row matches, when more than one matches,
        /// or when the query fails.
        /// </summary>
        internal static WBConfigurationID GetWBConfigurationID(string _uniqueid)
        {
            WBConfigurationID confid = null;

            lock (DBConnection.connection)
            {
                try
                {
                    var confids = DBConnection.connection.Query<WBConfigurationID>("SELECT * FROM WBConfigID WHERE UniqueID = ?", _uniqueid);

                    if (confids != null && (confids.Count == 1))
                    {
                        confid = confids[0];
                    }
                }
                catch ( Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
            }

            return confid;
        }

        internal static WBConfigurationID RemoveWBConfigurationID(string _mac, string _uniqueid)
        {
            WBConfigurationID confid = null;

            lock (DBConnection.connection)
            {
                try
                {
                    // A row is deleted only when both BoxMac and UniqueID match; a matching
                    // UniqueID stored under another BoxMac stays.
                    DBConnection.connection.CreateCommand("DELETE FROM WBConfigID WHERE BoxMac = ? AND UniqueID = ?", _mac, _uniqueid).ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
            }

            return confid;
        }

        /// <summary>
        /// Changes only the ID and keeps the stored RouteCardID, so this overload never clears
        /// cached files. Without a stored row one is inserted with RouteCardID 0.
        /// </summary>
        internal static async Task SetConfigurationID(string _mac, int _id)
        {
            ConfigurationID confid = null;
            lock (DBConnection.connection)
            {
                try
                {
                    // Find returns null when no row has this BoxMac as its key, and the call below
                    // then passes RouteCardID 0.
                    confid = DBConnection.connection.Find<ConfigurationID>(_mac);
                }
                catch ( Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
            }
            // The lock has already been released before this await, and the three-argument
            // overload takes it again inside its own task.
            await SetConfigurationID(_mac, _id, confid != null ? confid.RouteCardID : 0);
        }

        /// <summary>
        /// Adds up the byte lengths of all cached Data blobs for the project's box identifier.
        /// SQLite column names ignore case, so boxmac matches BoxMac.
        /// </summary>
        internal static long GetFileSizeForProject(IrasProject _proj)
        {
            lock (DBConnection.connection)
            {
                try
                {
                    Int64 size;
                    // With no rows SUM yields NULL, the parse fails, and size stays 0.
                    Int64.TryParse(DBConnection.connection.CreateCommand("SELECT SUM(LENGTH(Data)) as size FROM FileDBEntrys WHERE boxmac = ?", _proj.BoxIdentifier).ExecuteScalar<string>(), out size);
                    return size;
                }
                catch (Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine("GetFileSizeForProject error: " + ex.Message);
                }
            }

            return 0;
        }

        /// <summary>
        /// Removes a box's cached files, overview rows and configuration row on a pool thread and
        /// resets the project's cache size counter.
        /// </summary>
        internal static async Task DeleteCachedProjectFilesAsync(IrasProject _proj)
        {
            await Task.Run(() =>
            {
                lock (DBConnection.connection)
                {
                    try
                    {
                        // An empty BoxIdentifier skips all three deletes and leaves the counter as
                        // it is.
                        if (_proj.BoxIdentifier != "")
                        {
                            DBConnection.connection.CreateCommand("DELETE FROM FileDBEntrys WHERE boxmac = ?", _proj.BoxIdentifier).ExecuteNonQuery();
                            _proj.CachedMediaFileSize = 0;
                            DBConnection.connection.CreateCommand("DELETE FROM OverviewElements WHERE BoxMac = ?", _proj.BoxIdentifier).ExecuteNonQuery();
                            // With the ConfigID row gone, the next three-argument
                            // SetConfigurationID finds no stored row, inserts a fresh one and
                            // reports no route card change.
                            DBConnection.connection.CreateCommand("DELETE FROM ConfigID WHERE BoxMac = ?", _proj.BoxIdentifier).ExecuteNonQuery();
                        }

                    }
                    catch ( Exception ex)
                    {
                        Systemtools.Report(ex);
                        Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                    }
                }
            });
        }

        /// <summary>
        /// Drops the cached files and overview rows stored under the previous identifier _old. Its
        /// ConfigID row and any project's CachedMediaFileSize are not changed here.
        /// </summary>
        internal static void UpdateBoxIdentifier(string _old)
        {
            lock (DBConnection.connection)
            {
                try
                {
                    DBConnection.connection.CreateCommand("DELETE FROM FileDBEntrys WHERE boxmac = ?", _old).ExecuteNonQuery();
                    DBConnection.connection.CreateCommand("DELETE FROM OverviewElements WHERE BoxMac = ?", _old).ExecuteNonQuery();
                }
                catch ( Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Stores the ID and RouteCardID for a box and returns whether the stored RouteCardID
        /// differed. Example: with a stored row (ID 5, RouteCardID 2), the call (5, 3) clears files
        /// and overview rows, updates the row to (5, 3) and returns true. The call (6, 2) only
        /// updates the ID and returns false. With no stored row a new row is inserted and false is
        /// returned.
        /// </summary>
        internal static async Task<bool> SetConfigurationID(string _mac, int _id, int _routecardID)
        {
            // Set inside the lambda and read after the await, so the returned value comes from the
            // finished task.
            bool _routecardIDChanged = false;
            await Task.Run(() =>
            {
                lock (DBConnection.connection)
                {
                    ConfigurationID confid = null;
                    _routecardIDChanged = false;
                    try
                    {
                        // The count check is needed because sqlite-net's Get throws when no row
                        // has the key, while this path wants null instead.
                        Int32.TryParse(DBConnection.connection.CreateCommand("Select Count(*) from ConfigID where BoxMac = ?", _mac).ExecuteScalar<string>(), out int count);
                        if (count > 0)
                        {
                            confid = DBConnection.connection.Get<ConfigurationID>(_mac);
                        }

                        // A changed route card invalidates every cached file and overview row for
                        // this box before the new values are stored.
                        if ((confid != null) && (confid.RouteCardID != _routecardID))
                        {
                            _routecardIDChanged = true;
                            DBConnection.connection.CreateCommand("DELETE FROM FileDBEntrys WHERE boxmac = ?", _mac).ExecuteNonQuery();
                            DBConnection.connection.CreateCommand("DELETE FROM OverviewElements WHERE BoxMac = ?", _mac).ExecuteNonQuery();
                        }

                        // Skipped when both values already match, so an unchanged call writes
                        // nothing.
                        if ((confid == null) || ((confid.ID != _id) || (confid.RouteCardID != _routecardID)))
                        {
                            // The table is queried again to choose between Insert and Update;
                            // Update matches the row by its BoxMac primary key.
                            var confids = DBConnection.connection.Query<ConfigurationID>("SELECT * FROM ConfigID WHERE BoxMac = ?", _mac);
                            if (confids != null && (confids.Count == 0))
                                DBConnection.connection.Insert(new ConfigurationID(_mac, _id, _routecardID));
                            else if ((confids != null) && (confids.Count == 1))
                                DBConnection.connection.Update(new ConfigurationID(_mac, _id, _routecardID));
                        }
                    }
                    catch ( Exception ex)
                    {
                        Systemtools.Report(ex);
                        Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                    }
                }
            });
            return _routecardIDChanged;
        }

        /// <summary>
        /// Reads the overview rows for a box in the current language. With _count 0 it returns all
        /// matches in the database's order. A positive _count returns up to _count rows with
        /// OrderID above _start, sorted by OrderID; for example, _start 20 and _count 10 give the
        /// next ten rows after OrderID 20. A null or empty _BoxMac gives an empty list.
        /// </summary>
        internal static async Task<List<EventInfo>> GetBoxOverviewAsync(string _BoxMac, int _start = 0, int _count = 0)
        {
            List<EventInfo> ret = new List<EventInfo>();
            await Task.Run(() =>
            {
                lock (DBConnection.connection)
                {
                    if (_BoxMac != null && _BoxMac != string.Empty)
                    {
                        try
                        {
                            string query = ("SELECT * FROM OverviewElements WHERE BoxMac = ? AND Language = ?");
                            if (_count > 0)
                            {
                                // _start and _count are formatted into the SQL text; only BoxMac
                                // and Language are bound as parameters.
                                query += " AND OrderID > " + _start.ToString() + " Order by OrderID LIMIT " + _count.ToString();
                            }

                            // Query builds its full list before AddRange runs, so a failing query
                            // leaves ret empty.
                            ret.AddRange(DBConnection.connection.Query<OverviewElement>(query, _BoxMac, Systemtools.GetLangCode()));
                        }
                        catch ( Exception ex)
                        {
                            Systemtools.Report(ex);
                            Log.Write(LogCategory.Error, "" + ex);
                        }
                    }

                }
            });
            return ret;
        }


        /// <summary>
        /// Inserts every item as a new row, tagged with the box and the current language, inside
        /// one transaction; any failure rolls back the whole batch. Unlike InsertOverviewItem it
        /// does no check for existing rows.
        /// </summary>
        internal static async Task InsertOverviewItems(string _BoxMac, List<EventInfo> _infos)
        {
            await Task.Run(() =>
            {
                lock (DBConnection.connection)
                {
                    try
                    {
                        DBConnection.connection.BeginTransaction();
                        foreach (var info in _infos)
                        {
                            OverviewElement oe = new OverviewElement(info, _BoxMac, Systemtools.GetLangCode());
                            DBConnection.connection.Insert(oe);
                        }
                        DBConnection.connection.Commit();
                    }
                    catch (Exception ex)
                    {
                        DBConnection.connection.Rollback();
                        Systemtools.Report(ex);
                        Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                    }
                }
            });
        }

        /// <summary>
        /// Upserts one overview item, where a row is identified by BoxMac, Language, BMZ, Gruppe,
        /// Melder and Typ. If such a row exists only its document lists, DBCachedDetails and
        /// CamLink are updated; otherwise the whole element is inserted.
        /// </summary>
        internal static async Task InsertOverviewItem(string _BoxMac, EventInfo _info)
        {
            await Task.Run(() =>
            {
                lock (DBConnection.connection)
                {
                    try
                    {
                        DBConnection.connection.BeginTransaction();
                        long count = 0;
                        // BMZ, Gruppe, Melder and TypDB are written straight into the SQL text, so
                        // they have to render as valid SQL literals; BoxMac and the language are
                        // bound parameters.
                        Int64.TryParse(DBConnection.connection.CreateCommand("SELECT count(*) FROM OverviewElements WHERE BoxMac = ? AND Language = ? AND BMZ = " + _info.BMZ + " AND Gruppe = " + _info.Gruppe + " AND Melder = " + _info.Melder + " AND Typ = " + _info.TypDB, _BoxMac, Systemtools.GetLangCode()).ExecuteScalar<string>(), out count);
                        OverviewElement oe = new OverviewElement(_info, _BoxMac, Systemtools.GetLangCode());
                        if (count != 0)
                        {
                            // DBCachedDetails is written as 1 or 0. The ? placeholders take
                            // AdditionalDocumentsStr, RelDocumentsStr and CamLink, then BoxMac and
                            // the language, in that order.
                            DBConnection.connection.CreateCommand("UPDATE OverviewElements SET " +
                                " AdditionalDocumentsStr = ? " +
                                " ,RelDocumentsStr = ? " +
                                " ,DBCachedDetails = " + ((oe.DBCachedDetails) ? "1" : "0") +
                                " ,CamLink = ?  WHERE BoxMac = ? AND Language = ? AND BMZ = " + _info.BMZ + " AND Gruppe = " + _info.Gruppe + " AND Melder = " + _info.Melder + " AND Typ = " + _info.TypDB,
                                oe.AdditionalDocumentsStr, oe.RelDocumentsStr, oe.CamLink, _BoxMac, Systemtools.GetLangCode()).ExecuteNonQuery();
                        }
                        else
                        {
                            DBConnection.connection.Insert(oe);
                        }
                        DBConnection.connection.Commit();
                    }
                    catch ( Exception ex)
                    {
                        DBConnection.connection.Rollback();
                        Systemtools.Report(ex);
                        Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                    }
                }
            });

        }

        /// <summary>
        /// Deletes the box's overview rows in every language, unlike the reads, which filter by the
        /// current language.
        /// </summary>
        internal static async Task RemoveOverviewItems(string _BoxMac)
        {
            await Task.Run(() =>
            {
                lock (DBConnection.connection)
                {
                    try
                    {
                        DBConnection.connection.CreateCommand("DELETE FROM OverviewElements WHERE BoxMac = ?", _BoxMac).ExecuteNonQuery();
                    }
                    catch (Exception ex )
                    {
                        Systemtools.Report(ex);
                        Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                    }
                }
            });
        }

        /// <summary>
        /// Reads the legacy settings table. Any error, such as the table not existing, yields an
        /// empty list without a report, which InitDB treats as nothing to migrate.
        /// </summary>
        private static List<IrasProjectUserSettings_alt> GetOldProjects()
        {
            lock (DBConnection.connection)
            {
                List<IrasProjectUserSettings_alt> projectList = new List<IrasProjectUserSettings_alt>();
                try
                {
                    projectList = new List<IrasProjectUserSettings_alt>(DBConnection.connection.Table<IrasProjectUserSettings_alt>().ToArray());
                }
                catch (Exception)
                {

                }
                return projectList;
            }
        }

        /// <summary>
        /// Returns a new list of all stored project settings, or an empty list after reporting a
        /// read error.
        /// </summary>
        internal static List<IrasProjectUserSettingsWB> GetProjects()
        {
            lock (DBConnection.connection)
            {
                List<IrasProjectUserSettingsWB> projectList = new List<IrasProjectUserSettingsWB>();
                try
                {
                    projectList = new List<IrasProjectUserSettingsWB>(DBConnection.connection.Table<IrasProjectUserSettingsWB>().ToArray());
                }
                catch ( Exception ex)
                {
                    Systemtools.ConsoleWriteLine(ex.Message + " -> " + ex.StackTrace);
                    Systemtools.Report(ex);
                }
                return projectList;
            }
        }

        /// <summary>
        /// Replaces the whole settings table by dropping it, recreating it and inserting every
        /// project in one transaction, so rows not in projects are removed. SQLite rolls back the
        /// drop as well, so a failure keeps the previous table and its rows.
        /// </summary>
        internal static void SetProjects(List<IrasProjectUserSettingsWB> projects)
        {
            lock (DBConnection.connection)
            {
                try
                {
                    DBConnection.connection.BeginTransaction();
                    DBConnection.connection.DropTable<IrasProjectUserSettingsWB>();
                    DBConnection.connection.CreateTable<IrasProjectUserSettingsWB>();
                    DBConnection.connection.InsertAll(projects, true);
                    DBConnection.connection.Commit();
                }
                catch (Exception ex)
                {
                    DBConnection.connection.Rollback();
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Writes one project's settings row, matched by the type's primary key; a project that has
        /// no row yet is not inserted.
        /// </summary>
        internal static void UpdateProject(IrasProjectUserSettingsWB project)
        {
            lock (DBConnection.connection)
            {
                try
                {
                    DBConnection.connection.BeginTransaction();
                    DBConnection.connection.Update(project);
                    DBConnection.connection.Commit();
                }
                catch (Exception ex)
                {
                    DBConnection.connection.Rollback();
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns the UDIDs row whose primary key is _boxmac, or null. The count comes first
        /// because Get throws when nothing matches.
        /// </summary>
        internal static UDIDElement GetUDIDElement(string _boxmac)
        {
            lock (DBConnection.connection)
            {
                UDIDElement e = null;
                try
                {
                    Int64.TryParse(DBConnection.connection.CreateCommand("SELECT count(*) FROM UDIDs where BoxMac=?", _boxmac).ExecuteScalar<string>(), out long count);
                    if (count != 0)
                        e = DBConnection.connection.Get<UDIDElement>(_boxmac);
                }
                catch (Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
                return e;
            }
        }

        /// <summary>
        /// Replaces the box's UDIDs row by deleting any row with the same BoxMac and then inserting
        /// _element.
        /// </summary>
        internal static void SetUDIDElement(UDIDElement _element)
        {
            lock (DBConnection.connection)
            {
                try
                {
                    DBConnection.connection.CreateCommand("DELETE FROM UDIDs WHERE BoxMac = ?", _element.BoxMac).ExecuteNonQuery();
                    DBConnection.connection.Insert(_element);
                }
                catch (Exception ex)
                {
                    Systemtools.Report(ex);
                    Systemtools.ConsoleWriteLine(ex.Message + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Deletes one cached file by its exact stored key and box, unlike DeleteFile, which
        /// appends an extension. A null or empty url returns at once; Find yields the first match
        /// or null, so at most that one row is removed.
        /// </summary>
        internal static void RemoveFile(string url, string boxMac)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            lock (DBConnection.connection)
            {
                try
                {
                    FileDBEntry tmp = DBConnection.connection.Find<FileDBEntry>(f => f.Url == url && f.BoxMac == boxMac);
                    if (tmp != null)
                    {
                        DBConnection.connection.Delete(tmp);
                    }
                }
                catch (Exception ex)
                {
                    Systemtools.Report(ex);
                    Log.Write(LogCategory.Error, "Löschen schlägt fehl wegen: " + ex);
                }
            }
        }
    }
}
