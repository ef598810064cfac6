/*
 * Wraps an IrasProject as a bindable object for Xamarin.Forms. UpdateValues copies the project's
 * connection state, alarm flags, name and user settings into properties whose setters raise
 * PropertyChanged, so bound views refresh. The constructor stores the project and runs
 * UpdateValues at once, and callers can run it again to pull fresh state. Edits made through
 * bindings go back by way of GetUserSettings, which builds a new settings object from the current
 * property values. NotificationJump is the exception: its setter writes straight into the
 * project's settings.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using ZenteRen;

namespace NoRA.Helper
{
    public class BindableProject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The wrapped project. UpdateValues reads from it, GetUserSettings takes its UniqueID from
        /// it, and OriginalProject returns it unchanged.
        /// </summary>
        public IrasProject m_IrasProj;

        // label texts
        string url;
        string projectName;

        // icons
        bool isAlarm;
        bool isOtherEvent;
        bool isConnected;
        bool notificationJump;

        public string Url
        {
            set
            {
                url = value;
                NotifyPropertyChanged();
            }
            get { return url; }
        }

        public string ProjectName
        {
            set
            {
                projectName = value;
                NotifyPropertyChanged();
            }
            get { return projectName; }
        }

        public bool IsAlarm
        {
            set
            {
                isAlarm = value;
                NotifyPropertyChanged();
            }
            get { return isAlarm; }
        }

        public bool IsOtherEvent
        {
            set {
                isOtherEvent = value;
                NotifyPropertyChanged();
            }
            get { return isOtherEvent; }
        }

        public bool IsConnected
        {
            set
            {
                isConnected = value;
                NotifyPropertyChanged();
            }
            get { return isConnected; }
        }

        public bool NotificationJump
        {
            set {
                notificationJump = value;
                // The value is written through to the project's settings as well as the backing
                // field. UpdateValues assigning this property therefore writes the project's own
                // value back into it.
                m_IrasProj.UserSettings.NotificationJump = value;
                NotifyPropertyChanged();
            }
            get { return notificationJump; }
        }

        private string _UserName;
        /// <summary>
        /// Unlike the properties above, UserName, UseHttps and Password raise PropertyChanged only
        /// when the new value differs from the stored one.
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _UseHttps;
        public bool UseHttps
        {
            get { return _UseHttps; }
            set
            {
                if (value != _UseHttps)
                {
                    _UseHttps = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _Password;
        public string Password
        {
            get { return _Password; }
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the Url setter
        /// raises the event for "Url". With no subscribers the event field is null and nothing is
        /// raised.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName ] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public BindableProject(IrasProject _proj)
        {
            m_IrasProj = _proj;
            UpdateValues();
        }

        /// <summary>
        /// Each assignment goes through a setter. The first six properties notify on every call,
        /// while the last three notify only when their value changed. Nothing happens when the
        /// project is null, so a null project passed to the constructor leaves every value at its
        /// default.
        /// </summary>
        public void UpdateValues()
        {
            if (m_IrasProj != null)
            {
                IsConnected = m_IrasProj.IsConnected;
                ProjectName = m_IrasProj.ProjectName;
                Url = m_IrasProj.UserSettings.ServerUrl;
                IsAlarm = m_IrasProj.IsAlarm;
                IsOtherEvent = m_IrasProj.IsOtherEvent;
                NotificationJump = m_IrasProj.UserSettings.NotificationJump;
                UserName = m_IrasProj.UserSettings.UserName;
                UseHttps = m_IrasProj.UserSettings.IsHttpsEnabled;
                Password = m_IrasProj.UserSettings.Password;
            }
        }

        /// <summary>
        /// Builds a fresh settings object from the bound values. NotificationJump is not copied
        /// because its setter already stores it on the project. The panel app reaches ServerBoxes
        /// only, so the project is one (an undefined type is never polled); its unique id stays.
        /// </summary>
        public IrasProjectUserSettingsWB GetUserSettings()
        {
            IrasProjectUserSettingsWB result = new IrasProjectUserSettingsWB()
            {
                ProjectName = this.ProjectName,
                ServerUrl = this.Url,
                UserName = UserName,
                Password = Password,
                IsHttpsEnabled = UseHttps,
                ProjectType = (int)IrasProject.ProjectType_e.ServerBox,
                UniqueID = m_IrasProj.UserSettings.UniqueID
            };

            // Os is set only for iOS, Android and UWP. On any other platform the result keeps
            // whatever Os value a new settings object starts with.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    result.Os = IrasOperatingSystem.IOS;
                    break;
                case Device.Android:
                    result.Os = IrasOperatingSystem.Android;
                    break;
                case Device.UWP:
                    result.Os = IrasOperatingSystem.WindowsMobile;
                    break;
            }

            return result;
        }

        public IrasProject OriginalProject { get { return m_IrasProj; } }

        /// <summary>
        /// Anything that shows this object as text shows the project name, which is null until
        /// UpdateValues sets it from the project.
        /// </summary>
        public override string ToString()
        {
            return ProjectName;
        }
    }
}
