/*
 * Carries a checklist string together with its IrasProject as plain settable properties.
 */
using ZenteRen;
namespace XamarinTest
{
    public class PageTaskData
    {
        public string Checklist { get; set; }
        public IrasProject Project { get; set; }
    }
}
