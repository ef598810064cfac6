/*
 * Lists projects and passes add, remove and activate actions to ProjectSettingsController. The
 * page itself only sets its title and binds to the view model. ProjektListe holds BindableProject
 * items, and SelectedProject tracks the chosen one. Whenever the selection changes it also
 * announces ProjectAvailable, so controls that depend on having a selection update together with
 * it.
 */
using NoRA.Helper;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using NoRA.Controller;

namespace NoRA.View
{
    public partial class ProjectSettingsPage : ContentPage
    {
        public ProjectSettingsPage(ProjectSettingsViewModel viewModel)
        {
            InitializeComponent();

            Title = "Project settings";

            BindingContext = viewModel;
        }
    }

    /// <summary>
    /// ProjektListe starts empty in the constructor. Because it is an ObservableCollection, items
    /// added later appear in a bound list without any property notification.
    /// </summary>
    public class ProjectSettingsViewModel : INotifyPropertyChanged
    {
        #region Comands
        ProjectSettingsController controller;
        public ProjectSettingsViewModel(ProjectSettingsController controller)
        {
            this.controller = controller;
            ProjektListe = new ObservableCollection<BindableProject>();
        }

        /// <summary>
        /// The setter raises no PropertyChanged, so views follow changes through the collection's
        /// own events, not through reassignment.
        /// </summary>
        public ObservableCollection<BindableProject> ProjektListe { get; set; }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #region Parameter

        private BindableProject _SelectedProject;
        public BindableProject SelectedProject
        {
            get
            {
                return _SelectedProject;
            }
            set
            {
                if (value != _SelectedProject)
                {
                    _SelectedProject = value;
                    OnPropertyChanged("SelectedProject");
                    // ProjectAvailable is derived from _SelectedProject, so it is announced
                    // alongside it. Going from null to a project flips it from false to true.
                    OnPropertyChanged("ProjectAvailable");
                }
            }
        }

        /// <summary>
        /// True exactly when a project is selected; assigning to this property changes nothing.
        /// </summary>
        public bool ProjectAvailable
        {
            get
            {
                if (_SelectedProject == null)
                    return false;

                return true;
            }
            set
            {

            }
        }

        #endregion

        #region Command

        ICommand _okCommand;

        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    // This command has no canExecute and is always enabled. The selection is not
                    // passed along, because SetActiveProject takes no arguments.
                    _okCommand = new Command(() =>
                    {
                        controller.SetActiveProject();
                    });
                }
                return _okCommand;
            }
        }

        ICommand _AddProjectCommand;

        public ICommand AddProjectCommand
        {
            get
            {
                if (_AddProjectCommand == null)
                {
                    _AddProjectCommand = new Command(() =>
                    {
                        controller.AddProject();
                    });
                }
                return _AddProjectCommand;
            }
        }

        ICommand _RemoveProjectCommand;
        public ICommand RemoveProjectCommand
        {
            get
            {
                if (_RemoveProjectCommand == null)
                {
                    // The command parameter goes to RemoveProject unchanged, including null.
                    _RemoveProjectCommand = new Command((project) =>
                    {
                        controller.RemoveProject(project);
                    });
                }
                return _RemoveProjectCommand;
            }
        }


        #endregion

    }
}
