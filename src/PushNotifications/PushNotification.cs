/*
 * Turns the data of a push message into a user notification for a project. A message is complete
 * when it has a BoxIdentifier that resolves to a project, an EventID or DownloadEvent, and
 * messageDisplayText. Then it is shown only while the app is in the background or the project is
 * not connected. Every other case logs each key and value, and in debug mode shows them in a
 * notification.
 */
using ZenteRen;
using ZenteRen.BackgroundService;
using System;
using System.Collections.Generic;

namespace PushNotifications 
{

    public class PushNotification
    {

        public static void Show(Dictionary<string, string> _data)
        {
            try
            {
                // Nothing happens without data or without the background service's context, since
                // every notification is posted through that context.
                if (_data != null && IrasBackgroundService.ServiceContext != null)
                {
                    IrasProject proj = null;
                    int check = 0;
                    if (_data.ContainsKey("BoxIdentifier"))
                    {
                        check++;
                        proj = Iras.Instance.GetProjectByMac(_data["BoxIdentifier"]);
                    }
                    if (_data.ContainsKey("EventID") || _data.ContainsKey("DownloadEvent"))
                    {
                        check++;
                    }
                    if (_data.ContainsKey("messageDisplayText"))
                    {
                        check++;
                    }
                    // check reaches 3 only when all three groups are present; e.g. BoxIdentifier
                    // and messageDisplayText without EventID or DownloadEvent give 2 and fall to
                    // the logging branch.
                    if ((check == 3) && proj != null && (!ZenteRen.IrasBasicCommon.Utility.Systemtools.AppInForeground || !proj.IsConnected))
                    {
                        // When both EventID and DownloadEvent are present, EventID wins and the
                        // download flag stays false.
                        if (_data.ContainsKey("EventID"))
                        {
                            IrasBasicApp.Inst.ShowNotification(IrasBackgroundService.ServiceContext, _data["messageDisplayText"], proj.ToString(), null, proj, false, true, true);
                        }
                        else if (_data.ContainsKey("DownloadEvent"))
                        {
                            // The extra trailing true marks a download, so the tap intent also
                            // carries the Download extra.
                            IrasBasicApp.Inst.ShowNotification(IrasBackgroundService.ServiceContext, _data["messageDisplayText"], proj.ToString(), null, proj, false, true, true, true);
                        }
                    }
                    else
                    {
                        string allValues = "";
                        foreach (string key in _data.Keys)
                        {
                            Log.Write(LogCategory.GCM, "Key: {0}, Value: {1}", key, _data[key]);
                            allValues += @"Key: " + key + @", Value: '" + _data[key] + @"'" + "\n";
                        }
                        allValues += @"Parts: " + check.ToString() + "\n";
                        allValues += @"Proj: " + (proj != null ? proj.ToString() : "null") + "\n";
                        if (Iras.Instance.Debug)
                        {

                            // The fixed NOTIFICATION_PUSH_DEBUG id means each new debug listing
                            // replaces the previous one.
                            IrasBasicApp.Inst.ShowNotification(IrasBackgroundService.ServiceContext, "Pushmsg", allValues, false, IrasBasicApp.NOTIFICATION_PUSH_DEBUG, IrasBasicApp.getAppIcon(), null, null,false,false,false);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
