/*
 * A SQLite-mapped record of one project's server login and its notification, sound, caching and
 * polling preferences. It is built either with defaults or from an IrasProjectUserSettings_alt
 * object. Both constructors run init first, so any value not copied keeps a default. Two
 * properties raise PropertyChanged when their value changes, and one of them also saves all
 * projects through Iras.Instance. GetCopy gives a shallow clone, and Validate checks that the
 * three login strings are filled.
 */
using System;
using System.ComponentModel;
using SQLite;

namespace ZenteRen
{
    [Table("IrasProjectUserSettingsWB")]
    public class IrasProjectUserSettingsWB : INotifyPropertyChanged
    {
        /// <summary>
        /// Copies the _alt values over the defaults from init. NotificationJump and CacheAllMedia
        /// are written through their backing fields, so building the object raises no
        /// PropertyChanged and calls no SaveProjects.
        /// </summary>
        public IrasProjectUserSettingsWB(IrasProjectUserSettings_alt _alt)
        {
            init();

            ServerUrl = _alt.ServerUrl;
            UserName = _alt.UserName;
            Password = _alt.Password;
            BoxLogoUrl = _alt.BoxLogoUrl;
            BoxIdentifier = _alt.BoxIdentifier;
            AlarmJumpOnly = _alt.AlarmJumpOnly;
            notificationJump = _alt.NotificationJump;
            IsHttpsEnabled = _alt.IsHttpsEnabled;
            Os = _alt.Os;
            NotificationSound = _alt.NotificationSound;
            DINFeuerSound = _alt.DINFeuerSound;
            AllwaysPolling = _alt.AllwaysPolling;
            SprachAusgabeBeiRevision = _alt.SprachAusgabeBeiRevision;
            // These three values are fixed here and not taken from _alt. PollWhenNotSelected and
            // the WB and Fat fields also keep their init or type defaults.
            SprachAusgabeSteuergruppen = false;
            m_CacheAllMedia = _alt.CacheAllMedia;
            CacheOnlyInWiFi = _alt.CacheOnlyInWiFi;
            NotifyOnDisconnect = _alt.NotifyOnDisconnect;
            NotifyOnlyComming = _alt.NotifyOnlyComming;
            PushNotificationOff = _alt.PushNotificationOff;
            ProjectType = 0;
            NofifyOnlyFire = _alt.NofifyOnlyFire;
            BoxLogoID = 0;
            ProjectName = _alt.ProjectName;
        }

        /// <summary>
        /// Sets defaults for a new record. WBProject, FatLogoUrl, UniqueID, PartentUniqueID and
        /// IsUnknownHttpsEnabled are left unset, so they stay null or zero.
        /// </summary>
        private void init()
        {
            ServerUrl = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            ProjectName = string.Empty;
            BoxIdentifier = string.Empty;
            AlarmJumpOnly = false;
            IsHttpsEnabled = false;
            // Written to the field rather than the property, which avoids a SaveProjects call.
            // This also overrides the field's initializer, so a new object starts with true.
            notificationJump = true;
            CacheOnlyInWiFi = true;
            // Goes through the setter, but the field already holds false, so no event fires.
            CacheAllMedia = false;
            PollWhenNotSelected = false;
            BoxLogoID = 0;
            BoxLogoUrl = "";
            Os = IrasOperatingSystem.Undef;
            NotificationSound = "IRAS";
            SprachAusgabeBeiRevision = true;
            SprachAusgabeSteuergruppen = false;
            ProjectType = (int)IrasProject.ProjectType_e.Undef;

            DINFeuerSound = false;
        }

        public IrasProjectUserSettingsWB()
        {
            init();
        }

        /// <summary>
        /// SQLite assigns this key on insert, and it stays 0 before that.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public string ServerUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string WBProject { get; set; }
        public int WBProjID { get; set; }
        public int WBConfigID { get; set; }
        public string ProjectName { get; set; }
        public string BoxLogoUrl { get; set; }
        public Int32 BoxLogoID { get; set; }
        public string FatLogoUrl { get; set; }
        public Int32 FatLogoID { get; set; }
        public string BoxIdentifier { get; set; }
        public bool AlarmJumpOnly { get; set; }
        public Int32 ProjectType { get; set; }
        public string UniqueID { get; set; }
        public string PartentUniqueID { get; set; }
        public Int32 OrderVal1 { get; set; }
        public Int32 OrderVal2 { get; set; }
        public bool PollWhenNotSelected { get; set; }

        private bool notificationJump = false;
        public bool NotificationJump
        {
            get
            {
                return notificationJump;
            }
            set
            {
                // Only an actual change counts. It raises the event and then saves every project,
                // so each real toggle is persisted at once.
                if (notificationJump != value)
                {
                    notificationJump = value;
                    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("NotificationJump"));
                    Iras.Instance.SaveProjects();
                }
            }
        }

        private Boolean m_CacheAllMedia = false;
        public bool CacheAllMedia
        {
            get
            {
                return m_CacheAllMedia;
            }
            set
            {
                // Unlike NotificationJump, a change here only notifies and does not save.
                if (m_CacheAllMedia != value)
                {
                    m_CacheAllMedia = value;
                    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("CacheAllMedia"));
                }

            }
        }

        public bool NofifyOnlyFire { get; set; }
        public bool NotifyOnlyComming { get; set; }
        public bool PushNotificationOff { get; set; }
        public bool NotifyOnDisconnect { get; set; }
        public bool IsHttpsEnabled { get; set; }
        public bool IsUnknownHttpsEnabled { get; set; }
        public bool CacheOnlyInWiFi { get; set; }
        public IrasOperatingSystem Os { get; set; }
        public string NotificationSound { get; set; }
        public bool SprachAusgabeBeiRevision { get; set; }
        public bool SprachAusgabeSteuergruppen { get; set; }

        public bool DINFeuerSound { get; set; } // Aktive DIN Feuer Sounds

        public bool AllwaysPolling { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A shallow copy. The event's delegate field is copied too, so the clone notifies the same
        /// subscribers as the original.
        /// </summary>
        internal IrasProjectUserSettingsWB GetCopy()
        {
            return (IrasProjectUserSettingsWB)MemberwiseClone();
        }

        /// <summary>
        /// Fails if any of the three strings is null or empty. Whitespace still passes, so a
        /// ServerUrl of " " returns true.
        /// </summary>
        internal bool Validate()
        {
            if (ServerUrl == null) return false;
            if (UserName == null) return false;
            if (Password == null) return false;

            if (ServerUrl == string.Empty) return false;
            if (UserName == string.Empty) return false;
            if (Password == string.Empty) return false;

            return true;
        }
    }
}
