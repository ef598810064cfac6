/*
 * An image item for the navigation bar with a width of 80 and the shared navigation bar height.
 * ID, Selectable and Selected only store values and do not change how the item looks.
 */
using Xamarin.Forms;

namespace XamarinTest
{
    class NavBarImgItem : ImageClassUsed, INavBarItem
    {
        public NavBarImgItem()
        {
            this.WidthRequest = 80;
            this.HeightRequest = Controls.Sizes.NavBarElementsHeight;
        }

        #region INavBarItem Member

        public int ID
        {
            get;
            set;
        }

        public Color BackColor
        {
            get
            {
                return this.BackgroundColor;
            }
        }

        public View BaseView
        {
            get
            {
                // The image is its own base view, unlike the text item, which hands out its inner
                // label.
                return this;
            }

        }

        public bool Selectable
        {
            get;set;
        }

        public bool Selected
        {
            get;set;
        }

        #endregion
    }

}
