/*
 * Handles taps, camera display, search and project switching for the event content view. Most tap
 * handlers first call RestartCountdown on the alarm model and then act on its SelectedEvent.
 * setProject detaches this view from the previous project's models and listeners, then attaches it
 * to the new one, resolving a WartungsBox to its active child project. Camera taps switch between
 * the route card image and one of three camera modes, chosen by the form of CamLink. PerformLayout
 * must run before setProject, because setProject passes the project on to the child views that
 * PerformLayout creates.
 */
namespace XamarinTest
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using ZenteRen;
	using System.ComponentModel;
	using System.Linq;
	using ZenteRen.IrasBasicCommon.Utility;
	using System.Diagnostics;
	using Plugin.Settings;
	using Plugin.Settings.Abstractions;
	using XamarinTest.Controls;
	using static ZenteRen.IrasProject;
	using ZenteRen.Api;
	using static Xamarin.Forms.Device;
	using SkiaSharp;


	internal partial class Content_Event : StackLayout, IAlarmModelView, ICachedMediaFileProgessListener, IActiveWBProjChanged
	{
		#region Dataobjects
		/// <summary>
		/// Events has no initializer, so it is 0. GeneratedDocs is 5000, and each member after it
		/// without an initializer counts up from there: Fat 5001, Fbf 5002, Alert 5003, Files 5004.
		/// </summary>
		public enum ContentMode_e
		{
			Events,
			History = Constants.LAYER_HISTORY,
			Revision = Constants.LAYER_REVISION,
			DetectorPollution = Constants.LAYER_DETECTOR_POLLUTION,
			GeneratedDocs = 5000,
			Fat,
			Fbf,
			Alert,
			Files,
			FatView = Constants.LAYER_FAT,
			FbfView = Constants.LAYER_FBF
		}
		#endregion
		#region Controls

		/// <summary>
		/// "Einschalten" maps to command 0x02 and "Abschalten" to 0x01. Cancelling the sheet leaves
		/// befehl at 0, so no command is sent.
		/// </summary>
		private async void TapFingerGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			Byte befehl = 0;
			List<string> options = new List<string>() { "Einschalten", "Abschalten" };
			string action = await IRASMainPage.Instance.DisplayActionSheet("Bedienen",Txt.Get(Text.Abbrechen), null, options.ToArray());

			if (options.Contains(action))
			{
				switch (options.IndexOf(action))
				{
					case 0:
						befehl = 0x02;
						break;
					case 1:
						befehl = 0x01;
						break;
				}
			}

			//check Meldergruppe nicht einzuschalten weil vorhanden

			List<EventInfo> eventList = null;

			// Finds the first layer whose association codes include the Abschaltung event type.
			// Its ungrouped events are checked below so that switching on can be blocked.
			EventLayer layer = m_irasproject.AlarmModel.Layers.Where(x => x.AssoCodes.Contains((int)EventType.Abschaltung)).FirstOrDefault();

			if (layer != null && m_irasproject.AlarmModel.Tabs.ContainsKey(layer.LayerId))
			{
				eventList = m_irasproject.AlarmModel.Tabs[layer.LayerId].UnGroupedEvents.Items;
			}

			if (eventList != null)
			{

				EventInfoDetail currentevent = m_irasproject.AlarmModel.SelectedEvent;
				int eventct = 0;

				// A Melder of 0 means the selection is a whole group, so matching uses BMZ and
				// Gruppe only. Otherwise matching also requires the same detector.
				if (currentevent.Melder != 0)
				{
					eventct = eventList.Count(ev => (ev.BMZ == currentevent.BMZ && ev.Gruppe == currentevent.Gruppe && ev.Melder == currentevent.Melder));

				}
				else
				{
					eventct = eventList.Count(ev => (ev.BMZ == currentevent.BMZ && ev.Gruppe == currentevent.Gruppe));
				}

				// Only switching on is blocked. Switching off goes ahead even when matching events
				// exist.
				if (befehl == 0x02 && eventct > 0)
				{
					await IRASMainPage.Instance.DisplayAlert(
						Txt.Get(Text.Achtung),
						"Ein Melder oder eine Gruppe im Zustand Abschaltungsfeuer blockiert das Einschalten.",
						Txt.Get(Text.Ok));
					return;
				}
			}

			if (befehl != 0)
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();

				// The values are zero-padded. For example, BMZ 3 becomes "03", Gruppe 42 becomes
				// "00000042", and Typ 0x1A becomes "001A". Command 0x02 is sent as "02".
				parameters.Add("BMZ", String.Format("{0:00}", m_irasproject.AlarmModel.SelectedEvent.BMZ));
				parameters.Add("Group", String.Format("{0:00000000}", m_irasproject.AlarmModel.SelectedEvent.Gruppe));
				parameters.Add("Detector", String.Format("{0:00}", m_irasproject.AlarmModel.SelectedEvent.Melder));
				parameters.Add("Type", String.Format("{0:X4}", (UInt16)m_irasproject.AlarmModel.SelectedEvent.Typ));

				m_irasproject.AlarmModel.RestartCountdown();
				bool sent = await m_irasproject.Api.ExecuteCommand("C01", String.Format("{0:X2}", befehl), parameters);
				await IRASMainPage.Instance.DisplayAlert(
					Txt.Get(Text.Achtung),
					sent ? "Befehl gesendet." : "Befehl nicht ausgeführt.",
					Txt.Get(Text.Ok));
			}
		}

		private async void TapPrintGestureRecognizer_Tapped(object sender, EventArgs e)
		{

			if (await IRASMainPage.Instance.DisplayAlert("Laufkarte drucken?", "Soll die Laufkarte gedruckt werden?", Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonAbbrechen)))
			{
				m_irasproject.Api.PrintRouteCard(m_irasproject.AlarmModel.SelectedEvent.MediaKey);
			}
		}

		private void Mpageclick_Tapped(object sender, EventArgs e)
		{

			// Writes the group count to the console and then forces the shown groups to refresh.
			Console.Write(m_overviewlistsource.ShownGruppen.Count);
			m_overviewlistsource.ShownGruppen.ForceUpdate();
		}

		private void TapLastGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// Each paging tap restarts the countdown before moving through the overview list.
			m_irasproject.AlarmModel.RestartCountdown();
			m_overviewlistsource.ShowLast();
		}

		private void TapFirstGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			m_irasproject.AlarmModel.RestartCountdown();
			m_overviewlistsource.ShowFirst();
		}

		private void TapNextGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			m_irasproject.AlarmModel.RestartCountdown();
			m_overviewlistsource.ShowNext();
		}

		private void TapPrevGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			m_irasproject.AlarmModel.RestartCountdown();
			m_overviewlistsource.ShowPrev();
		}

		private void M_webcamwebview_Navigating(object sender, WebNavigatingEventArgs e)
		{
			Systemtools.ConsoleWriteLine("Navto: " + e.Url);
		}

		private async void M_webcamwebview_Navigated(object sender, WebNavigatedEventArgs e)
		{
			await Task.Delay(1);
		}

		private void M_webcamwebview_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		private async void TapDocsGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			if (m_irasproject != null && m_irasproject.AlarmModel != null && m_irasproject.AlarmModel.SelectedEvent != null)
			{
				await m_irasproject.OpenAddDoc(m_irasproject.AlarmModel.SelectedEvent);
			}
		}

		/// <summary>
		/// Activates the current tab once, then restarts the countdown every second while the
		/// webcam is shown. The token is checked only after each delay, so one more restart can
		/// happen after Cancel.
		/// </summary>
		private async void WebCamModelReset(CancellationToken _token)
		{
			m_irasproject.AlarmModel.ActivateTab(m_irasproject.AlarmModel.CurrentTab, true);

			while (!_token.IsCancellationRequested)
			{
				await Task.Delay(1000);
				m_irasproject.AlarmModel.RestartCountdown();
			}
		}

		private async void TapCamGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			if (m_irasproject != null && m_irasproject.AlarmModel != null && m_irasproject.AlarmModel.SelectedEvent != null)
			{
				string regpatstart = @"(^[0-9]+-|^)[0-9]+($|(M|A)[0-9]+$)";
				RegexOptions regoptions = RegexOptions.IgnoreCase | RegexOptions.Compiled;

				if (Regex.Matches(m_irasproject.AlarmModel.SelectedEvent.CamLink, regpatstart, regoptions).Count > 0)
				{
					// A non-empty MapKey marks an active webcam stream. Tapping again stops it:
					// the image returns to static mode, the reset loop is cancelled, and the route
					// card is shown again.
					if (m_imageview.MapKey != "")
					{
						m_imageview.MapKey = "";
						m_imageview.SetMode(Controls.SkiaImage.Mode_e.StaticImg);
						m_webcamtokensource?.Cancel();
						ShowRouteCardImg();
					}
					else
					{
						m_irasproject.Api.GetBoxCamUrl(m_irasproject.AlarmModel.SelectedEvent.CamLink);
						m_imageview.IsVisible = true;
						m_imageview.SetMode(Controls.SkiaImage.Mode_e.DynamicImg);
						m_imageview.StartWebCamDownload(m_irasproject, m_irasproject.AlarmModel.SelectedEvent.CamLink);
						//hier reset starten

						m_webcamtokensource = new CancellationTokenSource();
						// Not awaited; the loop runs until m_webcamtokensource is cancelled.
						WebCamModelReset(m_webcamtokensource.Token);
					}

				}
				else if (m_irasproject.AlarmModel.IsCamLinkDirectPicture == true)
				{
					if (IsShowingCameraImage == true)
					{
						IsShowingCameraImage = false;
						ShowRouteCardImg();
					}
					else
					{
						StartCamPolling(m_irasproject.AlarmModel.SelectedEvent.CamLink);

					}

				}
				else
				{
					Uri url = null;
					try
					{
						url = new Uri(m_irasproject.AlarmModel.SelectedEvent.CamLink);
					}
					catch (UriFormatException)
					{
						try
						{
							url = new Uri("http://" + m_irasproject.AlarmModel.SelectedEvent.CamLink);
						}
						catch (Exception) { }

					}
					if (url != null)
					{
						Device.OpenUri(url);
					}

				}
			}
		}

		private bool IsShowingCameraImage
		{
			get { return _isShowingCamaeraImage; }
			set
			{
				// Equal assignments return early; otherwise the value is just stored.
				if (_isShowingCamaeraImage == value)
					return;
				_isShowingCamaeraImage = value;
			}
		}

		/// <summary>
		/// Downloads the still image repeatedly until IsShowingCameraImage is cleared or another
		/// call replaces _currentCam. A second call while polling is already running returns at
		/// once.
		/// </summary>
		private async void StartCamPolling(string _cam)
		{
			if (IsShowingCameraImage)
				return;

			m_imageview.IsBusy = true;
			IsShowingCameraImage = true;

			Stopwatch throttle = new Stopwatch();

			// Storing the camera here ends an earlier loop: its while condition fails as soon as
			// _currentCam names a different link.
			_currentCam = _cam;
			while (IsShowingCameraImage && _currentCam == _cam)
			{
				try
				{
					throttle.Start();
					Byte[] pic = null;
					try
					{

						// Download errors are swallowed, which leaves pic null, so the frame is
						// skipped and polling continues.
						pic = await m_irasproject.WebAccess.DownloadFileAsync(_cam, 9000);
					}
					catch
					{ }
					throttle.Stop();
					throttle.Reset();

					// Restarted on every round, whether or not a frame arrived, so the countdown
					// does not expire while the camera is shown.
					m_irasproject.AlarmModel.RestartCountdown();

					// Rechecked after the await, because the user may have stopped polling or
					// switched cameras while the download ran.
					if (pic != null && _currentCam == _cam && IsShowingCameraImage)
					{
						try
						{
							m_imageview.SetStaticImage(pic);

						}
						catch
						{ }
					}

					if (throttle.ElapsedMilliseconds < 30)
					{
						await Task.Delay(200);
					}
					pic = null;

				}
				catch (Exception e)
				{
					Systemtools.ConsoleWriteLine("Cam exception = " + e);

				}
			}
		}

		private async void TapRouteCardGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// Does nothing while a load is in progress or a webcam stream is active (MapKey
			// non-empty). The finally block clears the busy flag even if opening fails.
			if (m_imageview.IsBusy == false && m_imageview.MapKey == "")
			{
				try
				{
					m_imageview.IsBusy = true;
					await m_irasproject.AlarmModel.OpenDocument(m_irasproject.AlarmModel.SelectedEvent);
				}
				catch { }
				finally
				{
					m_imageview.IsBusy = false;
				}
			}
		}

		#endregion

		/// <summary>
		/// Rewiring happens only when the project changes or the current one is empty. In that case
		/// the old project loses this view as listener and stops its history, pollution, FBF and
		/// revision activity. m_irasproject must already hold a project here, because its members
		/// are read before being replaced.
		/// </summary>
		internal void setProject(IrasProject _proj, bool _wbprojchanged = false)
		{
			if (m_irasproject != _proj || m_irasproject.IsEmpty == true)
			{
				Systemtools.ConsoleWriteLine("setze proj = (" + _proj.ToString() + ") listener für proj (" + m_irasproject.ToString() + ")" +
					(m_irasproject.Api.WBProjChangedListener != null ? m_irasproject.Api.WBProjChangedListener.ToString() : "null")); ;
				m_irasproject.AlarmModel.AlarmModelView = null;
				m_irasproject.AlarmModel.CachedMediaFileProgessListener = null;
				m_irasproject.Api.WBProjChangedListener = null;
				m_irasproject.AlarmModel.PollHistory(false);
				m_irasproject.AlarmModel.PollDetectorPollution(false);
				m_irasproject.Api.StopElevatedFBFActivity();
				m_irasproject.Api.StopRevisionActivity();
				m_lastTab = -1;

				m_irasproject.FbfModel.FbfModelView = null;
				m_irasproject.FatModel.FatModelView = null;
				// When the switch comes from ActiveWBProjChanged, the parent box keeps its
				// listener. Otherwise the parent WartungsBox of a WartungsBoxProj is found by
				// UniqueID and its listener is cleared.
				if (!_wbprojchanged &&
					m_irasproject.ProjectType == ProjectType_e.WartungsBoxProj)
				{
					lock (Iras.Instance.ProjectLock)
					{
						IrasProject wblistenerproj = Iras.Instance.GetProjects().Where(x => m_irasproject.UserSettings.PartentUniqueID == x.UserSettings.UniqueID &&
							x.ProjectType == ProjectType_e.WartungsBox).FirstOrDefault();
						if (wblistenerproj != null)
						{
							wblistenerproj.Api.WBProjChangedListener = null;
						}
					}
				}
				// Registering here makes the box call ActiveWBProjChanged, which re-enters this
				// method with _wbprojchanged set to true.
				if (_proj.ProjectType == ProjectType_e.WartungsBox)
				{
					_proj.Api.WBProjChangedListener = this;
				}
			}
			m_irasproject = _proj;

			if (_proj.ProjectType == ProjectType_e.WartungsBox)
			{
				// Picks the child WartungsBoxProj whose parent ID is this box and whose WBProject
				// equals ActiveWBProjID. If no child matches, the box itself stays the model
				// project.
				lock (Iras.Instance.ProjectLock)
				{
					IrasProject activeChildProject = Iras.Instance.GetProjects().Where(x => x.UserSettings.PartentUniqueID == _proj.UserSettings.UniqueID &&
						x.UserSettings.ProjectType == (int)ProjectType_e.WartungsBoxProj && x.UserSettings.WBProject == _proj.Api.ActiveWBProjID).FirstOrDefault();
					if (activeChildProject != null)
					{
						m_irasproject = activeChildProject;
					}
				}

			}


			Iras.Instance.ModelProject = m_irasproject;

			NavBar.Instance.setIrasProject(m_irasproject);
			StatusBar.Instance.setIrasProject(m_irasproject);

			// Every child view receives the resolved project, not necessarily the _proj argument.
			m_fat.setProject(m_irasproject);
			m_fbf.setProject(m_irasproject);
			m_revisioncontainer.setProject(m_irasproject);
			m_historyControl.setProject(m_irasproject);
			m_detectorPollutionControl.setProject(m_irasproject);
			m_generatedDocsControl.setProject(m_irasproject);

			// Listeners are attached only after all views hold the new project, so model callbacks
			// reach views that are already consistent.
			m_irasproject.AlarmModel.CachedMediaFileProgessListener = this;
			m_irasproject.AlarmModel.AlarmModelView = this;
			
			UiChanged();

		}


		void PerformLayout()
		{
			// All views except the event grid start hidden. The Alert, Files, FatView and FbfView
			// modes have no entry in m_contentviews.
			m_eventGrid = CreateEventGrid();
			m_revisioncontainer = new RevisionContainer() { IsVisible = false};
			m_fat = new Fat { IsVisible = false};
			m_fbf = new Fbf { IsVisible = false };

			m_historyControl = new HistoryControl { IsVisible = false };
			m_detectorPollutionControl = new DetectorPollutionControl() { IsVisible = false };
			m_generatedDocsControl = new GeneratedDocsControl { IsVisible = false };

			m_contentviews = new Dictionary<ContentMode_e, View> {
				{ ContentMode_e.Events, m_eventGrid},
				{ ContentMode_e.Revision, m_revisioncontainer},
				{ ContentMode_e.Fat, m_fat},
				{ ContentMode_e.Fbf, m_fbf},
				{ ContentMode_e.History, m_historyControl},
				{ ContentMode_e.DetectorPollution, m_detectorPollutionControl},
				{ ContentMode_e.GeneratedDocs, m_generatedDocsControl } };

			// One pan recognizer is shared by the event grid, history and revision views.
			var pgr = new PanGestureRecognizer();

			m_eventGrid.GestureRecognizers.Add(pgr);
			m_historyControl.GestureRecognizers.Add(pgr);
			m_revisioncontainer.GestureRecognizers.Add(pgr);

			pgr.PanUpdated += Pgr_PanUpdated;

			Children.Add(m_historyControl);
			Children.Add(m_eventGrid);
			Children.Add(m_revisioncontainer);
			Children.Add(m_detectorPollutionControl);
			Children.Add(m_generatedDocsControl);
			Children.Add(m_fat);
			Children.Add(m_fbf);
		}

		private void Pgr_PanUpdated(object sender, PanUpdatedEventArgs e)
		{
		}

		private void OnTapSearchImgTapped(object sender, EventArgs args)
		{
			m_irasproject.AlarmModel.RestartCountdown();
			try
			{
				// Empty or null search text does nothing beyond the countdown restart.
				if (m_searchtext.Text != null && m_searchtext.Text != "")
				{
					// New text restarts cycling at the first match. Repeating the same text moves
					// on to the next match each tap.
					if (m_searchtext.Text != m_oldEventsearchtext)
					{
						m_searchEventIndex = 0;
						m_oldEventsearchtext = m_searchtext.Text;
					}

					// Case-insensitive search over both the summary and the details, done by
					// lowercasing each side.
					List<EventInfo> eventlist = m_overviewlistsource.EventInfoList.Where(x => x.SummaryText.ToLower().Contains(m_searchtext.Text.ToLower()) || x.Details.ToLower().Contains(m_searchtext.Text.ToLower())).ToList();

					if (eventlist.Count > 0)
					{
						// Wraps around the match list. With 3 matches and m_searchEventIndex 4,
						// item 1 is selected.
						EventInfo ev = eventlist[m_searchEventIndex % eventlist.Count];

						OverViewScrollToContainer scrollcont = m_overviewlistsource.SelectItem(ev, true);
						try
						{
							Systemtools.ConsoleWriteLine("Scrollto" + scrollcont.Group.ToString() + " " + (scrollcont.Child == null ? "null" : scrollcont.Child.ToString()));


							m_listviewOverview.ScrollTo(scrollcont.Child, scrollcont.Group, ScrollToPosition.Center, false);

							m_searchEventIndex++;
						}
						catch (Exception)
						{
							// Rethrown to the outer catch, which swallows it; in that case the
							// index is not advanced.
							throw;
						}
					}


				}
			}
			catch {; }
		}

		private void Lv_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
		{
			m_irasproject.AlarmModel.RestartCountdown();
			EventItem selectedEvent = e.Item as EventItem;
			// Tapping the already selected item does nothing. Selecting a different item clears
			// the webcam MapKey and informs the alarm model.
			if (m_selectedEvent != selectedEvent)
			{
				m_imageview.MapKey = "";
				SelectEventItem(selectedEvent);
				m_irasproject.AlarmModel.SelectEvent(selectedEvent.BaseObject);
			}
		}

		private void SelectEventItem(EventItem _item)
		{
			// Clears the previous item's flag, so at most one item is marked selected.
			if (m_selectedEvent != null)
			{
				m_selectedEvent.IsSelected = false;
			}
			m_selectedEvent = _item;
			_item.IsSelected = true;
		}

		private void Lv_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
		}

		public void ConfigurationChanged()
		{
		}

		public void TextUpdate()
		{
		}

		public void CachedMediaItemsProgessChanged()
		{
		}

		public void RevisionStateChanged()
		{
			m_revisioncontainer.RevisionStateChanged();
		}

		public void openRevisionNoteDialog(IRevItem _revovitem)
		{
			m_revisioncontainer.openRevisionNoteDialog(_revovitem);
		}

		/// <summary>
		/// Passes true so that setProject keeps this view registered on the box while it switches
		/// to the new child project.
		/// </summary>
		public void ActiveWBProjChanged(IrasProject _proj)
		{
			setProject(_proj, true);
		}
	}
}
