/*
 * Mirrors the projects held by Iras.Instance into the view model's ProjektListe as BindableProject
 * wrappers, and carries out selection, activation, adding and removal against Iras.Instance.
 * SetViewModel must come first: Update does nothing without a view model, while SetActiveProject
 * and AddProject read it without a check. Each of the three changing actions that goes through
 * ends with Update, which rebuilds the list and reselects the active project.
 */
using System;
using System.Linq;

using NoRA.View;
using NoRA.Helper;

using ZenteRen;
using ZenteRen.Api;

namespace NoRA.Controller
{
    public class ProjectSettingsController
    {
        private ProjectSettingsViewModel _viewModel;

        public ProjectSettingsController()
        {
        }

        public void SetViewModel(ProjectSettingsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Clears and refills the list while holding ProjectLock, then selects the wrapper of the
        /// active project, or null when none matches.
        /// </summary>
        public void Update()
        {
            if (_viewModel != null)
            {
                BindableProject activeProject = null;

                _viewModel.ProjektListe.Clear();

                lock (Iras.Instance.ProjectLock)
                {
                    foreach (var project in Iras.Instance.GetProjects())
                    {
                        var bindableProject = new BindableProject(project);

                        if (bindableProject.OriginalProject == Iras.Instance.ActiveProject)
                        {
                            activeProject = bindableProject;
                        }

                        _viewModel.ProjektListe.Add(bindableProject);
                    }
                }
                _viewModel.SelectedProject = activeProject;
            }
        }

        /// <summary>
        /// Logs out of all projects, replaces the selected project with a new IrasProject made from
        /// its user settings, and makes the new one active with its login flags reset. The menu is
        /// closed even when nothing is selected.
        /// </summary>
        public async void SetActiveProject()
        {
            var project = _viewModel.SelectedProject;

            if (project != null)
            {
                Iras.Instance.LogoutAllProjects();

                var newProject = new IrasProject(project.GetUserSettings(), true, false);

                await Iras.Instance.ReplaceProject(project.OriginalProject, newProject);

                Iras.Instance.ActiveProject = newProject;
                Iras.Instance.ActiveProject.LoginIncorrect = false;
                Iras.Instance.ActiveProject.Banned = false;
                
                Update();
            }
            App.MenuIsPresented = false;
        }

        public void AddProject()
        {
            // A new project has no settings and starts marked as login-incorrect.
            var project = new IrasProject((IrasProjectUserSettingsWB)null, true, false) { LoginIncorrect = true };

            Iras.Instance.AddProject(project);
            Update();

            // Single throws unless exactly one wrapper refers to the new project.
            _viewModel.SelectedProject = _viewModel.ProjektListe.Where(p => p.OriginalProject == project).Single();
        }

        public async void RemoveProject(object project)
        {
            // Arguments that are not a BindableProject are ignored.
            var bindableProject = project as BindableProject;

            if (bindableProject != null)
            {
                await Iras.Instance.RemoveProject(bindableProject.OriginalProject);

                Update();
            }
        }
    }
}
