/*
 * Shows a list of generated documents, built from DocumentsCell rows, inside a transparent grid.
 * The list has no items until setProject binds it to the project's document collection.
 */
using ZenteRen;
using Xamarin.Forms;

namespace XamarinTest.Controls
{
    public class GeneratedDocsControl : Grid
    {

        ListView m_listviewDocs;
        IrasProject m_project;

        public GeneratedDocsControl()
        {
            ColumnSpacing = 0;
            BackgroundColor = Color.Transparent;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            RowSpacing = -5;

            RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });

            m_listviewDocs = new ListView(GlobalSettings.ListViewCachingStrategy) 
            { RowHeight = 35, ItemTemplate=new DataTemplate(typeof(DocumentsCell)), BackgroundColor = IrasColors.GliederungselementBackground ,Margin =new Thickness( 5)              
            };

            Help.CreateHelper(this, m_listviewDocs, "Gendocs_gendocslist", 0, 0, 2, 1);

        }


        /// <summary>
        /// Points the list at the project's OberservableGenDocs collection. Each later call
        /// replaces the previous binding. A null project throws before anything is assigned.
        /// </summary>
        internal void setProject(IrasProject _proj)
        {
            m_project = _proj;

            m_listviewDocs.ItemsSource = _proj.AlarmModel.Api.OberservableGenDocs;
        }
    }
}
