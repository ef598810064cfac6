/*
 * SQLite row holding the connection, notification, caching and sound settings for one project,
 * stored in the table "IrasProjectUserSettings" with ServerUrl as primary key. The constructor
 * sets defaults, GetCopy makes a shallow copy and Validate checks that credentials and URL are
 * present.
 */
using System;
using SQLite;
using ZenteRen.IrasBasicCommon.Utility;
using Plugin.Settings;
using System.Xml.Serialization;

namespace ZenteRen
{
	[Table("IrasProjectUserSettings")]
	public class IrasProjectUserSettings_alt
	{

		private bool notificationJump;

		/// <summary>
		/// As primary key, two records with the same URL map to the same row.
		/// </summary>
		[PrimaryKey]
		public string ServerUrl
		{
			get;
			set;
		}

		public string UserName {
			get;
			set;
		}

		public string Password {
			get;
			set;
		}

		public string ProjectName {
			get;
			set;
		}

		public string BoxLogoUrl {
			get;
			set;
		}

		public int BoxLogoID {
			get;
			set;
		}

		public string BoxIdentifier {
			get;
			set;
		}

		public bool AlarmJumpOnly {
			get;
			set;
		}

		public int ProjectType
		{
			get;
			set;
		}

		/// <summary>
		/// Assigns only when the value differs; the result is the same as a plain assignment.
		/// </summary>
		public bool NotificationJump {
			get {
				return notificationJump;
			}
			set {
				if (notificationJump != value)
				{
					notificationJump = value;
				}
			}
		}
		public bool NofifyOnlyFire {
			get;
			set;
		}
		public bool NotifyOnlyComming {
			get;
			set;
		}
		public bool PushNotificationOff
		{
			get;
			set;
		}
		public bool NotifyOnDisconnect
		{
			get;
			set;
		}

		/// <summary>
		/// connect via http or https
		/// </summary>
		public bool IsHttpsEnabled {
			get;
			set;
		}

		/// <summary>
		/// loade alle media dateien weg
		/// </summary>
		public bool CacheAllMedia {
			get;
			set;
		}
		/// <summary>
		/// nur im wlan cachen
		/// </summary>
		public bool CacheOnlyInWiFi {
			get;
			set;
		}


		public IrasOperatingSystem Os
		{
			get;
			set;
		}


		public string NotificationSound
		{
			get;
			set;
		}

		public bool SprachAusgabeBeiRevision
		{
			get;
			set;
		}

		public bool DINFeuerSound
		{
			get;
			set;
		}

		public bool AllwaysPolling { get; set; }


		/// <summary>
		/// A URL beginning with "#" marks a relayed connection; a null URL counts as not relayed.
		/// </summary>
		public bool IsRelayed
		{
			get
			{
		
				if (ServerUrl == null)
					return false;

				return ServerUrl.StartsWith("#");

              }
		}

		public IrasProjectUserSettings_alt()
		{
			ServerUrl = String.Empty;
			UserName = String.Empty;
			Password = String.Empty;
			ProjectName = String.Empty;
			BoxIdentifier = String.Empty;
			AlarmJumpOnly = false;
			IsHttpsEnabled = false;
			NotificationJump = true;
			CacheOnlyInWiFi = true;
			CacheAllMedia = false;
			BoxLogoID = 0;
			BoxLogoUrl = "";
			Os = IrasOperatingSystem.Undef;
			NotificationSound = "IRAS";
			SprachAusgabeBeiRevision = true;
			// Stored as the int 255, which IrasProject casts back to ProjectType_e.Undef.
			ProjectType = (int)IrasProject.ProjectType_e.Undef;
			DINFeuerSound = false;
		}

		internal IrasProjectUserSettings_alt GetCopy()
		{
			// Memberwise copy: every field is copied by value, and the string properties keep
			// pointing to the same immutable strings.
			return (IrasProjectUserSettings_alt)this.MemberwiseClone();
		}

		internal bool Validate()
		{

			// URL, user name and password must each be non-null and non-empty; any one missing
			// fails validation.
			if (ServerUrl == null)
				return false;

			if (UserName == null)
				return false;

			if (Password == null)
				return false;

			if (ServerUrl == string.Empty)
				return false;

			if (UserName == string.Empty)
				return false;
			
			if (Password == string.Empty)
				return false;

			return true;

		}
	}

}
