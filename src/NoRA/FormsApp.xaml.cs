using System;
using System.IO;
using System.Threading.Tasks;
using ZenteRen;
using ZenteRen.IrasBasicCommon.ServerBox;
using ZenteRen.IrasBasicCommon.Utility;
using NoRA.Controller;
using NoRA.Model;
using NoRA.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace NoRA
{
    public partial class App : IrasFormsApp, IIrasProjectChangeListener, INoraIras
    {
        private IActivityState _activityState;

        public static ProjectSettingsController ProjectSettingsController { get; private set; }
        static RootPage RootPage;
        /// <summary>
        /// RootPage is static and set only once an App has been constructed; before that the menu
        /// counts as closed and setting it does nothing. Side by side (landscape) the menu is
        /// always shown and cannot be changed, so setting it does nothing then either.
        /// </summary>
        public static bool MenuIsPresented { get { return RootPage != null && RootPage.IsPresented; } set { if (RootPage != null && ((IFlyoutPageController)RootPage).CanChangeIsPresented) RootPage.IsPresented = value; } }

        public App(IActivityState activityState) : base(activityState)
        {
            // Logging is set up before the pages are built. The project listener is registered
            // only after InitMVC, because SelectedProjectChanged writes RootPage.Detail.
            InitializeComponent();
            _activityState = activityState;
            SetupLog();
            // The project list page reads the projects from the database already.
            ZenteRen.Db.Database.InitDB();
            InitMVC();
            InitProject();
        }

        private void InitMVC()
        {

            RootPage = new RootPage();
            RootPage.Master = CreateProjectsPage();
            // The detail page runs on the empty project until a project is selected.
            RootPage.Detail = CreateMainPage(IrasProject.Empty);
            MainPage = RootPage;
        }
        private MainPage CreateMainPage(IrasProject project)
        {
            BedienungSender bedienungSender = new BedienungSender(project.Api);
            NotifierBmzModel model = new NotifierBmzModel(project.Api);
            DisplayController controller = new DisplayController(model, bedienungSender, this);

            MainViewModel viewModel = new MainViewModel(controller, project.Api);
            // The controller and the view model reference each other, so the view is attached only
            // after the view model exists.
            controller.SetView(viewModel);
            // Only the stand-alone app has the project list to open from the panel.
            viewModel.ShowProjectSettingsButton = true;
            return new MainPage(viewModel);
        }
        private NoRA.View.ProjectSettingsPage CreateProjectsPage()
        {
            ProjectSettingsController controller = new ProjectSettingsController();
            ProjectSettingsViewModel viewModel = new ProjectSettingsViewModel(controller);
            controller.SetViewModel(viewModel);
            ProjectSettingsController = controller;

            NoRA.View.ProjectSettingsPage page = new NoRA.View.ProjectSettingsPage(viewModel);
            // Update runs after SetViewModel, so the view model receives the first data.
            controller.Update();
            return page;
        }

        private void InitProject() {
            Iras.Instance.ProjectChangeListener = this;
            Iras.Instance.GetProjects();
        }
        private void SetupLog()
        {
            string path = Path.Combine(Systemtools.GetStoragePath(), "nora.log");
            ZenteRen.Log.AddFilter(LogCategory.ApiDetail);
            ZenteRen.Log.AddFilter(LogCategory.Api);
            ZenteRen.Log.AddFilter(LogCategory.EventsRecieved);
            ZenteRen.Log.AddFilter(LogCategory.GeneralDetail);
            ZenteRen.Log.AddFilter(LogCategory.DB);
            ZenteRen.Log.AddFilter(LogCategory.UI);
            ZenteRen.Log.AddFilter(LogCategory.Launch);
            ZenteRen.Log.AddFilter(LogCategory.Project);
        }




        public void SelectedProjectChanged(IrasProject project)
        {
            // Each selection builds a new page with its own model and controller; nothing is
            // reused from the previous page. The poll thread reports the change, so the page is
            // built on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The shown project's model loads its overview, as in the main app.
                Iras.Instance.ModelProject = project;
                RootPage.Detail = CreateMainPage(project);
            });
        }

        public void ProjectListChanged()
        {
        }
        /// <summary>
        /// The "Wartung" key closes the stand-alone panel app.
        /// </summary>
        public void CloseNora()
        {
            _activityState.Finish();
        }
    }
    public class IrasFormsApp: Application {
        private bool _appIsRunning;
        private int _pollLoop;
        private IActivityState _activityState;

        public IrasFormsApp(IActivityState activityState) {
            _activityState = activityState;
        }
        private void StartPollTask() {
            // The loop runs while _appIsRunning is true and ends at its next check after OnSleep
            // clears the flag; a newer loop (OnResume soon after OnSleep) ends the older one.
            int loop = ++_pollLoop;
            Task.Factory.StartNew(async () => {
                while (_appIsRunning && loop == _pollLoop) {
                    // The delay comes first, so the first DoWork call happens half a second after
                    // start or resume.
                    await Task.Delay(500);
                    // Iras polls in the foreground rhythm only while the activity is in front.
                    Systemtools.AppInForeground = ActivityHasFocus;
                    Iras.Instance.DoWork();
                }
            });
        }
        public bool ActivityHasFocus {
            get { return _activityState.ActivityHasFocus; }
        }
        protected override void OnStart() {
            _appIsRunning = true;
            this.StartPollTask();
        }

        protected override void OnSleep() {
            _appIsRunning = false;
        }

        protected override void OnResume() {
            _appIsRunning = true;
            this.StartPollTask();
        }

    }
}
