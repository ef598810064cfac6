/*
 * Declares opening a project's settings in a browser and closing them again.
 */
namespace ZenteRen
{
    public interface ISettingsLauncher
    {
        void OpenProjectInBrowser(IrasProjectUserSettingsWB settings);
        void CloseProjectSettings();
    }
}
