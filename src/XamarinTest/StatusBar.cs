/*
 * Builds a one-row status bar holding a drawer toggle, a status text, a version label and an inner
 * grid of up to four status icons. setIrasProject makes the project's AlarmModel the
 * BindingContext, and every context change reinstalls the bindings for texts, colours and icon
 * sources. The model's Show*Img properties drive the LTE, Akku and fox icons: they pass through
 * bindable properties into the Show* setters, which add or remove each icon in its fixed column.
 * The static Instance refers to the most recently constructed bar.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZenteRen;
namespace XamarinTest
{
    class StatusBar : Grid
    {
        /// <summary>
        /// Overwritten by each constructor call, so it always points at the newest bar.
        /// </summary>
        public static StatusBar Instance;
        /// <summary>
        /// Column index of each icon inside m_icongrid. Count is one past the last entry and sizes
        /// the column list, which gives four Auto columns.
        /// </summary>
        enum IconPos_e
        {
            LTE=0,
            Akku,
            Fox,
            Lock,          
            Count
        };

        private IrasProject m_irasproject;
        private Grid m_icongrid;
        private Label m_lblStatusText;
        public string StatusText
        {
            get { return m_lblStatusText.Text; }
            set { m_lblStatusText.Text = value; }
        }
          
    

        public StatusBar()
        {
            Instance = this;
            ColumnSpacing = 0;
            
            
            
            // The seven columns are: 0 the drawer, 1 a 2-unit gap, 2 the status text, 3 a filler,
            // 4 the version, 5 the icon grid, 6 a 2-unit right margin. The filler's 1 star against
            // the text's 100 leaves the text 100/101 of the free width.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength( 30, GridUnitType.Absolute) }); // Drawer
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Absolute) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) }); // Status
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }); // Empty Area 
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) }); // Version
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) }); // Icons
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Absolute) });

            m_icongrid = new Grid();              
            
            for (int i = 0; i < (int)IconPos_e.Count; i++)
                m_icongrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

            var drawerimg = new ImageClassUsed() { Source = App.GetResourceIMG("drawer.png") };
            double fontsize = 20;
            if (Device.Idiom == TargetIdiom.Phone)
                fontsize = 12;
            // pos tracks the next column. The drawer takes 0, and the bare pos++ lines skip the
            // gap column 1 and the filler column 3. So the status label lands in 2, the version in
            // 4 and the icon grid in 5.
            int pos = 0;
            Help.CreateHelper(this, drawerimg, "drawerright",pos++,0,1,1); // Drawer

            // Long status text is cut in the middle. Tapping the label opens an alert with the
            // full text.
            m_lblStatusText = new Label() { HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontSize = fontsize,TextColor=IrasColors.StatusBarTextColor,LineBreakMode=LineBreakMode.MiddleTruncation };


            var taptext_gestureRecognizer = new TapGestureRecognizer();
            taptext_gestureRecognizer.Tapped += Statusclick_Tapped;
            m_lblStatusText.GestureRecognizers.Add(taptext_gestureRecognizer);

            pos++;
            Help.CreateHelper(this, m_lblStatusText, "StatusBarLabel",pos++,0,1,1);

            var labelversion = new Label() { FontSize = fontsize, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
            labelversion.Text = Txt.Get(Text.IrasBasic2Version) + " (" +ZenteRen.IrasBasicCommon.Utility.Systemtools.GetVersion()+") ";
            pos++;
            Help.CreateHelper(this, labelversion, "labelversion", pos++, 0, 1, 1);
            var tapversion_gestureRecognizer = new TapGestureRecognizer();
            tapversion_gestureRecognizer.Tapped += Versionclick_Tapped;
            // The version label needs a double tap, unlike the single-tap handlers elsewhere in
            // the bar.
            tapversion_gestureRecognizer.NumberOfTapsRequired = 2;
            labelversion.GestureRecognizers.Add(tapversion_gestureRecognizer);

            Children.Add(m_icongrid, pos++, 0);
          
            // The images start without a Source. They get it from the bindings in
            // StatusBar_BindingContextChanged, and they enter the icon grid only when a Show*
            // setter turns them on.
            m_akkuimg = new ImageClassUsed() {};
            m_LTEimg = new ImageClassUsed() { };
            m_lockimg = new ImageClassUsed() { };
            m_foximg = new ImageClassUsed() {  };
            var tapfox_gestureRecognizer = new TapGestureRecognizer();
            tapfox_gestureRecognizer.Tapped += Foxclick_Tapped;
            m_foximg.GestureRecognizers.Add(tapfox_gestureRecognizer);
           

            var tapdrawer_gestureRecognizer = new TapGestureRecognizer();
            tapdrawer_gestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
            drawerimg.GestureRecognizers.Add(tapdrawer_gestureRecognizer);

            // The bindings are set in the handler each time the BindingContext changes, not here
            // in the constructor.
            BindingContextChanged += StatusBar_BindingContextChanged;
            // Fox and lock start visible, and these two calls are what first place them in the
            // icon grid. LTE and Akku stay hidden until their bound properties become true.
            ShowFoxTag = true;
            ShowLock = true;

        }

        async void Statusclick_Tapped(object sender, EventArgs e)
        {
            // Shows the complete, untruncated status text.
            await IRASMainPage.Instance.DisplayAlert("Status", m_lblStatusText.Text, "OK");
        }

        async void Foxclick_Tapped(object sender, EventArgs e)
        {
            // The null-conditional chain makes a missing project, Api or BoxFeatures count as
            // false, so the tap does nothing. Otherwise the job number becomes the alert title and
            // the job label its message.
            if (m_irasproject?.Api?.BoxFeatures?.FoxTag == true)
                await IRASMainPage.Instance.DisplayAlert(m_irasproject.Api.FoxState.JobNumber, m_irasproject.Api.FoxState.JobLabel, "OK");
        }
        void Versionclick_Tapped(object sender, EventArgs e)
        {
            
            // Reads the version code of the running Android package through MainActivity. The
            // alert below is started without being awaited.
            int versionCode = XamarinTest.Droid.MainActivity.Instance.PackageManager.GetPackageInfo(XamarinTest.Droid.MainActivity.Instance.PackageName, 0).VersionCode;

            IRASMainPage.Instance.DisplayAlert("Version", versionCode.ToString(), "OK");

        }
        bool m_showLTE = false;
        public bool ShowLTE
        {
            get { return m_showLTE; }
            set
            {
                // Setting the current value again does nothing. So CreateHelper is called at most
                // once per show, and a second hide removes nothing.
                if(m_showLTE!=value)
                {
                    m_showLTE = value;
                    if (m_showLTE)
                        m_ltehelpview = Help.CreateHelper(m_icongrid, m_LTEimg, "bandwidth", (int)IconPos_e.LTE, 0, 1, 1);
                    else
                    {
                        // Hiding removes both the image and the view that CreateHelper returned.
                        // The null check covers a helper that returned null.
                        m_icongrid.Children.Remove(m_LTEimg);
                        if (m_ltehelpview != null)
                        {
                            m_icongrid.Children.Remove(m_ltehelpview);
                            m_ltehelpview = null;
                        }
                    }
                }

            }
        }
        bool m_showAkku = false;
        public bool ShowAkku
        {
            get { return m_showAkku; }
            set
            {
                // Same pattern as ShowLTE, using column Akku (1).
                if (m_showAkku != value)
                {
                    m_showAkku = value;
                    if (m_showAkku)
                        m_akkuhelpview =Help.CreateHelper(m_icongrid, m_akkuimg, "chargestate", (int)IconPos_e.Akku, 0, 1, 1);
                    else
                    {
                        m_icongrid.Children.Remove(m_akkuimg);
                        if (m_akkuhelpview != null)
                        {
                            m_icongrid.Children.Remove(m_akkuhelpview);
                            m_akkuhelpview = null;
                        }
                    }
                }

            }
        }
        bool m_showFoxTag = false;
        public bool ShowFoxTag
        {
            get { return m_showFoxTag; }
            set
            {
                // Same pattern as ShowLTE, using column Fox (2). The fox image also carries the
                // tap handler for job details.
                if (m_showFoxTag != value)
                {
                    m_showFoxTag = value;
                    if (m_showFoxTag)
                        m_foxtaghelpview =Help.CreateHelper(m_icongrid, m_foximg, "foximage", (int)IconPos_e.Fox, 0, 1, 1);
                    else
                    {
                        m_icongrid.Children.Remove(m_foximg);
                        if (m_foxtaghelpview != null)
                        {
                            m_icongrid.Children.Remove(m_foxtaghelpview);
                            m_foxtaghelpview = null;
                        }
                    }
                }

            }
        }

        bool m_showLock = false;
        public bool ShowLock
        {
            get { return m_showLock; }
            set
            {
                // Same pattern as ShowLTE, using column Lock (3). Lock has no bindable
                // counterpart, so only direct sets such as the constructor's change it.
                if (m_showLock != value)
                {
                    m_showLock = value;
                    if (m_showLock)
                        m_lockhelpview =Help.CreateHelper(m_icongrid, m_lockimg, "lockimage", (int)IconPos_e.Lock, 0, 1, 1);
                    else
                    {
                        m_icongrid.Children.Remove(m_lockimg);
                        if (m_lockhelpview != null)
                        {
                            m_icongrid.Children.Remove(m_lockhelpview);
                            m_lockhelpview = null;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Bindable wrappers let the view model's Show*Img properties drive the plain CLR
        /// properties. Each default matches the state the constructor leaves, so no change callback
        /// fires for it.
        /// </summary>
        public static BindableProperty ShowAkkuProperty = BindableProperty.Create("ShowAkku", typeof(bool), typeof(StatusBar), false, Xamarin.Forms.BindingMode.OneWay, null, ShowAkkuPropertyChanged);
        /// <summary>
        /// Xamarin.Forms calls this only when the bound value differs from the stored one. It
        /// forwards the new value to the CLR setter, which does the layout work.
        /// </summary>
        static void ShowAkkuPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as StatusBar;
            control.ShowAkku = (bool)newValue;
        }
        /// <summary>
        /// The registered name "ShowFox" differs from the CLR property ShowFoxTag. SetBinding below
        /// goes through this field, so the name does not affect the binding.
        /// </summary>
        public static BindableProperty ShowFoxImgProperty = BindableProperty.Create("ShowFox", typeof(bool), typeof(StatusBar), true, Xamarin.Forms.BindingMode.OneWay, null, ShowFoxImgPropertyChanged);
        static void ShowFoxImgPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as StatusBar;
            control.ShowFoxTag = (bool)newValue;
        }
        public static BindableProperty ShowLTEProperty = BindableProperty.Create("ShowLTE", typeof(bool), typeof(StatusBar), false, Xamarin.Forms.BindingMode.OneWay, null, ShowLTEPropertyChanged);
        static void ShowLTEPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as StatusBar;
            control.ShowLTE = (bool)newValue;
        }


        private ImageClassUsed m_lockimg;
        private ImageClassUsed m_foximg;
        private ImageClassUsed m_akkuimg;
        private ImageClassUsed m_LTEimg;
        /// <summary>
        /// Views returned by CreateHelper for each shown icon, kept so that hiding can remove them.
        /// They are null while the icon is hidden.
        /// </summary>
        private View m_ltehelpview;
        private View m_akkuhelpview;
        private View m_foxtaghelpview;
        private View m_lockhelpview;

        private void StatusBar_BindingContextChanged(object sender, EventArgs e)
        {
            try
            {
                // Each path is resolved against the current BindingContext, normally the
                // AlarmModel set in setIrasProject.
                m_lblStatusText.SetBinding(Label.TextProperty, "StatusText");
                this.SetBinding(VisualElement.BackgroundColorProperty, "StatusBackgroundColor");
                m_lockimg.SetBinding(Image.SourceProperty, "StatusLockImg");
                m_foximg.SetBinding(Image.SourceProperty, "StatusFoxImg");
                m_akkuimg.SetBinding(Image.SourceProperty, "StatusAkkuImg");
                m_LTEimg.SetBinding(Image.SourceProperty, "StatusLTEImg");
                // These three bindings complete the visibility chain: model Show*Img property,
                // then bindable property, then change callback, then Show* setter.
                this.SetBinding(StatusBar.ShowLTEProperty, "ShowLTEImg");
                this.SetBinding(StatusBar.ShowAkkuProperty, "ShowAkkuImg");
                this.SetBinding(StatusBar.ShowFoxImgProperty, "ShowFoxImg");
            }
            catch (Exception x)
            {
                throw x;
            }
        }
        public void UiChanged()
        {


        }
        /// <summary>
        /// Switches the bar to another project and re-points the BindingContext. A null project
        /// makes the AlarmModel access throw. The exception is rethrown, and by then m_irasproject
        /// is already null.
        /// </summary>
        public void setIrasProject(IrasProject _proj)
        {
            try
            {
               
                // Without this, the previous model would keep calling AlarmModel_PropertyChanged
                // after the switch.
                if (m_irasproject != null) m_irasproject.AlarmModel.PropertyChanged -= AlarmModel_PropertyChanged;
                m_irasproject = _proj;


               
            // Assigning the BindingContext raises BindingContextChanged, which installs the
            // bindings against this model.
            BindingContext = m_irasproject.AlarmModel;
            // The previous project's subscription was removed above.
            m_irasproject.AlarmModel.PropertyChanged += AlarmModel_PropertyChanged;
            }
            catch(Exception x)
            {
                x.ToString();
                throw;
            }

        }

        private void AlarmModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            // Only the two visibility flags are written to the console; other property names are
            // ignored.
            switch (e.PropertyName)
            {
                case "ShowLTEImg": System.Console.WriteLine((sender as AlarmModel).ShowLTEImg); break;
                case "ShowAkkuImg": System.Console.WriteLine((sender as AlarmModel).ShowAkkuImg); break;
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Each tap flips the main page's drawer between shown and hidden.
            IRASMainPage.Instance.DrawerShown = !IRASMainPage.Instance.DrawerShown;
        }

    }
}
