// Stand-in for the alert dialogs Xamarin.Forms.Platform.Android shows for Page.DisplayAlert and
// Page.DisplayActionSheet (core sends them through MessagingCenter). The device keeps them open,
// prints them ("alert:") and the user answers with a button's text.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    /// <summary>An open alert or action sheet.</summary>
    public sealed class DeviceDialog
    {
        private readonly Action<string> m_answer;

        internal DeviceDialog(string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            m_answer = answer;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Presses the button (case does not matter) and closes the dialog; false if it has no such button.</summary>
        public bool Answer(string button)
        {
            string pressed = Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (pressed == null)
                return false;
            DeviceDialogs.Close(this);
            m_answer(pressed);
            return true;
        }

        /// <summary>The back key: the dialog closes without a button.</summary>
        public void Cancel()
        {
            DeviceDialogs.Close(this);
            m_answer(null);
        }

        public override string ToString()
        {
            return Title + (string.IsNullOrEmpty(Message) ? "" : " – " + Message) + " " + string.Join(" ", Buttons.Select(b => "[" + b + "]"));
        }
    }

    public static class DeviceDialogs
    {
        private static readonly List<DeviceDialog> s_open = new List<DeviceDialog>();
        private static readonly object s_subscriber = new object();
        private static bool s_subscribed;

        /// <summary>The topmost open dialog, or null.</summary>
        public static DeviceDialog Top
        {
            get
            {
                lock (s_open)
                {
                    return s_open.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// Called by Forms.Init of a new activity: the dialogs of an earlier activity are gone
        /// with it (unanswered).
        /// </summary>
        internal static void Subscribe()
        {
            lock (s_open)
            {
                s_open.Clear();
            }
            if (s_subscribed)
                return;
            s_subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(s_subscriber, Page.AlertSignalName, (page, args) =>
            {
                // Accept is the positive button, Cancel the negative one; back counts as Cancel.
                Open(new DeviceDialog(args.Title, args.Message, new[] { args.Accept, args.Cancel }, pressed => args.SetResult(pressed != null && pressed == args.Accept)));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new List<string> { args.Destruction };
                buttons.AddRange(args.Buttons ?? Enumerable.Empty<string>());
                buttons.Add(args.Cancel);
                Open(new DeviceDialog(args.Title, null, buttons, pressed => args.SetResult(pressed)));
            });
        }

        private static void Open(DeviceDialog dialog)
        {
            lock (s_open)
            {
                s_open.Add(dialog);
            }
            DeviceOutput.Print("alert", dialog.ToString());
        }

        internal static void Close(DeviceDialog dialog)
        {
            lock (s_open)
            {
                s_open.Remove(dialog);
            }
        }
    }
}
