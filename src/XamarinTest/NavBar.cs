/*
 * Builds and maintains the application's top navigation bar: a logo, a horizontally scrollable
 * strip of tab items with scroll arrows, and a grid of action icons. UiChanged brings the tab
 * items in line with the project's alarm-model tabs by removing, inserting and relabelling them.
 * It then reselects the current tab, resizes the spacer, refreshes the icon visibility and reloads
 * the logo. Taps on tab items go through SelectNavBarItem, which switches Content_Event's content
 * mode and activates the tab in the alarm model. Taps on icons either push pages or switch the
 * mode directly. Every handler reads whichever project setIrasProject last stored, which is
 * IrasProject.Empty until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenteRen;
using ZenteRen.Db;
using ZenteRen.IrasBasicCommon.ServerBox;
using ZenteRen.IrasBasicCommon.Utility;
using NoRA.Controller;
using NoRA.Model;
using NoRA.View;
using Xamarin.Forms;
using XamarinTest.Controls;

namespace XamarinTest
{
	internal class NavBar : Grid, INoraIras
	{
		/// <summary>
		/// Assigned by every constructor call, so it refers to the most recently created bar.
		/// </summary>
		public static NavBar Instance;
		/// <summary>
		/// Tab items in display order: the overview tab first, then the others by ascending ID.
		/// Each item's ID is its alarm-model tab key.
		/// </summary>
		private List<INavBarItem> m_navbaritems;
		/// <summary>
		/// Column indexes of the icons inside m_icongrid.
		/// </summary>
		private enum IconPos_e
		{
			Nora = 0,
			FAT = 1,
			FBF = 2,
			Docs = 3,
			Settings = 4,
			Help = 5,
		}
		private ScrollView m_scrollview;
		private StackLayout m_scrollsl;
		private TapGestureRecognizer m_tapGestureRecognizer;
		private IrasProject m_irasproject;
		private BoxView m_spacer;
		private ListImage m_logo;
		private Grid m_icongrid;
		private View m_leftspacerGrid;
		private View m_rightspacerGrid;
		private Label m_doccount;
		private Xamarin.Forms.Frame m_doccountframe;
		private Grid m_docsgrid;
		private ImgSpinCointainer m_settingsimg;
		private ImgSpinCointainer m_fatimg;
		private ImgSpinCointainer m_fbfimg;
		private ImgSpinCointainer m_noraimg;
		private ImgSpinCointainer m_helpimg;
		private ImgSpinCointainer m_docsimg;
		private View m_settingshelpview;
		/// <summary>
		/// Each Show flag is paired with the helper view that Help.CreateHelper returned for its
		/// icon, so hiding the icon can remove both.
		/// </summary>
		private bool m_showSettings;
		private View m_helperview;
		private bool m_showhelp;
		private View m_docsview;
		private bool m_showdocs;
		private View m_helperfatview;
		private bool m_showFat;
		private View m_helperfbfview;
		private bool m_showFbf;
		/// <summary>
		/// Hash of the logo data last shown, or the "deflogo" marker while the bundled logo.png is
		/// shown. A matching value means the image is not set again.
		/// </summary>
		private string m_lastlogohash;
		/// <summary>
		/// Last LogoUrl seen; used only to decide whether to log the URL.
		/// </summary>
		private string logourl;
		/// <summary>
		/// Serialises the tab synchronisation in UiChanged.
		/// </summary>
		private object m_lockdictcopy = new object();
		/// <summary>
		/// Static counter shared by all instances; it tags the log line of each UiChanged call.
		/// </summary>
		private static int m_uicid = 0;
		/// <summary>
		/// Busy flag for UpdateLogo; a second call polls it every 50 ms until the running one
		/// finishes.
		/// </summary>
		private bool m_logoupdating;

		public NavBar()
		{
			Instance = this;
			m_irasproject = IrasProject.Empty;
			PerformLayout();
		}

		/// <summary>
		/// Bar columns: 0 logo, 1 left arrow, 2 scroll strip, 3 right arrow, 4 filler, 5 icon grid.
		/// Space left after the fixed and auto columns is shared 100:400:1, so 501 units give the
		/// logo 100, the strip 400 and the filler 1.
		/// </summary>
		private void PerformLayout()
		{
			VerticalOptions = LayoutOptions.FillAndExpand;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			BackgroundColor = IrasColors.Navhintergrund;
			ColumnSpacing = 0;

			RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Sizes.NavBarElementsHeight * .5, GridUnitType.Absolute) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(400, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Sizes.NavBarElementsHeight * .5, GridUnitType.Absolute) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

			var scrollinner = new StackLayout()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = IrasColors.Navhintergrund,
				Margin = new Thickness(1)
			};

			// Its background is the item border colour, so the 1-unit padding and spacing show as
			// borders around and between items.
			m_scrollsl = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(1), Spacing = 1, BackgroundColor = IrasColors.NavItemBorder };
			scrollinner.Children.Add(m_scrollsl);

			// Six auto-width columns, one per IconPos_e value. Row 0 is fixed at the element
			// height plus 2, matching the arrow grids.
			m_icongrid = new Xamarin.Forms.Grid
			{
			};
			m_icongrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			m_icongrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			m_icongrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			m_icongrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			m_icongrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			m_icongrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			m_icongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Sizes.NavBarElementsHeight + 2, GridUnitType.Absolute) });
			m_icongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// Nav-Elements initialisieren
			m_navbaritems = new List<INavBarItem>();

			// One recognizer is shared by every tab item; its handler gets the tapped item as
			// sender.
			m_tapGestureRecognizer = new TapGestureRecognizer();
			m_tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;

			m_fatimg = new ImgSpinCointainer()
			{
				Source = App.GetResourceIMG("fat.png"),
				HeightRequest = Sizes.NavBarElementsHeight,
				WidthRequest = Sizes.NavBarElementsHeight,
			};
			TapGestureRecognizer fattap = new TapGestureRecognizer();
			fattap.Tapped += TapGestureRecognizerFat_Tapped;
			m_fatimg.GestureRecognizers.Add(fattap);
			m_fbfimg = new ImgSpinCointainer()
			{
				Source = App.GetResourceIMG("fbf.png"),
				HeightRequest = Sizes.NavBarElementsHeight,
				WidthRequest = Sizes.NavBarElementsHeight,
			};
			TapGestureRecognizer fbftap = new TapGestureRecognizer();
			fbftap.Tapped += TapGestureRecognizerFbf_Tapped;
			m_fbfimg.GestureRecognizers.Add(fbftap);
			m_noraimg = new ImgSpinCointainer() { Source = App.GetResourceIMG("nora.png"), HeightRequest = Sizes.NavBarElementsHeight, WidthRequest = Sizes.NavBarElementsHeight };
			TapGestureRecognizer noratap = new TapGestureRecognizer();
			noratap.Tapped += TapGestureRecognizerNora_Tapped;
			m_noraimg.GestureRecognizers.Add(noratap);
			m_helpimg = new ImgSpinCointainer() { Source = App.GetResourceIMG("help.png"), HeightRequest = Sizes.NavBarElementsHeight, WidthRequest = Sizes.NavBarElementsHeight };
			m_helpimg.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnHelp()), NumberOfTapsRequired = 1 });
			// The docs icon fills the grid, and the fixed 15-unit column and row hold the count
			// badge layered over it.
			m_docsgrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition {Width = new GridLength(15,GridUnitType.Absolute)},
				},
				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(15,GridUnitType.Absolute)},
					new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}
				},
			};
			m_docsimg = new ImgSpinCointainer() { Source = App.GetResourceIMG("document_map_down.png"), HeightRequest = Sizes.NavBarElementsHeight, WidthRequest = Sizes.NavBarElementsHeight };
			m_docsimg.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnDocuments()), NumberOfTapsRequired = 1 });
			m_doccount = new Xamarin.Forms.Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Xamarin.Forms.Color.White,
				FontSize = 8.0,
			};
			// The large corner radius makes the badge frame round.
			m_doccountframe = new Xamarin.Forms.Frame()
			{
				CornerRadius = 90,
				Padding = new Thickness(0),
				BackgroundColor = Xamarin.Forms.Color.Red,
				HasShadow = false,
				Content = m_doccount
			};
			m_docsgrid.AddChild(m_docsimg, 0, 0, 2, 2);
			m_docsgrid.AddChild(m_doccountframe, 0, 1, 1, 1);

			m_scrollview = new ScrollView()
			{
				Content = scrollinner,
				Orientation = ScrollOrientation.Horizontal
			};
			// Places the scroll strip in column 2, row 0 of the bar.
			Help.CreateHelper(this, m_scrollview, "ScrollViewEbenen", 2, 0, 1, 1);
			// These three handlers keep the arrows and the spacer in step with scrolling and with
			// width changes of the strip and its content.
			m_scrollview.Scrolled += M_scrollview_Scrolled;
			m_scrollview.Content.PropertyChanged += Content_PropertyChanged;
			m_scrollview.PropertyChanged += M_scrollview_PropertyChanged;
			m_logo = new ListImage
			{
				Source = App.GetResourceIMG("logo.png"),
				Margin = new Thickness(3),
			};
			Help.CreateHelper(this, m_logo, "Logo", 0, 0, 1, 1);
			m_settingsimg = new ImgSpinCointainer() { Source = App.GetResourceIMG("ic_action_settings.png"), HeightRequest = Sizes.NavBarElementsHeight, WidthRequest = Sizes.NavBarElementsHeight };
			TapGestureRecognizer settingstap = new TapGestureRecognizer();
			settingstap.Tapped += TapGestureRecognizersettings_Tapped;
			m_settingsimg.GestureRecognizers.Add(settingstap);
			// The icon grid takes the auto-width last column.
			Children.Add(m_icongrid, 5, 0);

			// Add scroll arrows
			TapGestureRecognizer pfeiltaplinks = new TapGestureRecognizer();
			pfeiltaplinks.Tapped += Pfeiltaplinks_Tapped;
			TapGestureRecognizer pfeiltaprechts = new TapGestureRecognizer();
			pfeiltaprechts.Tapped += Pfeiltaprechts_Tapped;

			// Both arrow grids start hidden; UpdateArrows shows them once the content is wider
			// than the viewport.
			m_leftspacerGrid = GetSpacerGrid("navlinks.png", "NavBarScroller");
			m_rightspacerGrid = GetSpacerGrid("navrechts.png", "NavBarScroller");

			m_leftspacerGrid.GestureRecognizers.Add(pfeiltaplinks);
			m_rightspacerGrid.GestureRecognizers.Add(pfeiltaprechts);

			Children.Add(m_leftspacerGrid, 1, 0);
			Children.Add(m_rightspacerGrid, 3, 0);

			// Spacer ist dafür da, dass die navbar immer genau so breit ist wie der scrollview (horizontal)
			m_spacer = new BoxView() { BackgroundColor = IrasColors.NavItemhintergrundUnselected, WidthRequest = 0 };
			// The spacer is inserted before any tab item exists.
			m_scrollsl.Children.Insert(0, m_spacer);
			// Both flags start false, so these assignments go through the setters and add the
			// icons. The docs, Fat and Fbf icons wait for updateButtons.
			ShowSettings = true;
			ShowHelp = true;
			// The Nora icon is always present and has no Show property.
			Help.CreateHelper(m_icongrid, m_noraimg, "NavBarNoraIcon", (int)IconPos_e.Nora, 0, 1, 1);
		}

		private void M_scrollview_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Width")
			{
				UpdateSpacer();
			}
		}

		private void Content_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Width")
			{
				UpdateSpacer();
				UpdateArrows();
			}
		}

		/// <summary>
		/// Left arrow shows once the strip is scrolled past its start. Right arrow shows while the
		/// viewport's right edge is short of the content width. Example: with width 300 and content
		/// 500, ScrollX 0 shows only the right arrow, and ScrollX 200 reaches 500 and hides it.
		/// </summary>
		private void UpdateArrows()
		{
			m_leftspacerGrid.IsVisible = m_scrollview.ScrollX > 0;
			m_rightspacerGrid.IsVisible = !(m_scrollview.ScrollX + m_scrollview.Width >= m_scrollview.Content.Width);
		}

		private void M_scrollview_Scrolled(object sender, ScrolledEventArgs e)
		{
			UpdateArrows();
		}

		private void Pfeiltaprechts_Tapped(object sender, EventArgs e)
		{
			// Scrolls by half the viewport width without awaiting. The arrows update through the
			// Scrolled event.
			m_scrollview.ScrollToAsync(m_scrollview.ScrollX + (m_scrollview.Width / 2.0), 0, true);
		}

		private void Pfeiltaplinks_Tapped(object sender, EventArgs e)
		{
			m_scrollview.ScrollToAsync(m_scrollview.ScrollX - (m_scrollview.Width / 2.0), 0, true);
		}

		/// <summary>
		/// Builds an arrow image at half the element width, in a row as tall as the icon grid's
		/// first row, registered with Help under the given name.
		/// </summary>
		private View GetSpacerGrid(string _source, string _help)
		{
			var arr = new Image()
			{
				Source = App.GetResourceIMG(_source),
				HeightRequest = Sizes.NavBarElementsHeight,
				WidthRequest = Sizes.NavBarElementsHeight * 0.5,
				Margin = new Thickness(0),
				TranslationY = 0,
			};

			var spacerGrid = new Grid
			{
				Margin = new Thickness(0),
				ColumnSpacing = 0,
				RowSpacing = 0,
				ColumnDefinitions =
					{
						new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
					},
				RowDefinitions =
					{
						new RowDefinition {Height = new GridLength(Sizes.NavBarElementsHeight + 2, GridUnitType.Absolute)},
						new RowDefinition{Height = new GridLength(1, GridUnitType.Star)}
					},
			};
			Help.CreateHelper(spacerGrid, arr, _help, 0, 0, 1, 1);
			spacerGrid.Children.Add(arr, 0, 0);
			spacerGrid.IsVisible = false;
			return spacerGrid;
		}

		/// <summary>
		/// On phones, pushes a new Fbf view in a SingleLaunchPage and starts the elevated activity
		/// without awaiting the push. Elsewhere it switches the content mode and clears the
		/// selection of every tab item.
		/// </summary>
		private void TapGestureRecognizerFbf_Tapped(object sender, EventArgs e)
		{
			if (Device.Idiom == TargetIdiom.Phone)
			{
				// On Phone always create a new view. 
				Fbf content = new Fbf();
				content.setProject(m_irasproject);
				Navigation.PushAsync(new Controls.SingleLaunchPage(content, Controls.SingleLaunchPage.ContentType.ContentType_Fbf, m_irasproject));

				m_irasproject.Api.StartElevatedFBFActivity();
				return;
			}

			Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.Fbf;
			// All with a lambda that returns true visits every item; it serves only as a loop.
			m_navbaritems.All(a =>
			{
				a.Selected = false;
				return true;
			});
		}

		/// <summary>
		/// Waits for the document update before switching to the generated-documents mode and
		/// clearing the tab selection.
		/// </summary>
		private async void OnDocuments()
		{
			await m_irasproject.Api.StartDocumentUpdate();
			Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.GeneratedDocs;
			m_navbaritems.All(a =>
			{
				a.Selected = false;
				return true;
			});
		}

		private void OnHelp()
		{
			Help.Instance.StartHelp();
		}

		/// <summary>
		/// Acts only when Fat mode is not already active and no SingleLaunchPage is shown.
		/// Otherwise it restarts the alarm countdown. SelectElement also calls it with null
		/// arguments.
		/// </summary>
		private async void TapGestureRecognizerFat_Tapped(object sender, EventArgs e)
		{
			if (Content_Event.Instance.ContentMode != Content_Event.ContentMode_e.Fat && SingleLaunchPage.IsShown == false)
			{
				if (Device.Idiom == TargetIdiom.Phone)
				{
					// On Phone always create a new view. 
					Fat content = new Fat();
					content.setProject(m_irasproject);
					await Navigation.PushAsync(new Controls.SingleLaunchPage(content, Controls.SingleLaunchPage.ContentType.ContentType_Fat, m_irasproject));
				}
				else
				{
					Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.Fat;
					m_navbaritems.All(a =>
					{
						a.Selected = false;
						return true;
					});
				}
			}
			else
			{
				m_irasproject.AlarmModel.RestartCountdown();
			}
		}

		/// <summary>
		/// Acts only on a change. Showing adds the icon through Help.CreateHelper and keeps the
		/// helper view it returns; hiding removes both. The four properties below follow the same
		/// pattern.
		/// </summary>
		public bool ShowSettings
		{
			get { return m_showSettings; }
			set
			{
				if (m_showSettings != value)
				{
					m_showSettings = value;
					if (m_showSettings)
					{
						m_settingshelpview = Help.CreateHelper(m_icongrid, m_settingsimg, "settingsicon", (int)IconPos_e.Settings, 0, 1, 1);
					}
					else
					{
						m_icongrid.Children.Remove(m_settingsimg);
						if (m_settingshelpview != null)
						{
							m_icongrid.Children.Remove(m_settingshelpview);
							m_settingshelpview = null;
						}
					}
				}
			}
		}

		public bool ShowHelp
		{
			get { return m_showhelp; }
			set
			{
				if (m_showhelp != value)
				{
					m_showhelp = value;
					if (m_showhelp)
					{
						m_helperview = Help.CreateHelper(m_icongrid, m_helpimg, "helpicon", (int)IconPos_e.Help, 0, 1, 1);
					}
					else
					{
						m_icongrid.Children.Remove(m_helpimg);
						if (m_helperview != null)
						{
							m_icongrid.Children.Remove(m_helperview);
							m_helperview = null;
						}
					}
				}
			}
		}
		/// <summary>
		/// Shows the docs grid, which carries the count badge, instead of the bare image.
		/// </summary>
		public bool ShowDocs
		{
			get { return m_showdocs; }
			set
			{
				if (m_showdocs != value)
				{
					m_showdocs = value;
					if (m_showdocs)
					{
						m_docsview = Help.CreateHelper(m_icongrid, m_docsgrid, "docsicon", (int)IconPos_e.Docs, 0, 1, 1);
					}
					else
					{
						m_icongrid.Children.Remove(m_docsgrid);
						if (m_docsview != null)
						{
							m_icongrid.Children.Remove(m_docsview);
							m_docsview = null;
						}
					}
				}
			}
		}

		public bool ShowFat
		{
			get { return m_showFat; }
			set
			{
				if (m_showFat != value)
				{
					m_showFat = value;
					if (m_showFat)
					{
						m_helperfatview = Help.CreateHelper(m_icongrid, m_fatimg, "NavBarFatIcon", (int)IconPos_e.FAT, 0, 1, 1);
					}
					else
					{
						m_icongrid.Children.Remove(m_fatimg);
						if (m_helperfatview != null)
						{
							m_icongrid.Children.Remove(m_helperfatview);
							m_helperfatview = null;
						}
					}
				}
			}
		}

		public bool ShowFbf
		{
			get { return m_showFbf; }
			set
			{
				if (m_showFbf != value)
				{
					m_showFbf = value;
					if (m_showFbf)
					{
						m_helperfbfview = Help.CreateHelper(m_icongrid, m_fbfimg, "NavBarFbfIcon", (int)IconPos_e.FBF, 0, 1, 1);
					}
					else
					{
						m_icongrid.Children.Remove(m_fbfimg);
						if (m_helperfbfview != null)
						{
							m_icongrid.Children.Remove(m_helperfbfview);
							m_helperfbfview = null;
						}
					}
				}
			}
		}

		private async void TapGestureRecognizersettings_Tapped(object sender, EventArgs e)
		{
			// IsBusy blocks a second push while the first is awaited. The finally block clears it
			// even if the push throws.
			if (!m_settingsimg.IsBusy)
			{
				try
				{
					m_settingsimg.IsBusy = true;
					await IRASMainPage.Instance.Navigation.PushAsync(new SettingsPage());
				}
				catch (Exception ex)
				{
					Systemtools.ConsoleWriteLine(ex.ToString());
				}
				finally
				{
					m_settingsimg.IsBusy = false;
				}
			}
		}

		private async void TapGestureRecognizerNora_Tapped(object sender, EventArgs e)
		{
			// Builds a new page on every tap.
			await IRASMainPage.Instance.Navigation.PushAsync(CreateMainPage(m_irasproject.Api, this));
		}

		/// <summary>
		/// Pops the top page of the main navigation stack without awaiting it.
		/// </summary>
		public void CloseNora()
		{
			IRASMainPage.Instance.Navigation.PopAsync();
		}

		/// <summary>
		/// Wiring order matters: the controller needs the model and the sender, the view needs the
		/// controller, and SetView closes the loop. NewEventsReceived runs only once the view
		/// exists, to fill the model.
		/// </summary>
		public static Page CreateMainPage(ServerBoxApi serverBoxApi, INoraIras irasInterface)
		{
			var cmdsender = new BedienungSender(serverBoxApi);
			var model = new NotifierBmzModel(serverBoxApi);
			var controller = new DisplayController(model, cmdsender, irasInterface);
			var view = new MainViewModel(controller, serverBoxApi);
			controller.SetView(view);
			model.NewEventsReceived(null);

			return new MainPage(view);
		}

		public async void UiChanged()
		{
			int uicid = m_uicid++;
			try
			{
				Systemtools.ConsoleWriteLine("[" + uicid + "]Start NavBarUiChanged " + m_irasproject);
				lock (m_lockdictcopy)
				{
					int i = 0;
					// Wir machen von dem verdammten Ding hier erstmal eine Kopie, wenn wir voll im reingriff sind, um Änderungen rein und raus zu bekommen bei dem in der GUI Erstellung
					Dictionary<int, LayerObject> copy = new Dictionary<int, LayerObject>(m_irasproject.AlarmModel.Tabs);
					List<INavBarItem> deleteitems = new List<INavBarItem>();

					// Drops items whose ID no longer has a tab, both from the strip and from the
					// list.
					deleteitems = m_navbaritems.Where(x => !copy.Keys.Contains(x.ID)).ToList();
					foreach (INavBarItem item in deleteitems)
					{
						m_scrollsl.Children.Remove((View)item);
						m_navbaritems.Remove(item);
					}
					m_navbaritems = m_navbaritems.Except(deleteitems).ToList();
					foreach (int tabkey in copy.Keys)
					{
						INavBarItem tabitem = m_navbaritems.Where(x => x.ID == tabkey).FirstOrDefault();
						if (tabitem == null)
						{
							int insertpos = 0;
							// The overview tab goes to index 0. Any other tab goes to one more
							// than the number of non-overview items with a smaller ID. Example:
							// with the overview and IDs 3 and 7 present, key 5 gets 1 + 1 = 2.
							if (tabkey != Constants.LAYER_OVERVIEW)
							{
								/// CODE CONTRACT! We assume the keys are already ordered!
								insertpos = m_navbaritems.Count(x => tabkey > x.ID && x.ID != Constants.LAYER_OVERVIEW) + 1;
							}
							// Only keys below FatView get text items here.
							if (tabkey < (int)Content_Event.ContentMode_e.FatView)
							{
								// A tab with objects shows its count, as "Name (3)" for three
								// objects, and is always selectable. An empty tab is selectable
								// only for the modes GetSelectableState lists.
								if (copy[tabkey].Objects.Count > 0)
								{
									InsertNavTextElement(m_tapGestureRecognizer, copy[tabkey].Name + " (" + copy[tabkey].Objects.Count + ")", m_scrollsl, tabkey, insertpos, true);
								}
								else
								{
									InsertNavTextElement(m_tapGestureRecognizer, copy[tabkey].Name, m_scrollsl, tabkey, insertpos, GetSelectableState(tabkey));
								}
							}
						}
						else
						{
							if (tabkey < (int)Content_Event.ContentMode_e.FatView)
							{

								if (copy[tabkey].Objects.Count > 0)
								{
									(tabitem as NavBarTextItem).Text = copy[tabkey].Name + " (" + copy[tabkey].Objects.Count + ")";
									(tabitem as NavBarTextItem).Selectable = true;
								}
								else
								{
									if (copy[tabkey].Name == "Abschaltung")
									{
										Console.WriteLine("");
									}
									(tabitem as NavBarTextItem).Text = copy[tabkey].Name;
									(tabitem as NavBarTextItem).Selectable = GetSelectableState(tabkey);
								}
							}
						}
						i++;
					}
					// Reapplies the alarm model's current tab after items may have been rebuilt.
					SelectElement(m_irasproject.AlarmModel.CurrentTab);
					UpdateSpacer();
				}
				// These run after the lock is released.
				updateButtons();
				UpdateLogo();
			}
			catch (Exception e)
			{
				Systemtools.ConsoleWriteLine(e.ToString());
			}
		}

		/// <summary>
		/// With an empty LogoUrl the bundled logo is shown. Otherwise the file is fetched from
		/// Database and hashed on a worker thread, and the image is replaced only when the hash
		/// differs from the last one. Missing data falls back to the bundled logo, and the
		/// "deflogo" marker prevents setting it twice.
		/// </summary>
		private async void UpdateLogo()
		{
			while (m_logoupdating)
			{
				await Task.Delay(50);
			}
			try
			{
				m_logoupdating = true;
				#region Logo Stuff
				ImageSource imgsource = null;
				FileDBEntry logo = null;

				// With an empty LogoUrl the default logo is shown.
				if (m_irasproject.LogoUrl != "")
				{
					if (m_irasproject.LogoUrl != logourl)
					{
						Systemtools.ConsoleWriteLine(m_irasproject.LogoUrl);
					}
					logourl = m_irasproject.LogoUrl;
					logo = await Database.GetFileAsync(m_irasproject, "Logo", true, m_irasproject.LogoUrl);
					await Task.Run(() =>
					{
						// Names the pool thread for diagnostics, only if it has no name yet.
						if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "NavBar.UiChanged LogoStuff";

						if (logo != null && logo.Data != null)
						{
							string hash = Systemtools.GetHash(logo.Data);
							if (hash != m_lastlogohash)
							{
								imgsource = ImageSource.FromStream(() => new MemoryStream(logo.Data));

								m_lastlogohash = hash;
							}
						}
						else if (m_lastlogohash != "deflogo")
						{
							imgsource = App.GetResourceIMG("logo.png");
							m_lastlogohash = "deflogo";
						}
					});
					// Source is assigned after the worker task has finished, not inside it; it
					// stays unchanged when the hash matched.
					if (imgsource != null)
						m_logo.Source = imgsource;
				}
				else if (m_lastlogohash != "deflogo")
				{
					m_logo.Source = App.GetResourceIMG("logo.png");
					m_lastlogohash = "deflogo";
				}
				#endregion
			}
			catch (Exception e)
			{
				Systemtools.ConsoleWriteLine(e.ToString());
			}
			finally
			{
				// Released in finally, so a failed load does not leave later calls waiting.
				m_logoupdating = false;
			}
		}

		/// <summary>
		/// Lists the tab IDs that are selectable even with no objects. These IDs double as
		/// content-mode values.
		/// </summary>
		private bool GetSelectableState(int _tabid)
		{
			switch (_tabid)
			{
				case (int)Content_Event.ContentMode_e.History:
				case (int)Content_Event.ContentMode_e.Revision:
				case (int)Content_Event.ContentMode_e.DetectorPollution:
				case (int)Content_Event.ContentMode_e.FatView:
				case (int)Content_Event.ContentMode_e.FbfView:
					return true;
				default:
					return false;
			}
		}

		private void updateButtons()
		{
			// FBF and FAT follow the project's licence-aware visibility. With no FBF config the
			// icon is shown.
			if (!m_irasproject.IsFbfVisible)
			{
				ShowFbf = false;
			}
			else
			{
				ShowFbf = true;
			}

			if (m_irasproject.IsFatVisible == true)
			{
				ShowFat = true;

			}
			else
			{
				ShowFat = false;
			}

			// The bindings and the binding context are set again on every call while the feature
			// is on.
			if (m_irasproject.Api.BoxFeatures.AsyncDocGeneration == true)
			{
				ShowDocs = true;
				// The badge text and visibility are bound to properties on the project's Api
				// object, the frame's binding context, which the label inherits.
				m_doccount.SetBinding(Label.TextProperty, "GenDocsCount", BindingMode.Default);
				m_doccountframe.SetBinding(VisualElement.IsVisibleProperty, "GenDocsCountVisible", BindingMode.Default);
				m_doccountframe.BindingContext = m_irasproject.Api;
			}
			else
			{
				ShowDocs = false;
			}
		}

		/// <summary>
		/// Only stores the project; the bar reflects it after the next UiChanged.
		/// </summary>
		public void setIrasProject(IrasProject _proj)
		{
			m_irasproject = _proj;
		}

		public void SelectElement(int _id)
		{
			// Selection applies only in the event, alert, history, revision and pollution modes. In
			// other modes the call does nothing.
			if (Content_Event.Instance.ContentMode == Content_Event.ContentMode_e.Events ||
				Content_Event.Instance.ContentMode == Content_Event.ContentMode_e.Alert ||
				Content_Event.Instance.ContentMode == Content_Event.ContentMode_e.History ||
				Content_Event.Instance.ContentMode == Content_Event.ContentMode_e.Revision ||
				Content_Event.Instance.ContentMode == Content_Event.ContentMode_e.DetectorPollution)
			{
				// An item already showing the selected colour is left alone, so repeated calls do
				// not scroll again.
				INavBarItem i = m_navbaritems.Where(x => x.ID == _id).FirstOrDefault();
				if (i != null)
				{
					if (i.BackColor != IrasColors.NavItemhintergrundSelected)
					{
						m_scrollview.ScrollToAsync(i.BaseView, ScrollToPosition.MakeVisible, true);
						SelectNavBarItem(i, false);
					}
				}
				else
				{
					// When no item has the FatView ID, the Fat tap handler runs instead.
					if (_id == (int)Content_Event.ContentMode_e.FatView)
					{
						TapGestureRecognizerFat_Tapped(null, null);
					}
				}
			}
		}

		/// <summary>
		/// Widens the spacer so the strip fills the viewport. A width of -1 means no layout yet,
		/// and the step is skipped. Example: viewport 600, items 150 and 100 plus the spacer,
		/// spacing 1 gives 600 - 250 - 3*1*2 = 344, with a floor of 5.
		/// </summary>
		public void UpdateSpacer()
		{
			double width = 0;
			if (m_scrollview.Width > -1)
			{
				foreach (View v in m_scrollsl.Children)
				{
					if (!(v is BoxView))
					{
						// Uses the larger of the measured and the requested width, so an item not
						// yet laid out still counts its request.
						width += Math.Max(v.Width, v.WidthRequest);
					}
				}
				m_spacer.WidthRequest = Math.Max(m_scrollview.Width - width - (m_scrollsl.Children.Count) * m_scrollsl.Spacing * 2, 5);
			}
		}

		/// <summary>
		/// Ignores non-selectable items. Otherwise it deselects all items and selects every item
		/// with this ID, then maps the ID to a content mode. The Fat and Fbf IDs switch mode
		/// without activating a tab; the others also activate the tab, flagged with whether the
		/// user tapped.
		/// </summary>
		private void SelectNavBarItem(INavBarItem _item, bool _byUser)
		{
			if (_item.Selectable)
			{
				m_navbaritems.All(a =>
				{
					a.Selected = false;
					return true;
				});
				m_navbaritems.Where(x => x.ID == _item.ID).All(a =>
				{
					a.Selected = true;
					return true;
				});
				switch (_item.ID)
				{
					case (int)Content_Event.ContentMode_e.FatView:
						Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.Fat;
						break;
					case (int)Content_Event.ContentMode_e.FbfView:
						Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.Fbf;
						break;
					case (int)Content_Event.ContentMode_e.History:
						Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.History;
						m_irasproject.AlarmModel.ActivateTab(_item.ID, _byUser);
						break;
					case (int)Content_Event.ContentMode_e.Revision:
						Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.Revision;
						m_irasproject.AlarmModel.ActivateTab(_item.ID, _byUser);
						break;
					case (int)Content_Event.ContentMode_e.DetectorPollution:
						Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.DetectorPollution;
						m_irasproject.AlarmModel.ActivateTab(_item.ID, _byUser);
						break;
					default:
						Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.Events;
						m_irasproject.AlarmModel.ActivateTab(_item.ID, _byUser);
						break;
				}
			}
		}

		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// The shared recognizer passes the tapped item as sender.
			SelectNavBarItem(sender as INavBarItem, true);
		}

		/// <summary>
		/// Inserts at the same position in the strip and in m_navbaritems.
		/// </summary>
		private void InsertNavTextElement(TapGestureRecognizer _gr, string _text, StackLayout _sl, int _tabid, int pos, bool _selectable)
		{
			NavBarTextItem t = new NavBarTextItem { Text = _text, ID = _tabid, Selectable = _selectable };
			t.GestureRecognizers.Add(_gr);
			_sl.Children.Insert(pos, t);
			m_navbaritems.Insert(pos, t);
		}
		/// <summary>
		/// Same as InsertNavTextElement, for an image item.
		/// </summary>
		private void InsertNavImgElement(TapGestureRecognizer _gr, ImageSource _source, StackLayout _sl, int _tabid, int pos, bool _selectable)
		{
			NavBarImgItem t = new NavBarImgItem { Source = _source, ID = _tabid, Selectable = _selectable };
			t.GestureRecognizers.Add(_gr);
			_sl.Children.Insert(pos, t);
			m_navbaritems.Insert(pos, t);
		}

		public int SelectedTabPosition
		{
			get
			{
				// Index of the first item whose background is LightBlue, or -1 when no item has
				// that colour.
				return m_navbaritems.IndexOf(m_navbaritems.Where(x => x.BackColor == Color.LightBlue).FirstOrDefault());
			}
		}
	}
}
