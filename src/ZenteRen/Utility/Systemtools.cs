using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.Content;
using Plugin.TextToSpeech;
using ZenteRen.Db;

namespace ZenteRen.IrasBasicCommon.Utility
{
    /// <summary>
    /// Device services for both apps: debug output, error reports, storage folders and space,
    /// permissions, version, opening files, sounds and speech.
    /// </summary>
    public static class Systemtools
    {
        /// <summary>
        /// A sound file in the app's sound folder (IrasBasicApp.SoundDirectory).
        /// </summary>
        public class SoundFile
        {
            public string NameWithExt { get; set; }
            public string NameWithoutExt { get; set; }
        }

        /// <summary>
        /// Below this much free space, files are no longer cached in the database.
        /// </summary>
        private const long MIN_FREE_SPACE = 100L * 1024 * 1024;

        private static CancellationTokenSource m_speechcancel = new CancellationTokenSource();

        /// <summary>
        /// True between the main activity's OnResume and OnPause.
        /// </summary>
        public static bool AppInForeground { get; set; }

        /// <summary>
        /// The app's private files folder; the database lives here.
        /// </summary>
        public static string ApplicationLibraryDirectory => Application.Context.FilesDir.AbsolutePath;

        /// <summary>
        /// Every sound file the user put into the sound folder; the value is the full path.
        /// </summary>
        public static Dictionary<SoundFile, string> NotificationSounds
        {
            get
            {
                var ret = new Dictionary<SoundFile, string>();
                if (Directory.Exists(IrasBasicApp.SoundDirectory))
                {
                    foreach (var path in Directory.GetFiles(IrasBasicApp.SoundDirectory).OrderBy(x => x))
                    {
                        ret.Add(new SoundFile() { NameWithExt = Path.GetFileName(path), NameWithoutExt = Path.GetFileNameWithoutExtension(path) }, path);
                    }
                }
                return ret;
            }
        }

        public static void ConsoleWriteLine(string _text)
        {
            Android.Util.Log.Debug("IRAS", _text);
        }

        /// <summary>
        /// Logs an exception and passes it to the crash reporting.
        /// </summary>
        public static void Report(Exception _e)
        {
            ConsoleWriteLine(_e.ToString());
            Log.Write(LogCategory.Error, _e.ToString());
            Microsoft.AppCenter.Crashes.Crashes.TrackError(_e);
        }

        /// <summary>
        /// Closes the app: finishes the main activity.
        /// </summary>
        public static void CloseApp()
        {
            XamarinTest.Droid.MainActivity.KillAll();
        }

        /// <summary>
        /// Asks the user for storage access when it is not granted yet. Without a running activity
        /// (start from the background service) nobody can be asked and the answer is false.
        /// </summary>
        public static async Task<bool> CheckStoragePermission()
        {
            if (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted)
            {
                return true;
            }
            if (XamarinTest.Droid.MainActivity.Instance == null)
            {
                return false;
            }
            return await XamarinTest.Droid.MainActivity.Instance.createPermissionRequestStorage().Task;
        }

        /// <summary>
        /// MD5 of the data as hex text.
        /// </summary>
        public static string GetHash(byte[] _data)
        {
            return BitConverter.ToString(MD5.HashData(_data)).Replace("-", "");
        }

        /// <summary>
        /// The language of the texts the box sends, "DE" or "EN"; cached overview entries are kept
        /// per language.
        /// </summary>
        public static string GetLangCode()
        {
            return Txt.CurrentLanguage;
        }

        public static long GetRemainingSpace()
        {
            return new Android.OS.StatFs(ApplicationLibraryDirectory).AvailableBytes;
        }

        public static long GetMinFreeSpace()
        {
            return MIN_FREE_SPACE;
        }

        /// <summary>
        /// The app's folder on the shared storage.
        /// </summary>
        public static string GetStoragePath()
        {
            return Application.Context.GetExternalFilesDir(null).AbsolutePath;
        }

