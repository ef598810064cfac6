/*
 * Gives the log file path: a fixed folder and file name under Android's external storage
 * directory.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

internal static class LogFileSettings
{
    public static string LOG_FILE_PATH
    {
        get { return Android.OS.Environment.ExternalStorageDirectory.Path + "/IrasBasic/iras.log"; }
    }
}
