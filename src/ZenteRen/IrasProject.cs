/*
 * Represents one configured connection in the project list, built from a persisted settings
 * record. init copies the settings, creates the ServerBoxApi and, optionally, the alarm, FBF and
 * FAT models on top of it, and registers Iras.Instance for new events. Login replies reach
 * ApplyLoginData, which updates versions, logo data, identifier and name and writes them back
 * through Database.UpdateProject. UpdateMember derives the red, yellow and green indicator flags
 * from the API's current events and connection state. The indicator setters raise change
 * notifications under the image property names that a bound list reads. Export and document
 * actions prompt the user through action sheets and popups before building download URLs from the
 * API.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ZenteRen.Api;
using SQLite;
using System.Timers;
using ZenteRen.IrasBasicCommon.Utility;
using ZenteRen.Utility;
using ZenteRen.Db;
using XamarinTest;
using Xamarin.Forms;
using ZenteRen;

namespace ZenteRen
{
	[DebuggerDisplay("{DebugDisplay}")]
	public class IrasProject : INotifyPropertyChanged
	{
		internal string ComServerVersion { get; private set; }
		internal string WebVersion { get; private set; }
		internal string DBVersion { get; private set; }
		internal string ConfigVersion { get; private set; }

		//WB
		internal string BoxIdentifier { get; private set; }
		internal int AttemptsLeft { get; set; }
		internal int BanTime { get; set; }
		internal bool Banned { get; set; }

		/// <summary>
		/// indikator für projekte ohne verbindung
		/// </summary>
		internal bool IsEmpty { get; set; }



		internal bool WbHasConnection { get; set; }

		/// <summary>
		/// Both filters are created fresh in init with FilterSettings defaults, so they live only
		/// as long as this project instance and are never read from the settings record.
		/// </summary>
		internal FilterSettings HistorySettings { get; private set; }
		internal FilterSettings RevisionSettings { get; private set; }
		internal long CachedMediaFileSize { get; set; }

		int m_orderVal1 = 0;
		internal int OrderVal1 { get { return m_orderVal1; } set { m_orderVal1 = value; } } //werden von der db geladen, setzen der properties ändert die db aber nicht!
		int m_orderVal2 = 0;
		internal int OrderVal2 { get { return m_orderVal2; } set { m_orderVal2 = value; } } //werden von der db geladen, setzen der properties ändert die db aber nicht!




		/// <summary>
		/// Shown by the debugger through DebuggerDisplay: it prefixes the name with a tag for the
		/// project type, and for WartungsBoxProj it also appends project, server URL and the
		/// DINFeuerSound flag; Undef yields an empty string.
		/// </summary>
		string DebugDisplay
		{
			get
			{
				switch (ProjectType)
				{
					case ProjectType_e.ServerBox: return "[SB]" + ProjectName;
					case ProjectType_e.IrasPlus: return "[I+]" + ProjectName;
					case ProjectType_e.WartungsBox: return "[WB]" + ProjectName;
					case ProjectType_e.WartungsBoxProj: return "[WBProj]" + ProjectName + "(" + UserSettings.WBProject + "@" + UserSettings.ServerUrl + ") " + UserSettings.DINFeuerSound.ToString();
					default: return "";

				}


			}
		}



		/// <summary>
		/// Parses up to six characters of the trimmed BoxIdentifier, starting at index 6, as
		/// hexadecimal; for a 12-character identifier "001122AABBCC" that is "AABBCC", giving
		/// 0xAABBCC = 11189196.
		/// </summary>
		internal int NotificationID
		{
			get
			{
				int ret = 0;



				// A null identifier, one shorter than six characters (negative Substring length)
				// or non-hex text throws here; the exception is logged and the result stays 0.
				try
				{
					string boxid = BoxIdentifier.Trim();
					ret = System.Convert.ToInt32(boxid.Substring(6, System.Math.Min(6, boxid.Length - 6)), 16);

				}
				catch (Exception ex)
				{
					Log.Write(LogCategory.Project, "-----> notid ex " + ex.ToString());
				}



				return ret;
			}
		}


		/// <summary>
		/// Both fields hold the relative logo path as received; the getters below turn it into an
		/// absolute URL, so reading a property does not return what was assigned.
		/// </summary>
		string m_logourl = null;
		string m_fatlogourl = null;
		internal string LogoUrl
		{
			get
			{
				// Needs Api, its Settings and a non-empty relative path; otherwise the URL is "",
				// which callers see the same as no logo.
				if (Api != null && Api.Settings != null && m_logourl != null && m_logourl != "")
				{
					return Api.Settings.UrlPrefix + Api.Settings.ServerUrl + "/websites/WebServer/" + m_logourl;
				}

				return "";
			}
			set
			{
				m_logourl = value;
			}
		}
		internal string FatLogoUrl
		{
			get
			{
				if (Api != null && Api.Settings != null && m_fatlogourl != null && m_fatlogourl != "")
				{
					return Api.Settings.UrlPrefix + Api.Settings.ServerUrl + "/websites/WebServer/" + m_fatlogourl;
				}

				return "";
			}
			set
			{
				m_fatlogourl = value;
			}
		}

		/// <summary>
		/// Polling is required when there is no API or the push token is empty or the "old" marker;
		/// any other token value, null included, means push is relied on.
		/// </summary>
		public bool NeedsPolling()
		{
			if (Api == null || Api.PushToken == "" || Api.PushToken == "old")
				return true;

			return false;
		}



		/// <summary>
		/// Only WartungsBox projects take the identifier; for them a changed value is stored on the
		/// instance and in UserSettings, then all projects are saved through
		/// Iras.Instance.SaveProjects. Other types ignore the call.
		/// </summary>
		public void SetIdentifier(string _mac)
		{

			if (ProjectType == ProjectType_e.WartungsBox)
			{
				if (BoxIdentifier != _mac)
				{
					BoxIdentifier = _mac;
					UserSettings.BoxIdentifier = _mac;
					Iras.Instance.SaveProjects();
				}
			}



		}

		bool m_loginIncorrect = false;
		internal bool LoginIncorrect { get { return m_loginIncorrect; } set { if (m_loginIncorrect != value) { m_loginIncorrect = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoginIncorrect")); } } }





		ProjectType_e m_projectType = ProjectType_e.Undef;
		/// <summary>
		/// The setter also derives ShowFocusOnNotification, which is false only for
		/// WartungsBoxProj, so assigning the type overwrites any earlier value of that flag.
		/// </summary>
		internal ProjectType_e ProjectType {

			get { return m_projectType; }
			set
			{

				m_projectType = value;
				ShowFocusOnNotification = m_projectType != ProjectType_e.WartungsBoxProj;
			}
		}



		bool m_showFocusOnNotification = true;
		public bool ShowFocusOnNotification { get { return m_showFocusOnNotification; } set { if (m_showFocusOnNotification != value) { m_showFocusOnNotification = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowFocusOnNotification")); } } }


		string _projectName;

		/// <summary>
		/// A null or empty name falls back to UserSettings.ServerUrl, or to "no project name" when
		/// there are no settings or no URL. The event names "Text" because Text returns this value.
		/// </summary>
		internal string ProjectName { get { return _projectName; }

			set
			{
				if (_projectName != value)
				{
					if (string.IsNullOrEmpty(value))
					{
						if (UserSettings == null || string.IsNullOrEmpty(UserSettings.ServerUrl))
						{
							_projectName = "no project name";
						}
						else
						{
							_projectName = UserSettings.ServerUrl;
						}
					}
					else
					{
						_projectName = value;
					}




					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Text"));
				}
			}
		}
		internal WebApi WebAccess { get; private set; }
		internal ServerBoxApi Api { get; private set;}
		internal AlarmModel AlarmModel { get; private set; }
		internal FbfModel FbfModel { get; private set; }
		internal FatModel FatModel { get; private set; }
		internal ServerBoxApiSettings ServerBoxSettings{get; private set;}

		/// <summary>
		/// The persisted record behind this project; ApplyLoginData, UpdateWBName, SetIdentifier
		/// and FocusOnAlarm write into it.
		/// </summary>
		public IrasProjectUserSettingsWB UserSettings { get; private set; }


		internal long LastUpdate { get; private set; }
		internal bool IsUpdating { get; private set; }




		/// <summary>
		/// Joins user name, password and server URL into one string, so it changes whenever any
		/// credential changes.
		/// </summary>
		internal string UniqueUrl
		{
			get
			{
				return UserSettings.UserName + ":" + UserSettings.Password + "@" + UserSettings.ServerUrl;
			}
		}

		internal bool IsFatVisible
		{
			get
			{

				if (Api == null) return false;
				// Visible when the API reports FAT as readable or the license table has "1" under
				// "FAT"/"r".
				return Api.FatIsReadable || Api._Lizenzeinfo["FAT"]["r"] == "1";
			}
		}

		internal bool IsFbfVisible
		{
			get
			{
				// Without a model or its config the FBF view counts as visible, which is also the
				// case for projects built without models.
				if (FbfModel == null || FbfModel.Config == null) return true;
				return Api != null && (FbfModel.Config.active == 1 || Api._Lizenzeinfo["FBF"]["r"] == "1");
			}
		}


		public DateTime CreateDateTime { get; set; }
		

		/// <summary>
		/// Order matters: UserSettings must be set before the ProjectName fallback reads it,
		/// ServerBoxSettings before the Api is built from it, and the Api before the FBF and FAT
		/// models that take it and before UpdateMember, which queries it.
		/// </summary>
		void init(IrasProjectUserSettingsWB settings,bool _useModels, bool _isEmpty)
		{
			IsEmpty = _isEmpty;
			CreateDateTime = DateTime.Now;

			// A null record is replaced by default settings, and the name is preset to "Empty"
			// before the settings name is consulted.
			if (settings == null)
			{
				settings = new IrasProjectUserSettingsWB();
				ProjectName = "Empty";
			}


			UserSettings = settings;
			// Name aus Settings benutzen falls nicht aus Login gelesen
			if ((ProjectName == null || ProjectName == "") && settings.ProjectName != "")
				ProjectName = settings.ProjectName;
			else if (ProjectName == null)
				ProjectName = "";


			BoxIdentifier = settings.BoxIdentifier;
			//aus projekt settings erstelen
			ServerBoxSettings = new ServerBoxApiSettings(settings.ServerUrl, settings.UserName, settings.Password, settings.Os, settings.IsHttpsEnabled, settings.WBProject, (ProjectType_e)settings.ProjectType,settings.UniqueID,settings.PartentUniqueID);
			// Cast from the stored int, so the numbers in ProjectType_e must match what the
			// database holds.
			ProjectType = (ProjectType_e)settings.ProjectType;

			OrderVal1 = settings.OrderVal1;
			OrderVal2 = settings.OrderVal2;


			PollWhenNotSelected = settings.PollWhenNotSelected;


			WebAccess = new WebApi(this);
			// The _isEmpty flag is handed to the API, marking a project that has no real
			// connection.
			Api = new ServerBoxApi(ServerBoxSettings, this,_isEmpty);


			// Without models AlarmModel stays null, so GetStateString returns "" and OpenAddDoc
			// does nothing.
			if (_useModels)
			{
				AlarmModel = new AlarmModel(this);
				FbfModel = new FbfModel(Api);
				FatModel = new FatModel(Api);
			}

			HistorySettings = new FilterSettings();
			RevisionSettings = new FilterSettings();

			// Iras.Instance is registered as consumer of new events; each construction, the shared
			// Empty project included, adds one registration.
			Api.AddNewEventsReceivedConsumer(Iras.Instance);

			// Sets the indicator and layout flags once; afterwards only GreenOn follows the API on
			// its own, through the handler subscribed next.
			UpdateMember();
			Api.PropertyChanged += Api_PropertyChanged;
		}


		/// <summary>
		/// Builds a normal project with models and a real connection.
		/// </summary>
		internal IrasProject(IrasProjectUserSettingsWB settings):this(settings,true)
		{
			
		}


		 /// <summary>
		 /// Overwritten in init from the settings record.
		 /// </summary>
		 bool m_pollWhenNotSelected = true;
		internal IrasProject(IrasProjectUserSettingsWB settings, bool _useModels,bool _isEmpty=false)
		{
			init(settings, _useModels, _isEmpty);
		}

		/// <summary>
		/// Ignores null, empty or unchanged names (compared with the stored settings name);
		/// otherwise renames and persists only this project's record.
		/// </summary>
		internal void UpdateWBName(string _name)
		{
			if (_name != null && _name != "" && UserSettings.ProjectName != _name)
			{

				ProjectName = _name;
				UserSettings.ProjectName = _name;
				Database.UpdateProject(UserSettings);



			}
		}

		/// <summary>
		/// Version keys missing from the reply keep their earlier values, while a missing Logo or
		/// FatLogo key clears the stored logo ID, URL and property.
		/// </summary>
		internal void ApplyLoginData(Dictionary<string, string> projectValues)
		{
			if (projectValues.ContainsKey("ComServerVersion"))
			{
				ComServerVersion = projectValues["ComServerVersion"];
			}

			if (projectValues.ContainsKey("WebVersion"))
			{
				WebVersion = projectValues["WebVersion"];
			}
			if (projectValues.ContainsKey("DBVersion"))
			{
				DBVersion = projectValues["DBVersion"];
			}
			if (projectValues.ContainsKey("ConfigVersion"))
			{
				ConfigVersion = projectValues["ConfigVersion"];
			}

			if (projectValues.ContainsKey("Logo"))
			{
				LogoData logodat = Json.ConvertAndValidate<LogoData>(projectValues["Logo"]);
				// A new logo version deletes the cached "Logo" file for the current BoxIdentifier,
				// which is still the value from before this reply because the identifier is
				// updated further down.
				if (logodat.version != UserSettings.BoxLogoID) {

					Systemtools.ConsoleWriteLine("logodat.version != UserSettings.BoxLogoID Delete Logo");
					Database.RemoveFile("Logo", BoxIdentifier);
				}
				UserSettings.BoxLogoID = logodat.version;
				UserSettings.BoxLogoUrl = logodat.url;
				LogoUrl = UserSettings.BoxLogoUrl;
			}
			else
			{
				UserSettings.BoxLogoID = 0;
				UserSettings.BoxLogoUrl = "";
				LogoUrl = "";
			}

			if (projectValues.ContainsKey("FatLogo"))
			{
				LogoData logodat = Json.ConvertAndValidate<LogoData>(projectValues["FatLogo"]);
				if (logodat.version != UserSettings.FatLogoID)
				{
					// Same as for the box logo, but with the "LogoFAT" cache entry.
					Database.RemoveFile("LogoFAT", BoxIdentifier);
				}
				UserSettings.FatLogoID = logodat.version;
				UserSettings.FatLogoUrl = logodat.url;
				FatLogoUrl = UserSettings.FatLogoUrl;
			}
			else
			{
				UserSettings.FatLogoID = 0;
				UserSettings.FatLogoUrl = "";
				FatLogoUrl = "";
			}

			if (projectValues.ContainsKey("BoxIdentifier"))
				BoxIdentifier = projectValues["BoxIdentifier"];

			if (projectValues.ContainsKey("ProjectName"))
				ProjectName = projectValues["ProjectName"];


			UserSettings.ProjectName = ProjectName;
			UserSettings.BoxIdentifier = BoxIdentifier;

			Database.UpdateProject(UserSettings);
		}


		/// <summary>
		/// Marks the start of a refresh and stamps it in ticks (100 ns units); FinishUpdate only
		/// clears the flag, so LastUpdate keeps the start time.
		/// </summary>
		public void StartUpdate()
		{
			IsUpdating = true;
			LastUpdate = DateTime.Now.Ticks;
		}
		public void FinishUpdate()
		{
			IsUpdating = false;
		}

		/// <summary>
		/// Exceptions from the API work are written to the console and swallowed, so the awaiting
		/// caller always completes normally.
		/// </summary>
		internal async Task DoWork()
		{
			try
			{
				await Api.DoWork();
			}
			catch (Exception ex)
			{
				Systemtools.ConsoleWriteLine("Apidowork exception -> " + ex.ToString());
			}
		}

		public override string ToString()
		{
			// For a WartungsBoxProj whose name fell back to the server URL, the WBProjID is
			// appended in brackets, so entries sharing a URL show different text.
			if (ProjectName == UserSettings.ServerUrl && ProjectType == ProjectType_e.WartungsBoxProj)
			{

				return ProjectName + " [" + UserSettings.WBProjID.ToString() + "]";
			}

			return ProjectName;
		}



		/// <summary>
		/// Requires alarm models and an event carrying both a document name list and a document
		/// list. The name the user picks is looked up by position in AddDocuments, so both lists
		/// must be in the same order; cancelling returns a value not in the list and nothing opens.
		/// </summary>
		public async Task OpenAddDoc(EventInfoDetail _ev)
		{


			if (AlarmModel != null)
				if (_ev != null)
					if (_ev.AddDocumentsStringList != null && _ev.AddDocumentsStringList.Count > 0)
						if (_ev.AddDocuments != null && _ev.AddDocuments.Count > 0)
						{
							List<string> exporttypes = _ev.AddDocumentsStringList;

							string selectedFormat = await IRASMainPage.Instance.DisplayActionSheet("Öffne", "Cancel", null, exporttypes.ToArray());
							if (exporttypes.Contains(selectedFormat))
							{
								int index = exporttypes.IndexOf(selectedFormat);

								await Systemtools.OpenFileAsync(Api.GetFileUrlForID(_ev.MediaKey, _ev.AddDocuments[index].DocID.ToString()), _ev.MediaKey, _ev.AddDocuments[index].DocName.ToString(), _ev.AddDocuments[index].MimeType.ToString(), this);


							}
						}

		}
		/// <summary>
		/// The user picks an export option by name, and its position indexes
		/// Api.ExportoptionsRevision. "Checkliste" exports get their URL directly with an empty
		/// filter; other types may ask for a filter and then for one signature per signer before
		/// the URL is built.
		/// </summary>
		public async void ExportRevisionDoc(int _revid)
		{
			List<string> exporttypes = Download.getExportOptionItems(Api.ExportoptionsRevision);

			string selectedFormat = await IRASMainPage.Instance.DisplayActionSheet(Txt.Get(ZenteRen.Text.ExportiereRevDoc), Txt.Get(ZenteRen.Text.Abbrechen), null, exporttypes.ToArray());
			int index = exporttypes.IndexOf(selectedFormat);
			if (index >= 0)
			{
				string url = "";
				List<SignData> signs = new List<SignData>();

				if (Api.ExportoptionsRevision[index].type == "Checkliste")
				{
					url = Api.GetRevisionExportURL(Api.ExportoptionsRevision[index].type, new ExportFilter(), _revid);
				}
				else
				{


					ExportFilter filter = new ExportFilter();
					FilterPopup fp = new FilterPopup(filter);

					// Stays true when no filter dialog is shown, so exports without filter go
					// straight to signing.
					bool dialogok_or_nofilter = true;
					//filter einstellen?
					if (Api.Settings.ProjectType != ProjectType_e.ServerBox && Api.ExportoptionsRevision[index].filter)
					{
						await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(fp);
						await fp.WaitForDialog();

						//wenn fehlteile oder abbruch
						if (fp.Result != DialogResult_e.Success)
							dialogok_or_nofilter = false;
					}


					if (dialogok_or_nofilter)
					{
						bool allsuccess = true;
						// Only Abort stops the loop; any other popup result still adds that
						// popup's SignResult.
						for (int count = 0; count < Api.ExportoptionsRevision[index].Signers.Count; count++)
						{


							SignPopupExport sp = new SignPopupExport(Api.ExportoptionsRevision[index].Signers[count]);

							await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(sp);
							await sp.WaitForDialog();

							//wenn fehlteile oder abbruch
							if (sp.Result == DialogResult_e.Abort)
							{
								allsuccess = false;
								break;
							}

							signs.Add(sp.SignResult);

						}

						if (allsuccess)
						{
							// The format sent to the server is the option's extension in upper
							// case.
							url = Api.GetRevisionExportURL(Api.ExportoptionsRevision[index].extension.ToUpper(), filter, _revid);




						}


					}


				}


				string filename = Txt.Get(ZenteRen.Text.ExportRevisionFilePrefix) + DateTime.Now.ToString("yyyy_MM_dd_HHmmss") + "." + Api.ExportoptionsRevision[index].extension;
				// Boxes with the Checklist feature use the general export prefix plus the option's
				// own prefix instead of the revision prefix.
				if (Api.BoxFeatures.Checklist)
					filename = Txt.Get(ZenteRen.Text.ExportFilePrefix) + Api.ExportoptionsRevision[index].prefix + "_" + DateTime.Now.ToString("yyyy_MM_dd_HHmmss") + "." + Api.ExportoptionsRevision[index].extension;


				Download.downloadExport(url, filename, Api.ExportoptionsRevision[index].mime, this,signs);



			}

		}

		/// <summary>
		/// Events are grouped by layer number, and the smallest layer present counts as the alarm
		/// layer: with layers 1 and 3 present, only layer 1 decides.
		/// </summary>
		internal bool IsAlarm
		{
			get
			{
				var events = Api.GetCurrentEvents();

				if (events.Keys.Count > 0)
				{
					int smallestLayer = events.Keys.Min();

					if (events[smallestLayer].Count > 0)
						return true;

				}


				return false;
			}
		}
		internal bool IsOtherEvent
		{
			get
			{
				var events = Api.GetCurrentEvents();

				if (events.Keys.Count > 0)
				{
					int smallestLayer = events.Keys.Min();
					// Counts every non-empty layer below LAYER_OVERVIEW other than the smallest
					// one: with layers 1 and 2 both below it, entries in layer 2 make this true.
					foreach (int i in events.Keys.Where(x =>  x < Constants.LAYER_OVERVIEW && x != smallestLayer).ToList())
					{
						if (events[i].Count > 0)
							return true;
					}
				}

				return false;
			}
		}



		internal bool PollWhenNotSelected

		{
			get { return m_pollWhenNotSelected; }
			// A plain store with no change notification; init fills it from the settings record.
			set
			{
				m_pollWhenNotSelected = value;

				
			}
		}





		internal bool IsConnected { get { return Api != null && Api.IsConnected; } }

		static IrasProject _empty;

		/// <summary>
		/// Lazily creates one shared placeholder project, marked empty and with models, named
		/// "Empty"; it is built on the first read and reused afterwards.
		/// </summary>
		internal static IrasProject Empty
		{
			get
			{
				if (_empty == null)
				{
					IrasProjectUserSettingsWB set = new IrasProjectUserSettingsWB();
					set.ProjectName = "Empty";
					_empty = new IrasProject(set, true, true);
				}
				return _empty;
			}
		}

		/// <summary>
		/// Produces "Name: count " for each alarm tab except history and revision, or "" when there
		/// are no models.
		/// </summary>
		internal string GetStateString()
		{
			if (AlarmModel != null)
			{
				StringBuilder sb = new StringBuilder();
				foreach (int key in AlarmModel.Tabs.Keys)
				{
					LayerObject lo = AlarmModel.Tabs[key];

					if(key == Constants.LAYER_HISTORY || key == Constants.LAYER_REVISION)
					{ }
					else
					sb.Append(lo.Name + ": " + lo.Objects.Count.ToString() + " ");
				}

				return sb.ToString();
			}

			return string.Empty;
		}


		public bool IsHeader { get; set; }




		public string ServerAddr { get; set; }

		public virtual bool IsSelected { get; set; }

		public virtual bool HasChilds { get; set; }

		public bool CanHaveChilds { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// Recomputes the indicators from the API's current state; each setter notifies only on an
		/// actual change. Assigning FocusOnAlarm from NotificationJump writes the same value back,
		/// which its setter ignores. IsHeader is true for the three box types but not for
		/// WartungsBoxProj.
		/// </summary>
		public void UpdateMember()
		{
			RedOn=IsAlarm;
			YellowOn= IsOtherEvent;
			GreenOn = IsConnected;

			FocusOnAlarm = UserSettings.NotificationJump;

			IsHeader = ((ProjectType == ProjectType_e.WartungsBox) || (ProjectType == ProjectType_e.ServerBox) || (ProjectType == ProjectType_e.IrasPlus));
			ServerAddr = ServerBoxSettings.ServerUrl;

			CanHaveChilds = ProjectType == ProjectType_e.WartungsBox;

		}

		/// <summary>
		/// Only connection changes are forwarded; red and yellow refresh only when UpdateMember
		/// runs again.
		/// </summary>
		private void Api_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsConnected")
			{
				GreenOn = IsConnected;
			}
		}

		public string Text { get { return ProjectName; } }

		bool m_redOn=false;
		/// <summary>
		/// Notifies "RedImg" rather than "RedOn", so bindings on the image reload; the same pattern
		/// holds for yellow and green.
		/// </summary>
		public bool RedOn
		{
			get { return m_redOn; }
			set
			{
				if (m_redOn != value)
				{
					m_redOn = value;
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("RedImg"));
				}
			}
		}
		bool m_yellowOn = false;
		public bool YellowOn
		{
			get { return m_yellowOn; }
			set
			{
				if (m_yellowOn != value)
				{
					m_yellowOn = value;
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("YellowImg"));
				}
			}
		}
		bool m_greenOn = false;
		public bool GreenOn
		{
			get { return m_greenOn; }
			set
			{
				if (m_greenOn != value)
				{
					m_greenOn = value;
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("GreenImg"));
				}
			}
		}

		bool m_isActiveWbProj = false;
		/// <summary>
		/// Raises "GreenImg" because GreenImg checks this flag first for WartungsBoxProj.
		/// </summary>
		internal bool IsActiveWbProj
		{
			get { return m_isActiveWbProj; }
			set
			{
				if (m_isActiveWbProj != value)
				{
					m_isActiveWbProj = value;
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("GreenImg"));
				}
			}
		}

		bool m_focusOnAlarm = true;

		/// <summary>
		/// A change is copied into UserSettings.NotificationJump and announced.
		/// </summary>
		public bool FocusOnAlarm
		{
			get { return m_focusOnAlarm; }
			set
			{
				if (value != m_focusOnAlarm)
				{
					m_focusOnAlarm = value;
					UserSettings.NotificationJump = m_focusOnAlarm;
                  
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FocusOnAlarm"));
				}
			}
		}

		bool m_isShown = false;
		/// <summary>
		/// Always stores the value, but announces ExpandstateImg only for header rows with
		/// children, since only those show an open or closed icon.
		/// </summary>
		public bool IsShown
		{
			get { return m_isShown; }
			set
			{
				m_isShown = value;

				if (IsHeader && HasChilds)
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ExpandstateImg"));
			}
		}

		public ImageSource ExpandstateImg
		{
			get {

				if (ProjectType == ProjectType_e.WartungsBox)
				{
						if (IsShown)
							return App.GetResourceIMG("wartungsbox_klein.png");
						return App.GetResourceIMG("wartungsbox_zu_klein.png");
				}
				if (ProjectType == ProjectType_e.ServerBox)
					return App.GetResourceIMG("serverbox.png");

				if (ProjectType == ProjectType_e.IrasPlus)
					return App.GetResourceIMG("nexcom_3D.png");

				return App.GetResourceIMG("alltransp.png");




			}
		}



		public Color ExpandstateBGColor
		{
			get
			{
				if (ProjectType == ProjectType_e.WartungsBox)
				{
					return _backgroundColor;
				}

				return IrasColors.Transparent;

			}
		}



		Color _backgroundColor = IrasColors.ProjectMenuItemBack;

		public Color BackgroundColor
		{
			get { return _backgroundColor; }
			set
			{
				_backgroundColor = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BackgroundColor"));
			}
		}

		/// <summary>
		/// Highlight wins; otherwise WartungsBoxProj rows get their own background and every other
		/// type the default.
		/// </summary>
		public void SetSelected(bool isSelected)
		{
			if (isSelected)
				BackgroundColor = IrasColors.ProjectMenuItemBackHighlight;
			else
		if (ProjectType == ProjectType_e.WartungsBoxProj)
				BackgroundColor = IrasColors.ProjectMenuItemBackWBProj;
			else
			BackgroundColor = IrasColors.ProjectMenuItemBack;
		}

		public ImageSource RedImg
		{
			get
			{
				if(RedOn)
					return App.GetResourceIMG("red_on_neu.png");
				else
					return App.GetResourceIMG("red_off_neu.png");
			}
		}

		public ImageSource YellowImg
		{
			get
			{
				if (YellowOn)
					return App.GetResourceIMG("yellow_on_neu.png");
				else
					return App.GetResourceIMG("yellow_off_neu.png");
			}
		}
		/// <summary>
		/// For WartungsBoxProj an active project shows "connect" regardless of connection state;
		/// otherwise the connection picks between transfer and disconnect icons.
		/// </summary>
		public ImageSource GreenImg
		{
			get
			{
				if (ProjectType == ProjectType_e.WartungsBoxProj)
				{
					if (IsActiveWbProj)
						return App.GetResourceIMG("connect.png");

					if (GreenOn)
						return App.GetResourceIMG("data_transfer.png");
					else
						return App.GetResourceIMG("disconnect.png");
				}
				else
				{
					if (GreenOn)
						return App.GetResourceIMG("green_on_neu.png");
					else
						return App.GetResourceIMG("green_off_neu.png");

				}
			}
		}

		/// <summary>
		/// Values are stored as ints in the settings record; Undef (255) is the default for new
		/// records.
		/// </summary>
		public enum ProjectType_e { ServerBox=0, WartungsBox = 1, WartungsBoxProj = 2, IrasPlus = 3, Undef=255 }


		public class FilterSettings
		{
			internal bool Dateused { get; set; }
			internal bool Layerused { get; set; }
			internal bool Objectused { get; set; }
			internal DateTime From { get; set; }
			internal DateTime To { get; set; }
			internal List<LevelFilter> Layerfilter { get; set; }
			internal string FilterText { get; set; }

			/// <summary>
			/// The default range runs from the fixed start to 23:59:59 of the day the filter was
			/// created, so a long-lived instance does not extend to later days.
			/// </summary>
			public FilterSettings()
			{

				From = new DateTime(2013, 1, 1, 0, 0, 0);
				To = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
				Layerfilter = new List<LevelFilter>();
			}

			/// <summary>
			/// Copies only the parts flagged as used; Objectused and FilterText are not carried
			/// over. The level list is assigned, not copied, so later edits to Layerfilter also
			/// change the returned filter.
			/// </summary>
			public ExportFilter GetExportFilter()
			{
				ExportFilter filter = new ExportFilter();

				if (Dateused)
				{
					filter.TimeArea.From = From.ToString("yyyy-MM-dd HH:mm:ss");
					filter.TimeArea.To = To.ToString("yyyy-MM-dd HH:mm:ss");
				}

				if (Layerused)
				{
					filter.Levels = this.Layerfilter;
				}

				return filter;
			}
		}

	}
}