        /// <summary>
        /// The version name of the installed app package.
        /// </summary>
        public static string GetVersion()
        {
            return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
        }

        public static async Task WriteAllBytes(string _path, byte[] _data)
        {
            await File.WriteAllBytesAsync(_path, _data);
        }

        /// <summary>
        /// Fetches an additional document (from the cache or the box), stores it in the files
        /// folder and opens it in the viewer the device has for its type.
        /// </summary>
        public static async Task OpenFileAsync(string _url, string _mediaKey, string _docName, string _mime, IrasProject _project)
        {
            FileDBEntry file = await Database.GetFileAsync(_project, "File", true, _url, _mediaKey + "_" + _docName);
            if (file != null && file.Data != null)
            {
                Directory.CreateDirectory(IrasBasicApp.FileDirectory);
                string path = IrasBasicApp.FileDirectory + _docName;
                await WriteAllBytes(path, file.Data);
                OpenInViewer(path, _mime);
            }
        }

        /// <summary>
        /// Stores the PDF in the pdf folder (named by its hash) and opens it in the PDF viewer.
        /// </summary>
        public static async Task OpenPdfFileAsync(byte[] _data)
        {
            Directory.CreateDirectory(IrasBasicApp.PdfDirectory);
            string path = IrasBasicApp.PdfDirectory + GetHash(_data) + ".pdf";
            await WriteAllBytes(path, _data);
            OpenInViewer(path, "application/pdf");
        }

        private static void OpenInViewer(string _path, string _mime)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + _path), _mime);
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
            Application.Context.StartActivity(intent);
        }

        /// <summary>
        /// Plays a sound shipped with the app (embedded under Resources, e.g. "beep.mp3", copied
        /// once into the files folder) without waiting for its end.
        /// </summary>
        public static void PlaySound(string _name)
        {
            try
            {
                string path = Path.Combine(ApplicationLibraryDirectory, _name);
                if (!File.Exists(path))
                {
                    var assembly = typeof(Systemtools).Assembly;
                    var resource = assembly.GetManifestResourceNames().First(x => x.EndsWith("." + _name));
                    using (var stream = assembly.GetManifestResourceStream(resource))
                    using (var file = File.Create(path))
                    {
                        stream.CopyTo(file);
                    }
                }

                var player = new MediaPlayer();
                player.Completion += (s, e) => player.Release();
                player.SetDataSource(path);
                player.Prepare();
                player.Start();
            }
            catch (Exception e)
            {
                ConsoleWriteLine("PlaySound " + _name + ": " + e.Message);
            }
        }

        /// <summary>
        /// Plays a file of the sound folder and returns when it has ended or the token is
        /// cancelled (which stops it).
        /// </summary>
        public static async Task PlaysoundAsync(string _fileWithExt, CancellationToken _token)
        {
            MediaPlayer player = null;
            try
            {
                var ended = new TaskCompletionSource<bool>();
                player = new MediaPlayer();
                player.Completion += (s, e) => ended.TrySetResult(true);
                player.SetDataSource(IrasBasicApp.SoundDirectory + _fileWithExt);
                player.Prepare();
                using (_token.Register(() => ended.TrySetResult(false)))
                {
                    player.Start();
                    await ended.Task;
                }
                if (player.IsPlaying)
                {
                    player.Stop();
                }
            }
            catch (Exception e)
            {
                ConsoleWriteLine("PlaysoundAsync " + _fileWithExt + ": " + e.Message);
            }
            finally
            {
                player?.Release();
            }
        }

        /// <summary>
        /// Speaks the text; StopSpeech ends it.
        /// </summary>
        public static void TextToSpeech(string _text)
        {
            CrossTextToSpeech.Current.Speak(_text, cancelToken: m_speechcancel.Token);
        }

        public static void StopSpeech()
        {
            m_speechcancel.Cancel();
            m_speechcancel = new CancellationTokenSource();
        }
    }
}
