/*
 * Builds the app's main screen: it forces landscape, initializes the database, copies stored
 * settings onto the shared Iras instance, then lays out an AbsoluteLayout holding a content grid
 * (nav bar, status bar, event content), a slide-in project drawer, a white overlay and a busy
 * indicator. The drawer lists projects through an ExpandableProjectList. Tapping a project marks
 * it as the only selected one, makes it active, and either toggles its expansion or selects it in
 * the list. Tapping the arrow or the side strip flips DrawerShown, whose setter slides the drawer
 * and moves the arrow, strip and help overlay between the left and right columns. The page
 * registers itself as the project change listener and as the static Instance.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ZenteRen;
using ZenteRen.Db;
using Xamarin.Forms;
using XamarinTest.Controls;
using XamarinTest.Lists;
using Systemtools = ZenteRen.IrasBasicCommon.Utility.Systemtools;

namespace XamarinTest
{
	public class IRASMainPage : ContentPage, ISettingsLauncher, IIrasProjectChangeListener
	{
		/// <summary>
		/// Set only as the constructor's last step, so true means the whole layout and listener
		/// registration are done.
		/// </summary>
		public static bool IsInitialized;
		/// <summary>
		/// Each new page overwrites this; an existing instance is only logged, not kept.
		/// </summary>
		public static IRASMainPage Instance;

		private Grid m_drawer;
		private Grid m_drawerleft;
		private ListView m_projects;
		private ImageClassUsed m_imgarrowright;
		private BoxView m_bviewrbg;
		private ExpandableProjectList m_expandableProjs;
		/// <summary>
		/// Row offset for all drawer content; no shown code assigns it, so it stays 0 and content
		/// starts in the top row.
		/// </summary>
		private int Drawerstartpos;
		private BoxView m_draweroverlay;
		private View m_helpsideoverlay;
		/// <summary>
		/// Last size handled by OnSizeAllocated; starting at 0 makes the first real allocation
		/// position the drawer.
		/// </summary>
		private double m_oldwidth;
		private double m_oldheight;
		/// <summary>
		/// Starts false, so the first size allocation applies the hidden layout.
		/// </summary>
		private bool m_drawerShown;

		public IRASMainPage()
		{
			DependencyService.Get<Orientation.OrientationService>(DependencyFetchTarget.GlobalInstance).Landscape();
			// The database is initialized before the first project query below.
			Database.InitDB();
			Iras.Instance.GetProjects();
			Iras.Instance.ForegroundUpdateInterval = Settings.VordergrundUpdateIntervall;
			Iras.Instance.BackgroundUpdateInterval = Settings.HintergrundUpdateIntervall;
			Iras.Instance.Debug = Settings.Debug;
			Log.EnableLocalLog(LogFileSettings.LOG_FILE_PATH, Settings.Debug);
			Iras.Instance.IdleTimer = Settings.IdleTimer;
			Iras.Instance.Popout = Settings.ProjectPopout;
			Iras.Instance.ShowFAT = Settings.ShowFAT;
			Iras.Instance.KeepDisplayOn = Settings.KeepDisplayOn;
			Iras.Instance.OverviewItemsPerStep = Settings.OverviewItemsPerStep;
			Iras.Instance.ShowPushOnForeground = Settings.ShowPushOnForeground;

			// Padding is set from the iOS safe-area insets in OnAppearing.
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
			NavigationPage.SetHasNavigationBar(this, false);

			if (Instance != null)
			{
				Systemtools.ConsoleWriteLine("mp instanz existiert schon!");
			}
			Instance = this;

			AbsoluteLayout mainLayout = new AbsoluteLayout
			{
				BackgroundColor = IrasColors.AppBackground,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Shifted down by 1 + nav bar + status bar, the height of the content grid's first
			// three rows, so the drawer starts below them; its last row has the same height and
			// takes the part pushed past the bottom.
			m_drawer = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = Color.Transparent,
				TranslationY = Sizes.NavBarHeight + Sizes.StatusbarHeight + 1
			};
			// Rows: star, an 80-high row holding the arrow (Drawerstartpos + 1), star, then the
			// reserve row. Columns: a 20-wide strip on each side of the star-width project panel.
			m_drawer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			m_drawer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Absolute) });
			m_drawer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			m_drawer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Sizes.NavBarHeight + Sizes.StatusbarHeight + 1, GridUnitType.Absolute) });
			m_drawer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
			m_drawer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Star) });
			m_drawer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });

			m_drawerleft = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = IrasColors.ProjectMenuBackground
			};
			// Panel rows: 50 for the title, 50 for the add button, the rest for the project list.
			m_drawerleft.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
			m_drawerleft.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
			m_drawerleft.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			m_drawerleft.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Star) });

			Button buttonNew = new Button
			{
				Text = Txt.Get(Text.PorjektlisteProjektHinzufuegen),
				BackgroundColor = IrasColors.ProjectMenuItemBack,
				Margin = new Thickness(5),
				TextColor = IrasColors.ProjectMenuTextColor,
				InputTransparent = false
			};
			buttonNew.Clicked += Buttonneu_Clicked;

			// Shares Iras.Instance.ProjectLock, the same lock SelectIrasProject takes while
			// marking projects.
			m_expandableProjs = new ExpandableProjectList(Iras.Instance.ProjectLock)
			{
				Items = Iras.Instance.GetProjects()
			};

			// Rows come from ShownItems, so what is listed follows the expandable list's state;
			// each row is three drawer lines plus 10, e.g. 3 × 20 + 10 = 70.
			m_projects = new ListView(GlobalSettings.ListViewCachingStrategy)
			{
				Margin = new Thickness(5),
				RowHeight = Sizes.DrawerLineHeight * 3 + 10,
				ItemsSource = m_expandableProjs.ShownItems,
				ItemTemplate = new DataTemplate(typeof(ProjectListCell)),
				BackgroundColor = Color.Transparent,
				SeparatorColor = Color.Transparent,
				InputTransparent = false
			};
			// Selection is cleared at once, so the list keeps no highlight; the chosen project
			// lives in m_expandableProjs.SelectedElement instead.
			m_projects.ItemSelected += M_projects_ItemSelected;
			m_projects.ItemTapped += M_projects_ItemTapped;

			Label projectsLabel = new Label
			{
				Text = Txt.Get(Text.PorjektlisteProjekte),
				TextColor = IrasColors.ProjectMenuTextColor,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};
			m_drawerleft.Children.Add(projectsLabel, 0, 0);
			Help.CreateHelper(m_drawerleft, buttonNew, "ProjButtonNew", 0, 1, 1, 1);
			m_drawerleft.Children.Add(m_projects, 0, 2);
			GridExtension.AddChild(m_drawer, m_drawerleft, Drawerstartpos, 1, 3, 1);

			// Starts with arrow_left in column 2, matching the hidden layout that HideDrawer also
			// builds.
			m_imgarrowright = new ImageClassUsed
			{
				BackgroundColor = IrasColors.ProjectMenuBackground,
				Aspect = Aspect.Fill,
				Source = App.GetResourceIMG("arrow_left.png"),
				TranslationX = -1,
				InputTransparent = false
			};

			// One recognizer on both the arrow and the strip, so tapping either toggles the
			// drawer.
			TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
			tapRecognizer.Tapped += TapGestureRecognizer_Tapped;

			m_bviewrbg = new BoxView
			{
				BackgroundColor = IrasColors.ProjectMenuBackground,
				TranslationX = -1
			};
			m_imgarrowright.GestureRecognizers.Add(tapRecognizer);
			m_bviewrbg.GestureRecognizers.Add(tapRecognizer);

			BoxView drawerBackground = new BoxView { BackgroundColor = IrasColors.ProjectMenuBackground };
			GridExtension.AddChild(m_drawer, drawerBackground, Drawerstartpos, 0, 3, 1);
			GridExtension.AddChild(m_drawer, m_bviewrbg, Drawerstartpos, 2, 3, 1);
			m_drawer.Children.Add(m_imgarrowright, 2, Drawerstartpos + 1);
			// Kept in a field so ShowDrawer and HideDrawer can remove it before adding one on the
			// other side.
			m_helpsideoverlay = Help.CreateHelper(m_drawer, null, "drawerright", 2, Drawerstartpos, 1, 3);

			Grid contentGrid = new Grid
			{
				BackgroundColor = IrasColors.AppBackground,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0
			};
			// Rows: a 1-unit white line, nav bar, status bar, then the event content.
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Sizes.NavBarHeight, GridUnitType.Absolute) });
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Sizes.StatusbarHeight, GridUnitType.Absolute) });
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(87, GridUnitType.Star) });
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			// Same rectangle as the drawer and added after it, so it covers the drawer until
			// OnSizeAllocated or HideDrawer moves it left by the drawer's width.
			m_draweroverlay = new BoxView { BackgroundColor = Color.White };

			// Proportional: centred, 99.5 % wide and full height; the drawer and overlay use an
			// absolute width with proportional height.
			mainLayout.Children.Add(contentGrid, new Rectangle(0.5, 0.5, 0.995, 1), AbsoluteLayoutFlags.All);
			mainLayout.Children.Add(m_drawer, new Rectangle(0, 0, Sizes.DrawerWidth, 1), AbsoluteLayoutFlags.HeightProportional);
			mainLayout.Children.Add(m_draweroverlay, new Rectangle(0, 0, Sizes.DrawerWidth, 1), AbsoluteLayoutFlags.HeightProportional);

			ActivityIndicator busyIndicator = new ActivityIndicator
			{
				IsRunning = true,
				Color = Color.Red
			};
			// Both running and visibility follow the page's IsBusy, so the initial IsRunning =
			// true is replaced by the binding.
			busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
			busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
			busyIndicator.BindingContext = this;
			mainLayout.Children.Add(busyIndicator, new Rectangle(0.5, 0.5, 0.995, 1), AbsoluteLayoutFlags.All);

			Content = mainLayout;

			contentGrid.Children.Add(new BoxView { BackgroundColor = Color.White }, 0, 0);
			contentGrid.Children.Add(new NavBar(), 0, 1);
			contentGrid.Children.Add(new StatusBar(), 0, 2);
			contentGrid.Children.Add(new Content_Event(), 0, 3);

			// From here Iras reports selection changes through SelectedProjectChanged.
			Iras.Instance.ProjectChangeListener = this;
			SizeChanged += IRASMainPage_SizeChanged;
			IsInitialized = true;
		}

		private void IRASMainPage_SizeChanged(object sender, EventArgs e)
		{
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Read on each appearance, so the padding follows the current safe-area insets.
			Padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
		}

		private void Buttonneu_Clicked(object sender, EventArgs e)
		{
			// Opens the project settings page with this page and no project.
			Navigation.PushAsync(new ProjectSettingsPage(this, null));
		}

		/// <summary>
		/// Under the project lock, All with an always-true predicate visits every project;
		/// ReferenceEquals selects only this exact instance, so null selects none. ActiveProject is
		/// set after the lock is released.
		/// </summary>
		private void SelectIrasProject(IrasProject _proj)
		{
			lock (Iras.Instance.ProjectLock)
			{
				Iras.Instance.GetProjects().All(c =>
				{
					c.SetSelected(ReferenceEquals(c, _proj));
					return true;
				});
			}
			Iras.Instance.ActiveProject = _proj;
		}

		private void M_projects_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			Stopwatch watch = new Stopwatch();
			watch.Start();
			IrasProject project = e.Item as IrasProject;
			// Each tap restarts the project's alarm countdown, even a tap that only collapses it.
			project.AlarmModel.RestartCountdown();
			SelectIrasProject(project);
			// A second tap on the selected project toggles its expansion; a tap on another one
			// makes it the selected element.
			if (ReferenceEquals(project, m_expandableProjs.SelectedElement))
			{
				m_expandableProjs.Toggle(project);
			}
			else
			{
				m_expandableProjs.SelectedElement = project;
			}
			watch.Stop();
			Systemtools.ConsoleWriteLine("M_projects_ItemTapped in " + watch.ElapsedMilliseconds.ToString() + "ms\n");
		}

		private void M_projects_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			(sender as ListView).SelectedItem = null;
		}

		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			DrawerShown = !DrawerShown;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Repositions only when the size really changed and the panel has been laid out (Width
			// is -1 before then); the old size is stored only then, so an early change is retried
			// on the next allocation.
			if (width != m_oldwidth || height != m_oldheight)
			{
				if (m_drawerleft.Width != -1)
				{
					m_draweroverlay.TranslationX = -m_drawer.Width;
					// Assigning the current value reruns ShowDrawer or HideDrawer so translations
					// use the new widths.
					DrawerShown = DrawerShown;
					m_oldwidth = width;
					m_oldheight = height;
				}
			}
		}

		public static void ThreadDeb(string _str, bool _start)
		{
		}

		/// <summary>
		/// The setter rebuilds the drawer layout on every assignment, even when the value is
		/// unchanged.
		/// </summary>
		public bool DrawerShown
		{
			get { return m_drawerShown; }
			set
			{
				m_drawerShown = value;
				if (m_drawerShown)
				{
					ShowDrawer();
					return;
				}
				HideDrawer();
			}
		}

		public void ShowDrawer()
		{
			// -1 brings the drawer fully in, matching the strip's -1/1 offsets that hide the seam.
			m_drawer.TranslationX = -1;
			m_drawer.Children.Remove(m_helpsideoverlay);
			m_imgarrowright.Source = App.GetResourceIMG("arrow_right.png");
			m_bviewrbg.TranslationX = 1;
			m_imgarrowright.TranslationX = 1;
			// When shown, the strip and arrow move to the left column, with the arrow pointing
			// right.
			GridExtension.AddChild(m_drawer, m_bviewrbg, Drawerstartpos, 0, 3, 1);
			m_drawer.Children.Add(m_imgarrowright, 0, Drawerstartpos + 1);
			m_helpsideoverlay = Help.CreateHelper(m_drawer, null, "drawerleft", 0, Drawerstartpos, 1, 3);
		}

		public void HideDrawer()
		{
			// Slides out by panel plus arrow width, e.g. 300 + 20 = -320, leaving only the
			// right-hand 20-wide column on screen.
			m_drawer.TranslationX = -(m_drawerleft.Width + m_imgarrowright.Width);
			m_draweroverlay.TranslationX = -m_drawer.Width;
			m_drawer.Children.Remove(m_helpsideoverlay);
			m_imgarrowright.Source = App.GetResourceIMG("arrow_left.png");
			m_bviewrbg.TranslationX = -1;
			m_imgarrowright.TranslationX = -1;
			GridExtension.AddChild(m_drawer, m_bviewrbg, Drawerstartpos, 2, 3, 1);
			m_drawer.Children.Add(m_imgarrowright, 2, Drawerstartpos + 1);
			m_helpsideoverlay = Help.CreateHelper(m_drawer, null, "drawerright", 2, Drawerstartpos, 1, 3);
		}

		public void CloseProjectSettings()
		{
		}

		public void OpenProjectInBrowser(IrasProjectUserSettingsWB settings)
		{
		}

		/// <summary>
		/// Shows the project in the event content first, then marks it selected and active.
		/// </summary>
		public void SelectedProjectChanged(IrasProject project)
		{
			Content_Event.Instance.setProject(project, false);
			SelectIrasProject(project);
		}

		public void ProjectListChanged()
		{
		}
	}
}
