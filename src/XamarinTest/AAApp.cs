/*
 * Sets up the Xamarin.Forms application. The constructor picks the colour theme from settings,
 * publishes itself in the static Instance, and shows IRASMainPage inside a NavigationPage with its
 * bar hidden. On start and on resume it counts the projects under the shared project lock. It
 * opens the main page's drawer when there is more than one project and Popout is set.
 * getAssemblyFile and GetResourceIMG turn a short file name into the full name of an embedded
 * resource, and the resource list is cached on first use.
 */
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace XamarinTest
{
    
    public class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Set near the end of the constructor. A second construction only logs a message and then
        /// overwrites it with the new App.
        /// </summary>
        public static App Instance = null;
        public static double DisplayScreenWidth;
        public static double DisplayScreenHeight;
        public static double DisplayScaleFactor;

        public App()
        {
            XamarinTest.Droid.MainActivity.Instance.TimeStampLog("Start App");
            if (Instance != null)
            {
                ZenteRen.IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("app instanz existiert schon!");
            }

            #region IRAS - Theme anfangs einstellen
            try
            {

                // The IRAS theme is set first as the fallback. If Settings.Theme names no member
                // of Theme_e, Enum.Parse throws, the catch only logs it, and this value stays.
                ZenteRen.IrasColors.CurrentTheme = ZenteRen.IrasColors.Theme_e.IRAS;

                ZenteRen.IrasColors.CurrentTheme = (ZenteRen.IrasColors.Theme_e) System.Enum.Parse(typeof(ZenteRen.IrasColors.Theme_e), Settings.Theme);
            }
            catch (System.Exception e)
            {
                ZenteRen.IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine(e.ToString());
            }
            #endregion
            Instance = this;            
            var navigstionPage = new NavigationPage(new IRASMainPage());
            NavigationPage.SetHasNavigationBar(navigstionPage, false);
            
            MainPage = navigstionPage;
            XamarinTest.Droid.MainActivity.Instance.TimeStampLog("Ende App");
        }

        // Suche Ressource im Assembly
        private static List<string> m_assemlypaths = null;
        /// <summary>
        /// Returns the first manifest resource name that contains "." plus the given name, or an
        /// empty string when none does. For example, "logo.png" would match
        /// "XamarinTest.Images.logo.png". The name list is read once from the assembly holding
        /// ProjectListCell and kept in m_assemlypaths.
        /// </summary>
        public static string getAssemblyFile(string _file)
        {
            if (m_assemlypaths == null) 
            {
                m_assemlypaths = new List<string>();
                var asse = typeof(ProjectListCell).GetTypeInfo().Assembly;
                foreach (var res in asse.GetManifestResourceNames())
                {
                    m_assemlypaths.Add(res);
                }

            }
            var found = m_assemlypaths.Where(x => x.Contains("." + _file)).FirstOrDefault();
            if (found!=null)
            {
                return found;
            }
            else
            {
                return "";
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            int projcount;
            // The project count is taken while holding Iras.Instance.ProjectLock. The drawer is
            // opened only for two or more projects with Popout set; otherwise it is left as it is.
            lock (ZenteRen.Iras.Instance.ProjectLock)
            {
                projcount = ZenteRen.Iras.Instance.GetProjects().Count;
            }

            if (projcount > 1 && ZenteRen.Iras.Instance.Popout) IRASMainPage.Instance.DrawerShown = true;
        }


        protected override void OnResume()
        {
            base.OnResume();
            int projcount;
            // Same check as OnStart, so coming back to the app reopens the drawer under the same
            // conditions.
            lock (ZenteRen.Iras.Instance.ProjectLock)
            {
                projcount = ZenteRen.Iras.Instance.GetProjects().Count;
            }

            if (projcount > 1 && ZenteRen.Iras.Instance.Popout) IRASMainPage.Instance.DrawerShown = true;
        }

        public static ImageSource GetResourceIMG(string _file)
        {
            // An unmatched name reaches FromResource as an empty resource name.
            return ImageSource.FromResource(getAssemblyFile(_file), typeof(App));
        }
        
    }

    
    public class WebCamWebView : WebView
    {
        public WebCamWebView()
        {
            
        }
    }

    
}
