using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace XamarinTest
{
    /// <summary>
    /// Hilfsfunktionen für Tasks
    /// </summary>
    static class TaskExtensions
    {
        /// <summary>
        /// Statische funktion für einen Fallbackfall
        /// </summary>
        /// <param name="task"></param>
        public static void Forget(this Task task)
        {
            // Only faulted tasks reach the continuation, so exceptions are logged instead of going
            // unobserved; successful or cancelled tasks produce no output.
            task.ContinueWith(t =>
            {
                ZenteRen.IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("" + t.Exception);
            },
              TaskContinuationOptions.OnlyOnFaulted);
        }

        public static async Task WaitForDialog(this IDialogResult _dialog)
        {
            // Polls every 10 ms on a pool thread until the result leaves Pending; if it never
            // changes, the returned task never completes.
            await Task.Run(async () => { while(_dialog.Result == DialogResult_e.Pending) { await Task.Delay(10); } });
        }



        /// <summary>
        /// Berechnung des SHA1 Hashs
        /// </summary>
        /// <param name="data">zu hashende Daten</param>
        /// <returns></returns>
        public static string GetHashSHA1(this byte[] data)
        {
            using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
            {
                // Each hash byte becomes two uppercase hex digits, so a SHA1 result is always a
                // 40-character string.
                return string.Concat(sha1.ComputeHash(data).Select(x => x.ToString("X2")));
            }
        }

    }
}
