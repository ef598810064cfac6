/*
 * Lets the user create or edit one box project's connection, notification, polling and caching
 * settings. If the stored type is Undef, a grid first asks for the box type, and tapping a tile
 * builds the settings grid that fits that type. Values move from the settings copy into the
 * controls through updateViewFromProject and back through updateFromView. Saving checks the input,
 * builds a new IrasProject from the copy, and adds it to Iras.Instance or replaces the old project
 * there; when push is on, it then waits for the push token before closing. Close shuts the shared
 * UDP listener, notifies the launcher and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Grid = Xamarin.Forms.Grid;
using ProgressBar = Xamarin.Forms.ProgressBar;
using ZenteRen.IrasBasicCommon.Utility;
using Color = Xamarin.Forms.Color;
using ZenteRen.Db;
using XamarinTest;

namespace ZenteRen
{
    /// <summary>
    /// One instance serves one project, or one new project when none is passed. The grid for each
    /// type is built once, when that type is shown. The control fields are filled by reference by
    /// the XamarinFormCommon helpers, so a field is null whenever its type's block was not built.
    /// </summary>
    internal class ProjectSettingsPage : ContentPage
    {
        /// <summary>
        /// Added to the grid only for an existing, non-empty project whose type has a media cache.
        /// </summary>
        Button m_cacheloeschen;
        Button m_speichern;
        Button m_loeschen;
        Button m_abbrechen;
        /// <summary>
        /// Added only for an existing WartungsBoxProj project.
        /// </summary>
        Button m_activate;
        /// <summary>
        /// The server, user and password entries exist only for ServerBox, WartungsBox and
        /// IrasPlus; SaveProjectInToList and updateFromView rely on that.
        /// </summary>
        Entry m_EntryServer;
        Entry m_EntryNutzer;
        Entry m_EntryPasswort;

        
        Switch m_SwUseSsl;
        Switch m_SwNotifyOnFire;
        Switch m_SwNofifyOnComming;
        Switch m_cacheProjectMedia;
        Switch m_SwPushOff;
        Switch m_SwUseUnknownSsl;
        Switch m_notifyOnDisconnect;
        Switch m_allwaysPolling;
        Switch m_onlyWiFi;
        Switch m_SpracheAusgabeRevisionsEreignis;
        Switch m_SpracheSteuergruppen;
        Switch m_DINFeuerSound;
        /// <summary>
        /// Tells whether polling continues while the project is not selected; a new ServerBox or
        /// IrasPlus turns it on when its tile is tapped.
        /// </summary>
        Switch m_pollWhenNotSelected;
        Button m_openproject;
        Button m_btnChangeSound;

        /// <summary>
        /// Shows the project's cached media size, formatted by getSizeString; the clear-cache
        /// handler also uses it to show progress.
        /// </summary>
        Label m_cachesize;
        /// <summary>
        /// Holds the chosen notification sound file name with its extension, which updateFromView
        /// stores as NotificationSound.
        /// </summary>
        Label m_notificationsound;

        /// <summary>
        /// Receives CloseProjectSettings whenever the page closes.
        /// </summary>
        ISettingsLauncher m_launcher;
        Grid m_settingsgridServerBox;
        Grid m_settingsgridWartungsBox;
        Grid m_settingsgridWartungsBoxProj;
        /// <summary>
        /// The box type chooser, built in the constructor and shown only while the type is Undef.
        /// </summary>
        Grid m_selectGrid;

        /// <summary>
        /// The page's whole content. Its Save, Delete and Abort events run the same handlers as the
        /// buttons at the bottom of the grid.
        /// </summary>
        XamarinFormsHeaderScrollPage m_headerpage;

        /// <summary>
        /// Set only by a successful SaveProjectInToList. SaveProject then watches its push
        /// registration.
        /// </summary>
        IrasProject NeuesProjekt;
        /// <summary>
        /// A working copy that every control edits; the project that is shown is not changed until
        /// Save builds a new one from it.
        /// </summary>
        IrasProjectUserSettingsWB _settings = null;

        /// <summary>
        /// Null while a new project is being created. After a save it points to the new project, so
        /// later deletes and cache clears act on that one.
        /// </summary>
        IrasProject m_project = null;

        const int SEPERATORSIZE = 1;
        /// <summary>
        /// True while SaveProject waits for push registration. Abort then cancels the wait but does
        /// not close the page.
        /// </summary>
        bool boSaveInProcess = false;
        public string MyString { get; set; }

        /// <summary>
        /// Static, so a page that opens while an earlier one still listens takes the port over.
        /// </summary>
        private static UdpClient m_updclient;

        /// <summary>
        /// Stops the sound preview. PrepearPlaySound replaces it for each preview, and Abort and
        /// Delete cancel it.
        /// </summary>
        CancellationTokenSource m_soundcanceltoken = new CancellationTokenSource();
        /// <summary>
        /// Ends SaveProject's push wait. Abort, Delete and the progress message's cancel action
        /// cancel whatever source the field holds at that moment.
        /// </summary>
        CancellationTokenSource m_cancelTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Edits go into a copy of the project's settings; only Save replaces the project with
        /// one built from that copy.
        /// </summary>
        public ProjectSettingsPage(ISettingsLauncher _launcher,IrasProject _project)
        {
            // The header page draws its own title bar, so the navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
            m_project = _project;
            m_launcher =_launcher;
            if (_project != null)
            {
                // Later edits change only this copy, not the live project's settings.
                _settings = _project.UserSettings.GetCopy();
            }
            else
            {
                // A new project gets a fresh GUID as UniqueID, which child projects refer to
                // through PartentUniqueID.
                _settings = new IrasProjectUserSettingsWB { UniqueID = Guid.NewGuid().ToString() };
                lock (Iras.Instance.ProjectLock)
                {
                    // The new project sorts after all others: existing OrderVal1 values 2 and 5
                    // give 6, and an empty list gives 1. The lock keeps the list from changing
                    // between Count and Max.
                    if (Iras.Instance.GetProjects().Count > 0)
                        _settings.OrderVal1 = Iras.Instance.GetProjects().Max(x => x.OrderVal1) + 1;
                    else
                        _settings.OrderVal1 = 1; ;
                }
                // Any platform other than iOS, Android and UWP leaves Os at its default.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        _settings.Os = IrasOperatingSystem.IOS;
                        break;
                    case Device.Android:
                        _settings.Os = IrasOperatingSystem.Android;
                        break;
                    case Device.UWP:
                        _settings.Os = IrasOperatingSystem.WindowsMobile;
                        break;
                    default:
                        break;
                }

            }

            // Icon names for help, save, delete and abort; the empty string is the second
            // argument.
            m_headerpage = new XamarinFormsHeaderScrollPage("helpicon", "", "buttonsave",
                 "buttondelete", "buttonabort");
            m_headerpage.BackgroundColor = IrasColors.GliederungselementBackground;

            this.Content = m_headerpage;

            // The header icons and the grid buttons share these handlers.
            m_headerpage.EventHandlerSave += this.SaveProject;
            m_headerpage.EventHandlerDelete += this.M_headerpage_Delete;
            m_headerpage.EventHandlerAbort += this.M_headerpage_Abort;

            // These start empty; CreateSettingsGrid fills one of them when its type is shown.
            m_settingsgridServerBox = new Grid();
            m_settingsgridWartungsBox = new Grid();
            m_settingsgridWartungsBoxProj = new Grid();
            // Always built, because a stored Undef type and a new project both start from it.
            this.CreateSelectPage();

            // Any type value not listed leaves the header page without content.
            switch ((IrasProject.ProjectType_e)_settings.ProjectType)
            {
                case IrasProject.ProjectType_e.ServerBox:
                case IrasProject.ProjectType_e.IrasPlus:
                    ShowBoxSettingsServerBox((IrasProject.ProjectType_e)_settings.ProjectType);
                    break;
                case IrasProject.ProjectType_e.WartungsBox:
                    ShowBoxSettingsWartungsBox();
                    break;
                case IrasProject.ProjectType_e.WartungsBoxProj:
                    ShowBoxSettingsWartungsBoxProj();
                    break;
                case IrasProject.ProjectType_e.Undef:
                    ShowSelect();
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// The only way out of the chooser is Abort. Save and Delete stay hidden until a type is
        /// picked, and the grid fills the page without scrolling.
        /// </summary>
        private void ShowSelect()
        {
            m_headerpage.ShowAbort = true;
            m_headerpage.ShowDelete = false;
            m_headerpage.ShowSave = false;
            m_headerpage.UseScrollView = false;

            m_headerpage.StackLayout.Children.Clear();
            m_headerpage.StackLayout.Children.Add(m_selectGrid);
        }
        /// <summary>
        /// ServerBox and IrasPlus share this layout; the type argument decides which rows
        /// CreateSettingsGrid builds. Delete is offered only for an existing, non-empty project.
        /// </summary>
        private void ShowBoxSettingsServerBox(IrasProject.ProjectType_e _type)
        {
            CreateSettingsGrid(m_settingsgridServerBox,_type);

            m_headerpage.ShowAbort = true;
            if (m_project != null && !m_project.IsEmpty)
                m_headerpage.ShowDelete = true;
            else
                m_headerpage.ShowDelete = false;
            m_headerpage.ShowSave = true;
            m_headerpage.UseScrollView = true;
            m_headerpage.ScrollView.Content = m_settingsgridServerBox;
        }
        /// <summary>
        /// The maintenance box gets connection fields and buttons, but no notification or cache
        /// rows.
        /// </summary>
        private void ShowBoxSettingsWartungsBox()
        {
            CreateSettingsGrid(m_settingsgridWartungsBox,IrasProject.ProjectType_e.WartungsBox);

            m_headerpage.ShowAbort = true;
            if (m_project != null && !m_project.IsEmpty)
                m_headerpage.ShowDelete = true;
            else
                m_headerpage.ShowDelete = false;
            m_headerpage.ShowSave = true;
            m_headerpage.UseScrollView = true;
            m_headerpage.ScrollView.Content = m_settingsgridWartungsBox;
        }
        /// <summary>
        /// This type never shows Delete in the header; its grid offers Activate instead.
        /// </summary>
        private void ShowBoxSettingsWartungsBoxProj()
        {
            CreateSettingsGrid(m_settingsgridWartungsBoxProj,IrasProject.ProjectType_e.WartungsBoxProj);

            m_headerpage.ShowAbort = true;
            m_headerpage.ShowDelete = false;
            m_headerpage.ShowSave = true;
            m_headerpage.UseScrollView = true;
            m_headerpage.ScrollView.Content = m_settingsgridWartungsBoxProj;
        }
        /// <summary>
        /// Three equal columns. The third row is three times as tall as each of the first two and
        /// holds the box images with their help hooks.
        /// </summary>
        private void CreateSelectPage()
        {
            m_selectGrid = new Grid
            {
                RowSpacing = 3,
                ColumnSpacing = 3,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,

            };
            m_selectGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_selectGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_selectGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_selectGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            m_selectGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            m_selectGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });

            m_selectGrid.AddChild(new Label { Text = Txt.Get(Text.BoxSelectText), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = IrasColors.GliederungselementTextcolor }, 0, 0, 1, 3);
            
            // The StyleId tags SB, IP and WB link each label and each image to a box type. The
            // label and image of the same box carry the same tag, so the shared tap handler can
            // read the type from either one.
            var labelbox1 = new Label { Text = Txt.Get(Text.Box_IRAS_Server_Box), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = IrasColors.GliederungselementTextcolor, StyleId = "SB" };
            m_selectGrid.AddChild(labelbox1, 1, 0);

            var labelbox2 = new Label { Text = Txt.Get(Text.Box_IRAS_Plusbox), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = IrasColors.GliederungselementTextcolor, StyleId = "IP" };
            m_selectGrid.AddChild(labelbox2, 1, 1);

            var labelbox3 = new Label { Text = Txt.Get(Text.Box_IRAS_Wartungsbox), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = IrasColors.GliederungselementTextcolor, StyleId = "WB" };
            m_selectGrid.AddChild(labelbox3, 1, 2);


            var image1 = new ImageClassUsed { Source = App.GetResourceIMG("serverbox.png"), StyleId = "SB" };
            Help.CreateHelper(m_selectGrid, image1, "selectserverbox", 0, 2, 1, 1);
            var image2 = new ImageClassUsed { Source = App.GetResourceIMG("nexcom_3D.png"), StyleId = "IP" };
            Help.CreateHelper(m_selectGrid, image2, "selectirasplus", 1, 2, 1, 1);
            var image3 = new ImageClassUsed { Source = App.GetResourceIMG("wartungsbox.png"), StyleId = "WB" };
            Help.CreateHelper(m_selectGrid, image3, "selectwartungsbox", 2, 2, 1, 1);

            // One recognizer serves all six views; the sender tells them apart.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;

            labelbox1.GestureRecognizers.Add(tapGestureRecognizer);
            labelbox2.GestureRecognizers.Add(tapGestureRecognizer);
            labelbox3.GestureRecognizers.Add(tapGestureRecognizer);
            image1.GestureRecognizers.Add(tapGestureRecognizer);
            image2.GestureRecognizers.Add(tapGestureRecognizer);
            image3.GestureRecognizers.Add(tapGestureRecognizer);
        }
        /// <summary>
        /// Maps the tapped view's StyleId to a project type and shows that type's grid. An unknown
        /// tag does nothing.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var typestr = ((sender as View)!).StyleId;

            switch (typestr)
            {
                case "SB":
                    _settings.ProjectType = (int)IrasProject.ProjectType_e.ServerBox;
                    // New server and plus boxes start with polling while not selected switched on;
                    // a maintenance box keeps the default.
                    _settings.PollWhenNotSelected = true;
                    this.ShowBoxSettingsServerBox(IrasProject.ProjectType_e.ServerBox);
                    break;
                case "IP":
                    _settings.ProjectType = (int)IrasProject.ProjectType_e.IrasPlus;
                    _settings.PollWhenNotSelected = true;
                    this.ShowBoxSettingsServerBox(IrasProject.ProjectType_e.IrasPlus);
                    break;
                case "WB":
                    _settings.ProjectType = (int)IrasProject.ProjectType_e.WartungsBox;
                    this.ShowBoxSettingsWartungsBox();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Declares all rows first and then places controls at gridrowindex, which counts up. Each
        /// block declares exactly as many rows as it fills. Example for an existing ServerBox:
        /// connection rows 0 to 9, notification rows 10 to 26, then save 27, clear cache 28, delete
        /// 29, browser 30 and abort 31, which matches the 32 declared rows.
        /// </summary>
        private void CreateSettingsGrid(Grid _settingsgrid, IrasProject.ProjectType_e _type)
        {        
            Color ctextcolor = IrasColors.GliederungselementTextcolor;

            _settingsgrid.RowSpacing = 3;
            _settingsgrid.ColumnSpacing = 3;
            _settingsgrid.VerticalOptions = LayoutOptions.FillAndExpand;
            _settingsgrid.HorizontalOptions = LayoutOptions.FillAndExpand;

            _settingsgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _settingsgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            if ((_type == IrasProject.ProjectType_e.ServerBox) ||
                (_type == IrasProject.ProjectType_e.WartungsBox) ||
                (_type == IrasProject.ProjectType_e.IrasPlus))
            {
                // Rows 40 high for the three entries, each followed by a 1-unit separator row,
                // then auto rows for the two SSL switches with their separators: ten rows in all.
                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            }

            switch (_type)
            {
                case IrasProject.ProjectType_e.ServerBox:
                case IrasProject.ProjectType_e.WartungsBoxProj:
                case IrasProject.ProjectType_e.IrasPlus:
                    // Seventeen rows that match the notification block below: six controls, a
                    // separator, four switches, a separator, two switches, a separator, the
                    // cache-size line and a final separator.
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                    break;
                default:
                    break;
            }

            // Five auto rows for the buttons. At most five are ever added: save, one of clear
            // cache or activate, delete only for non-WartungsBoxProj, the browser button and
            // abort.
            _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _settingsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Neue Zeile
            int gridrowindex = 0;

            if ((_type == IrasProject.ProjectType_e.ServerBox) || 
                (_type == IrasProject.ProjectType_e.WartungsBox) || 
                (_type == IrasProject.ProjectType_e.IrasPlus))

            {
                // Each helper call passes the field by reference, so the field holds the created
                // control afterwards.
                XamarinFormCommon.addEntry(_settingsgrid, Txt.Get(Text.DialogProjectServer), XamarinFormCommon.NormalFont, ctextcolor,
                   ref m_EntryServer, "entryserver", false, gridrowindex++);
                XamarinFormCommon.createSeperator(_settingsgrid, gridrowindex++);

                XamarinFormCommon.addEntry(_settingsgrid, Txt.Get(Text.DialogProjectNutzer), XamarinFormCommon.NormalFont, ctextcolor,
                    ref m_EntryNutzer, "entrynutzer", false, gridrowindex++);
                XamarinFormCommon.createSeperator(_settingsgrid, gridrowindex++);

                // Only the password entry passes true for the flag argument.
                XamarinFormCommon.addEntry(_settingsgrid, Txt.Get(Text.DialogProjectPasswort), XamarinFormCommon.NormalFont, ctextcolor,
                    ref m_EntryPasswort, "entrypassword", true, gridrowindex++);
                XamarinFormCommon.createSeperator(_settingsgrid, gridrowindex++);


                XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.DialogProjektHttps), XamarinFormCommon.NormalFont, ctextcolor,
                    ref m_SwUseSsl, "switchusessl", gridrowindex++);
                XamarinFormCommon.createSeperator(_settingsgrid, gridrowindex++);
                XamarinFormCommon.addSwitch(_settingsgrid, "Unbekannte Zertifkate akzeptieren", XamarinFormCommon.NormalFont, ctextcolor,
                    ref m_SwUseUnknownSsl, "switchuseunknownssl", gridrowindex++);
                XamarinFormCommon.createSeperator(_settingsgrid, gridrowindex++);
            }

            switch (_type)
            {
                case IrasProject.ProjectType_e.ServerBox:
                case IrasProject.ProjectType_e.WartungsBoxProj:
                case IrasProject.ProjectType_e.IrasPlus:
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.DialogProjektNurFeuer), XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_SwNotifyOnFire, "switchonfire", gridrowindex++);
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.DialogProjektNurKommend), XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_SwNofifyOnComming, "switchoncomming", gridrowindex++);
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.switchPushNotificationOff), XamarinFormCommon.NormalFont, ctextcolor,
                       ref m_SwPushOff, "switchPushOff", gridrowindex++);
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.DialogProjektBeiDisconnect), XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_notifyOnDisconnect, "switchondisconnect", gridrowindex++);
                    // This helper fills both m_notificationsound and m_btnChangeSound, with the
                    // button text as its extra argument.
                    XamarinFormCommon.addButton(_settingsgrid, Txt.Get(Text.DialogProjektNotificationSound), XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_notificationsound, ref m_btnChangeSound, Txt.Get(Text.DialogProjektButtonChange), gridrowindex++, "buttonChgSound");
                    m_btnChangeSound.Clicked += m_changesound_Clicked;
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.DINFeuerSound), XamarinFormCommon.NormalFont, ctextcolor,
                       ref m_DINFeuerSound, "FeuerDINTon", gridrowindex++);
                    XamarinFormCommon.createSeperator(_settingsgrid, gridrowindex++);
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.SprachAusgabeBeiRevision), XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_SpracheAusgabeRevisionsEreignis, "SpracheAusgabeRevisionsEreignis", gridrowindex++);
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.SprachAusgabeBeiRevision)+ " für Steuergruppen", XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_SpracheSteuergruppen, "SpracheAusgabeRevisionSteuergruppen", gridrowindex++);
                    XamarinFormCommon.addSwitch(_settingsgrid, "Bei geöffneter App immer pollen", XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_pollWhenNotSelected, "switchallwayspollopenApp", gridrowindex++);
                    m_pollWhenNotSelected.Toggled += M_pollWhenNotSelected_Toggled;
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.DialogProjectAllwaysPoll), XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_allwaysPolling, "switchallwayspoll", gridrowindex++);
                    XamarinFormCommon.createSeperator(_settingsgrid, gridrowindex++);
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.DialogCacheProjectMedia), XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_cacheProjectMedia, "switchcachemedia", gridrowindex++);
                    XamarinFormCommon.addSwitch(_settingsgrid, Txt.Get(Text.DialogOnlyInWLan), XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_onlyWiFi, "switchonlywifi", gridrowindex++);
                    // Starts disabled; it is enabled only while media caching is on, here through
                    // updateViewFromProject and later through cacheProjectMedia_Toggled.
                    m_onlyWiFi.IsEnabled = false;
                    XamarinFormCommon.createSeperator(_settingsgrid, gridrowindex++);
                    // Left empty here. updateViewFromProject fills it with the cached size when a
                    // project exists.
                    XamarinFormCommon.addLine(_settingsgrid, Txt.Get(Text.DialogProjektZwischengespeicherteDaten), XamarinFormCommon.NormalFont, ctextcolor,
                        ref m_cachesize, gridrowindex++, "");
                    XamarinFormCommon.createSeperator(_settingsgrid, gridrowindex++);

                    break;
                default:
                    break;
            }

            // Calls the same SaveProject as the header's save icon.
            m_speichern = XamarinFormCommon.addButton(_settingsgrid, Txt.Get(Text.DialogButtonSpeichern), "buttonsave", XamarinFormCommon.NormalFont, gridrowindex++);
            m_speichern.Clicked += this.SaveProject;

            // Clear cache, delete and activate only make sense for a project that already exists
            // and is not empty.
            if (m_project != null && !m_project.IsEmpty)
            {
                switch (_type)
                {
                    case IrasProject.ProjectType_e.ServerBox:
                    case IrasProject.ProjectType_e.WartungsBoxProj:
                    case IrasProject.ProjectType_e.IrasPlus:

                        m_cacheloeschen = XamarinFormCommon.addButton(_settingsgrid, Txt.Get(Text.DialogButtonClearCache), "buttonclearcache", XamarinFormCommon.NormalFont, gridrowindex++);
                        m_cacheloeschen.Clicked += m_cacheloeschen_Clicked;
                        break;
                    default:
                        break;
                }
                if ((_type == IrasProject.ProjectType_e.ServerBox) ||
                  (_type == IrasProject.ProjectType_e.WartungsBox) ||
                  (_type == IrasProject.ProjectType_e.IrasPlus))
                {

                    m_loeschen = XamarinFormCommon.addButton(_settingsgrid, Txt.Get(Text.DialogProjektLoeschen), "buttondelete", XamarinFormCommon.NormalFont, gridrowindex++);
                    m_loeschen.Clicked += this.M_headerpage_Delete;
                }
                if (_type == IrasProject.ProjectType_e.WartungsBoxProj)
                {
                    m_activate = XamarinFormCommon.addButton(_settingsgrid, Txt.Get(Text.DialogButtonActivate), "buttonactivate", XamarinFormCommon.NormalFont, gridrowindex++);
                    m_activate.Clicked += M_activate_Clicked;
                }
            }

            m_openproject = XamarinFormCommon.addButton(_settingsgrid, Txt.Get(Text.ProjektImBrowserOeffnen), "buttonopeninbrowser", XamarinFormCommon.NormalFont, gridrowindex++);
            m_openproject.Clicked += m_openproject_Clicked;


            m_abbrechen = XamarinFormCommon.addButton(_settingsgrid, Txt.Get(Text.DialogButtonAbbrechen), "buttonabort", XamarinFormCommon.NormalFont, gridrowindex++);
            m_abbrechen.Clicked += this.M_headerpage_Abort;

            // Needs the controls of the chosen type to exist, so it must run after the blocks
            // above.
            updateViewFromProject();

            switch (_type)
            {
                case IrasProject.ProjectType_e.ServerBox:
                case IrasProject.ProjectType_e.WartungsBoxProj:
                case IrasProject.ProjectType_e.IrasPlus:
                    // Subscribed only after updateViewFromProject has loaded the stored values.
                    // Otherwise loading a project with caching or always-polling on would pop
                    // their warnings.
                    m_cacheProjectMedia.Toggled += cacheProjectMedia_Toggled;
                    m_allwaysPolling.Toggled += M_allwaysPolling_Toggled;
                    break;
                default:
                    break;
            }
            // Also subscribed after loading, so opening a project that already accepts unknown
            // certificates shows no warning.
            if ((_type == IrasProject.ProjectType_e.ServerBox) ||
                (_type == IrasProject.ProjectType_e.WartungsBox) ||
                (_type == IrasProject.ProjectType_e.IrasPlus))

            {
                m_SwUseUnknownSsl.Toggled += M_SwUseUnknownSsl_Toggled;
            }


        }
        /// <summary>
        /// Only informs the user when the switch is turned on; the switch stays on either way.
        /// </summary>
        private async void M_SwUseUnknownSsl_Toggled(object sender, ToggledEventArgs e)
        {
            if (m_SwUseUnknownSsl.IsToggled)
            {
                await DisplayAlert(Txt.Get(Text.Achtung), "Bei der Verwendung von Zertifikaten unbekannter Herkunft, ist zwar die Verbindung verschlüsselt, jedoch ist nicht sichergestellt das kein Unberechtigter die Daten entschlüsseln kann. Hacker könnten versuchen Daten zu Manipulieren.", "OK");
            }
        }

        void M_pollWhenNotSelected_Toggled(object sender, ToggledEventArgs e)
        {

        }

        /// <summary>
        /// Looks for the maintenance box that is this project's parent, meaning its UniqueID equals
        /// PartentUniqueID. When that box has no connection, the project is activated with -1 and
        /// the page closes. Otherwise an alert is shown. When no parent is found, nothing happens.
        /// m_project is not null here, because the button exists only for an existing project.
        /// </summary>
        private void M_activate_Clicked(object sender, EventArgs e)
        {
            IrasProject master = null;
            lock (Iras.Instance.ProjectLock)
            {
                master = Iras.Instance.GetProjects().Where(x => m_project.UserSettings.PartentUniqueID == x.UserSettings.UniqueID && x.ProjectType == IrasProject.ProjectType_e.WartungsBox).FirstOrDefault();
            }
            if (master != null)
            {
                if (!master.WbHasConnection)
                {
                    this.m_project.Api.WartungsboxProjActivate(-1);
                    Close();
                }
                else
                    DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.DialogActivateNotPossible), Txt.Get(Text.Ok));
            }
        }

        /// <summary>
        /// Shows a different warning for on and for off. The alert is not awaited, and the switch
        /// keeps its new state.
        /// </summary>
        void M_allwaysPolling_Toggled(object sender, ToggledEventArgs e)
        {
            if (m_allwaysPolling.IsToggled)
                DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.WarningAllwaysPollOn), Txt.Get(Text.Ok));
            else
                DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.WarningAllwaysPollOff), Txt.Get(Text.Ok));
        }

        /// <summary>
        /// Given to ShowMsg as the cancel action of the progress message.
        /// </summary>
        void SaveProjectAbort()
        {
            m_cancelTokenSource?.Cancel();
        }
        /// <summary>
        /// Runs only when SaveProjectInToList has stored the project. With push on, and for any
        /// type except WartungsBox, it polls every 100 ms until the API reports the push token as
        /// sent. It gives up after 450 tries, which is about 45 seconds, or at once on an incorrect
        /// login. Each failure shows an alert, hides the message and returns, leaving the page
        /// open. Success, push off or a WartungsBox project close the page.
        /// </summary>
        async void SaveProject(object sender, EventArgs e)
        {
            if (await SaveProjectInToList())
            {
                try
                {
                    boSaveInProcess = true;

                    if (NeuesProjekt.UserSettings.PushNotificationOff == false)
                    {
                        await m_headerpage.ShowMsg(Txt.Get(Text.RegistrierungPush), Txt.Get(Text.Abbrechen), SaveProjectAbort);

                        // A fresh source, so that a cancel from before this save does not end the
                        // wait at once. Cancels after this line reach this source through the
                        // field.
                        m_cancelTokenSource = new CancellationTokenSource();

                        bool boWarnung = false;
                        int i = 0;
                        
                        if (NeuesProjekt != null && NeuesProjekt.ProjectType != IrasProject.ProjectType_e.WartungsBox)
                        {
                            while (NeuesProjekt.Api._isPushTokenSent == false)
                            {
                                // Set by the progress message's cancel action, by Abort or by
                                // Delete. The page then stays open.
                                if (m_cancelTokenSource.Token.IsCancellationRequested) // wird true wenn abgebrochen wird
                                {
                                    await m_headerpage.HideMsg();
                                    boSaveInProcess = false;
                                    return;
                                }

                                await Task.Delay(100);

                                i++;

                                // i counts 100 ms steps, so 450 is about 45 seconds.
                                if ((i >= 450) || NeuesProjekt.LoginIncorrect)
                                {
                                    if (boWarnung == false)
                                    {
                                        boWarnung = true;

                                        if (NeuesProjekt.LoginIncorrect == true)
                                        {

                                            await DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.LoginIncorrect), Txt.Get(Text.Ok));

                                        }
                                        else
                                        {
                                            // The error message embeds the server address the API
                                            // is using.
                                            await DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.FehlerAnmeldungIRASBox1) + NeuesProjekt.Api.Settings.ServerUrl + Txt.Get(Text.FehlerAnmeldungIRASBox2), Txt.Get(Text.Ok));
                                        }
                                        await m_headerpage.HideMsg();
                                        boSaveInProcess = false;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Logged and rethrown; the message hiding and closing below are then skipped.
                    Systemtools.ConsoleWriteLine(exc.ToString());
                    throw;
                }
                // Reached once the token was sent, or when push is off, or for a WartungsBox.
                await m_headerpage.HideMsg();
                boSaveInProcess = false;
                Close();
            }
        }
        /// <summary>
        /// Closing the shared UDP client ends a pending SearchIP wait. The launcher is notified
        /// before the page is popped. PopAsync is not awaited, and the catch ignores only
        /// exceptions it throws right away.
        /// </summary>
        void Close()
        {
            m_updclient?.Close();
            m_launcher.CloseProjectSettings();
            try
            {
                IRASMainPage.Instance.Navigation.PopAsync();
            }
            catch 
            {
                
            }
        }
        /// <summary>
        /// During a save, only the cancellation takes effect: SaveProject's loop sees it on its
        /// next pass and returns without closing the page.
        /// </summary>
        void M_headerpage_Abort(object sender, EventArgs e)
        {
            m_cancelTokenSource.Cancel();
            m_soundcanceltoken.Cancel();
            if (!boSaveInProcess)
            {
                Close();
            }
        }

        /// <summary>
        /// Handles only ServerBox, WartungsBox and IrasPlus projects that exist and are not empty.
        /// After the first confirmation, a project with a UniqueUrl and no API connection gets a
        /// second confirmation, and that answer replaces the first. Deleting a WartungsBox first
        /// logs out every project whose PartentUniqueID is its UniqueID. The page closes whether or
        /// not the user confirmed, but only in the UniqueUrl branch.
        /// </summary>
        async void M_headerpage_Delete(object sender, EventArgs e)
        {
            m_cancelTokenSource.Cancel();

            if (m_project != null && ((m_project.ProjectType == IrasProject.ProjectType_e.ServerBox) || 
                (m_project.ProjectType == IrasProject.ProjectType_e.WartungsBox) ||
                (m_project.ProjectType == IrasProject.ProjectType_e.IrasPlus)))
            {
                if (m_project.IsEmpty == false)
                {
                    m_soundcanceltoken.Cancel();
                    bool bo = await DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.ProjektLoeschenWarnung), Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonAbbrechen));

                    if (m_project != null && m_project.UniqueUrl != string.Empty)
                    {
                        if (m_project.Api.IsConnected == false)
                        {
                            bo = await DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.PushKeyWarnung), Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonAbbrechen));
                        }
                        if (bo)
                        {
                            if (m_project.ProjectType == IrasProject.ProjectType_e.WartungsBox)
                            {
                                foreach (var item in Iras.Instance.GetProjects().Where(x => x.UserSettings.PartentUniqueID == m_project.UserSettings.UniqueID).ToList())
                                {
                                    item.Api.Logout(true, true);
                                }
                            }
                            await Iras.Instance.RemoveProject(m_project);
                        }
                        Close();
                    }
                }
            }
        }
        /// <summary>
        /// Validates and stores the settings, and returns true only when the project was added or
        /// replaced. Missing entries, as in a WartungsBoxProj grid, fall back to the stored
        /// project's server, user and password. A new project has no stored values, so its entries
        /// must all be filled. Any empty value, or another project with the same server, shows an
        /// alert and returns false.
        /// </summary>
        async Task<bool> SaveProjectInToList()
        {
            string servertext = "";
            string nutzertext = "";
            string passworttext = "";
            bool boret = false;
            servertext = m_project?.UserSettings?.ServerUrl;
            nutzertext = m_project?.UserSettings?.UserName;
            passworttext = m_project?.UserSettings?.Password;

            // Entries are unfocused before their text is read.
            if (m_EntryServer != null) m_EntryServer.Unfocus();
            if (m_EntryNutzer != null) m_EntryNutzer.Unfocus();
            if (m_EntryPasswort != null) m_EntryPasswort.Unfocus();

            // Entry text overrides the stored values only when all three entries exist.
            if (m_EntryServer != null && m_EntryNutzer != null && m_EntryPasswort != null)
            {
                servertext = m_EntryServer.Text;
                nutzertext = m_EntryNutzer.Text;
                passworttext = m_EntryPasswort.Text;
            }
            IrasProject x = null;
            // WartungsBoxProj projects are neither checked for duplicate servers nor counted as
            // duplicates; the current project itself is left out as well.
            if (_settings.ProjectType != (int)IrasProject.ProjectType_e.WartungsBoxProj)
            {
                lock (Iras.Instance.ProjectLock)
                {
                    x = Iras.Instance.GetProjects().Where(p => p.UserSettings.ServerUrl == servertext && p.ProjectType != IrasProject.ProjectType_e.WartungsBoxProj).ToList().Where(p => p != m_project).FirstOrDefault();
                }
            }
            if (x != null)
            {
                await DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.ProjektExistiertSchon), Txt.Get(Text.Ok));
            }
            else
            {
                if ((string.IsNullOrEmpty(servertext) == false) &&
                    (string.IsNullOrEmpty(nutzertext) == false) &&
                    (string.IsNullOrEmpty(passworttext) == false))
                {
                    // Copies all control values into _settings before a project is built from it.
                    this.updateFromView();
                    // A project without a UniqueUrl counts as new and is added. Otherwise the old
                    // instance is replaced by a new one.
                    if (m_project == null || m_project.UniqueUrl == string.Empty)
                    {
                        NeuesProjekt = new IrasProject(_settings);
                        Iras.Instance.AddProject(NeuesProjekt);
                    }
                    else
                    {
                        NeuesProjekt = new IrasProject(_settings);
                        await Iras.Instance.ReplaceProject(m_project, NeuesProjekt);
                    }

                    // Later actions on this page, such as clear cache or delete, then work on the
                    // new instance.
                    m_project = NeuesProjekt;

                    if (NeuesProjekt?.UserSettings?.PushNotificationOff == false)
                        await this.DisplayAlert(Txt.Get(Text.DialogProjektNeueServerStartenTitel), Txt.Get(Text.DialogProjektNeueServerStartenText), "OK");
                    boret = true;
                }
                else
                {
                    await DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.DialogProjektFalscheEingabe), "OK");
                }


            }
            return boret;
        }

        /// <summary>
        /// Offers the notification sounds by name without extension and passes the choice to
        /// PrepearPlaySound. Errors are logged and not shown.
        /// </summary>
        async void m_changesound_Clicked(object sender, EventArgs e)
        {
            try
            {
                var soundNames = new List<string>();
                foreach (var item in Systemtools.NotificationSounds)
                {
                    var soundfile = item.Key;
                    soundNames.Add(soundfile.NameWithoutExt);
                }
                var selectsound = await DisplayActionSheet(Txt.Get(Text.DialogProjektSound), Txt.Get(Text.Abbrechen), null, soundNames.ToArray());

                PrepearPlaySound(selectsound);


            }
            catch (Exception exc)
            {
                Systemtools.ConsoleWriteLine(exc.ToString());

            }

        }
        /// <summary>
        /// Ignores null, empty and the cancel text. It maps the chosen name back to its file name
        /// with extension, or leaves it empty if nothing matches. It stops any preview still
        /// playing and plays the new one. The label changes only after the playback task has
        /// completed.
        /// </summary>
        private async void PrepearPlaySound(string strSound)
        {
            // select file with ext.
            string soundwithext = "";
            if (strSound != null && strSound != "" && strSound != Txt.Get(Text.Abbrechen))
            {
                foreach (var item in Systemtools.NotificationSounds)
                {
                    var soundfile = item.Key;
                    if (soundfile.NameWithoutExt == strSound)
                    {
                        soundwithext = soundfile.NameWithExt;
                        break;
                    }
                }

                if (m_soundcanceltoken != null)
                    m_soundcanceltoken.Cancel();
                m_soundcanceltoken = new CancellationTokenSource();

                await Systemtools.PlaysoundAsync(soundwithext, m_soundcanceltoken.Token);
                m_notificationsound.Text = soundwithext;
            }
        }
        /// <summary>
        /// The handler detaches itself while the dialog runs, so setting IsToggled in code does not
        /// call it again. Depending on the warning's answer, the switch is set back off. The
        /// WiFi-only switch is then enabled only while caching stays on.
        /// </summary>
        async void cacheProjectMedia_Toggled(object sender, ToggledEventArgs e)
        {
            m_cacheProjectMedia.Toggled -= cacheProjectMedia_Toggled;
            if (m_cacheProjectMedia.IsToggled == true)
            {
                if (await DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.WarningNetworkTrafficCost), Txt.Get(Text.Ja), Txt.Get(Text.Nein)))
                {
                    m_cacheProjectMedia.IsToggled = false;
                }
            }
            m_cacheProjectMedia.Toggled += cacheProjectMedia_Toggled;
            m_onlyWiFi.IsEnabled = m_cacheProjectMedia.IsToggled;
        }
        void m_openproject_Clicked(object sender, EventArgs e)
        {
            updateFromView();
            if (Uri.TryCreate((_settings.IsHttpsEnabled ? "https://" : "http://") + _settings.ServerUrl, UriKind.Absolute, out Uri uri))
                Device.OpenUri(uri);
            

        }
        /// <summary>
        /// Waits on a worker thread for one UDP datagram on port 8513 from any sender, and offers
        /// the sender's address as the server. The static client is closed and replaced first, so
        /// only one listener binds the port. Errors such as a failed bind are swallowed. Runs when
        /// the server entry is empty.
        /// </summary>
        private async void SearchIP()
        {
            await Task.Run(() =>
            {
                try
                {
                    int port = 8513;

                    m_updclient?.Close();
                    m_updclient = new UdpClient();
                    m_updclient.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, port));

                    var from = new System.Net.IPEndPoint(0, 0);
                    // Receive blocks this worker thread until one datagram arrives. Close() closes
                    // m_updclient, which ends the wait (on Android with an exception that the
                    // empty catch swallows).
                    var recvBuffer = m_updclient.Receive(ref from);
                    // On Linux, Close() ends the wait with an empty datagram instead.
                    if (recvBuffer.Length == 0)
                        return;
                    // The alert and the entry must be touched on the main thread. The address is
                    // applied only when the user agrees.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), "Es wurde eine Box mit der IP Addresse " + from.Address.ToString() + " in ihrem Netzwerk gefunden, Addresse übernehmen?", Txt.Get(Text.Ja), Txt.Get(Text.Nein)))
                        {
                            m_EntryServer.Text = from.Address.ToString();
                        }
                    });
                    // Logs the sender address and the payload decoded as UTF-8.
                    System.Console.WriteLine(from.Address.ToString() + " " + System.Text.Encoding.UTF8.GetString(recvBuffer));
                }
                catch (Exception)
                {

                }

            });
        }
        /// <summary>
        /// The inverse of updateFromView. Its type checks match the blocks CreateSettingsGrid
        /// built, because the controls of other blocks are null. It also sets the header title and
        /// the cache size, and starts SearchIP when the server text is empty.
        /// </summary>
        public void updateViewFromProject()
        {

            if ((_settings.ProjectType == (int)IrasProject.ProjectType_e.ServerBox) ||
                (_settings.ProjectType == (int)IrasProject.ProjectType_e.WartungsBoxProj) ||
                (_settings.ProjectType == (int)IrasProject.ProjectType_e.IrasPlus))
            {
                
                m_SwNotifyOnFire.IsToggled = _settings.NofifyOnlyFire;
                m_SwNofifyOnComming.IsToggled = _settings.NotifyOnlyComming;
                m_SwPushOff.IsToggled = _settings.PushNotificationOff;
                m_cacheProjectMedia.IsToggled = _settings.CacheAllMedia;
                // Enabled before its value is set, matching the caching state.
                m_onlyWiFi.IsEnabled = m_cacheProjectMedia.IsToggled;
                m_onlyWiFi.IsToggled = _settings.CacheOnlyInWiFi;
                m_pollWhenNotSelected.IsToggled = _settings.PollWhenNotSelected;
                m_notificationsound.Text = _settings.NotificationSound;
                if (m_SpracheAusgabeRevisionsEreignis != null)
                    m_SpracheAusgabeRevisionsEreignis.IsToggled = _settings.SprachAusgabeBeiRevision;
                if (m_SpracheSteuergruppen != null)
                    m_SpracheSteuergruppen.IsToggled = _settings.SprachAusgabeSteuergruppen;
                m_DINFeuerSound.IsToggled = _settings.DINFeuerSound;
                m_notifyOnDisconnect.IsToggled = _settings.NotifyOnDisconnect;
                m_allwaysPolling.IsToggled = _settings.AllwaysPolling;

            }

            if ((_settings.ProjectType == (int)IrasProject.ProjectType_e.ServerBox) ||
                (_settings.ProjectType == (int)IrasProject.ProjectType_e.WartungsBox) ||
                (_settings.ProjectType == (int)IrasProject.ProjectType_e.IrasPlus))

            {
                m_SwUseSsl.IsToggled = _settings.IsHttpsEnabled;
                m_SwUseUnknownSsl.IsToggled = _settings.IsUnknownHttpsEnabled;
                m_EntryServer.Text = _settings.ServerUrl;
                m_EntryNutzer.Text = _settings.UserName;
                m_EntryPasswort.Text = _settings.Password;

                // Only an empty string starts discovery; null does not.
                if (m_EntryServer.Text == "")
                {
                    SearchIP();
                }
            }
            if (m_headerpage != null)
            {
                // The title shows the API version when one is known, for example "  Hall
                // (<ApiVersion text> 3)". Without a version it falls back to the project name,
                // then the server address, then the new-project text.
                if (m_project != null && m_project.Api.ApiVersion > 0)
                {
                    m_headerpage.Title = "  " + _settings.ProjectName  + " (" +  Txt.Get(Text.ApiVersion) + " " + m_project.Api.ApiVersion.ToString() + ")";
                }
                else
                {
                    if (_settings.ProjectName != "")
                    {
                        m_headerpage.Title = "  " + _settings.ProjectName;
                    }
                    else if (_settings.ServerUrl != "")
                    {
                        m_headerpage.Title = "  " + _settings.ServerUrl;
                    }
                    else
                    {
                        m_headerpage.Title = "  " + Txt.Get(Text.DialogProjektNeuesProjekt);
                    }
                }
            }
            
            if ((_settings.ProjectType == (int)IrasProject.ProjectType_e.ServerBox) ||
                (_settings.ProjectType == (int)IrasProject.ProjectType_e.WartungsBoxProj) ||
                (_settings.ProjectType == (int)IrasProject.ProjectType_e.IrasPlus))
            {
                if (m_project != null)
                {
                    m_cachesize.Text = getSizeString(m_project.CachedMediaFileSize);
                }
            }
        }

        /// <summary>
        /// Uses binary steps of 1024. Two decimals are shown above bytes, with the current
        /// culture's decimal separator. For example, 1536 gives "1.50 KB", 3221225472 gives "3.00
        /// GB" and 500 gives "500 Bytes".
        /// </summary>
        private string getSizeString(long _size)
        {
            if (_size >= 1024 * 1024 * 1024)
            {
                return string.Format("{0:0.00} GB", (double)_size / 1024 / 1024 / 1024);
            }
            else if (_size >= 1024 * 1024)
            {
                return string.Format("{0:0.00} MB", (double)_size / 1024 / 1024);
            }
            else if (_size >= 1024)
            {
                return string.Format("{0:0.00} KB", (double)_size / 1024);
            }
            else
            {
                return string.Format("{0:0} Bytes", _size);
            }

        }
        public void updateFromView()
        {
            if ((_settings.ProjectType == (int)IrasProject.ProjectType_e.ServerBox) ||
            (_settings.ProjectType == (int)IrasProject.ProjectType_e.WartungsBoxProj) ||
            (_settings.ProjectType == (int)IrasProject.ProjectType_e.IrasPlus))
            {
                
                _settings.NofifyOnlyFire = m_SwNotifyOnFire.IsToggled;
                _settings.NotifyOnlyComming = m_SwNofifyOnComming.IsToggled;
                _settings.PushNotificationOff = m_SwPushOff.IsToggled;
                _settings.PollWhenNotSelected = m_pollWhenNotSelected.IsToggled;
                _settings.AllwaysPolling = m_allwaysPolling.IsToggled;
                _settings.NotifyOnDisconnect = m_notifyOnDisconnect.IsToggled;
                _settings.NotificationSound = m_notificationsound.Text;
                _settings.CacheAllMedia = m_cacheProjectMedia.IsToggled;
                _settings.CacheOnlyInWiFi = m_onlyWiFi.IsToggled;
                if (m_SpracheAusgabeRevisionsEreignis != null)
                    _settings.SprachAusgabeBeiRevision = m_SpracheAusgabeRevisionsEreignis.IsToggled;
                else
                    _settings.SprachAusgabeBeiRevision = false;

                if (m_SpracheSteuergruppen != null)
                    _settings.SprachAusgabeSteuergruppen = m_SpracheSteuergruppen.IsToggled;
                else
                    _settings.SprachAusgabeSteuergruppen = false;

                _settings.DINFeuerSound = m_DINFeuerSound.IsToggled;

            }
            if ((_settings.ProjectType == (int)IrasProject.ProjectType_e.ServerBox) ||
                (_settings.ProjectType == (int)IrasProject.ProjectType_e.WartungsBox) ||
                (_settings.ProjectType == (int)IrasProject.ProjectType_e.IrasPlus))
            {
                _settings.IsHttpsEnabled = m_SwUseSsl.IsToggled;
                _settings.IsUnknownHttpsEnabled = m_SwUseUnknownSsl.IsToggled;
                // The https check runs first because it is one character longer; the http check
                // then sees the already shortened text.
                _settings.ServerUrl = m_EntryServer.Text ?? "";
                if (_settings.ServerUrl.ToLower().StartsWith("https://"))
                {
                    _settings.ServerUrl = _settings.ServerUrl.Remove(0, 8);
                }
                if (_settings.ServerUrl.ToLower().StartsWith("http://"))
                {
                    _settings.ServerUrl = _settings.ServerUrl.Remove(0, 7);
                }
                _settings.UserName = m_EntryNutzer.Text;
                _settings.Password = m_EntryPasswort.Text;
            }
        }
        /// <summary>
        /// After confirmation, it rebuilds the cache of a stored project, one with a UniqueUrl. The
        /// overview manager is stopped and reset before the cached files are deleted from the
        /// database. It is then started and reloaded, the media are cached again, and the new size
        /// is shown.
        /// </summary>
        async void m_cacheloeschen_Clicked(object sender, EventArgs e)
        {
            var answer = await DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.CacheLoeschenWarnung), Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonAbbrechen));
            if (answer)
            {
                if (m_project != null && m_project.UniqueUrl != string.Empty)
                {
                    // Shown while the rebuild runs.
                    m_cachesize.Text = "deleting";

                    await m_project.Api.OverViewManager.Stop();
                    m_project.Api.OverViewManager.Reset();
                    await Db.Database.DeleteCachedProjectFilesAsync(m_project);
                    m_project.Api.OverViewManager.Start();
                    m_project.Api.OverViewManager.DBLoad();
                    await m_project.AlarmModel.CacheMediaFiles();

                    if (m_project != null)
                    {
                        m_cachesize.Text = getSizeString(m_project.CachedMediaFileSize);
                    }
                }
            }
        }

    }
}
