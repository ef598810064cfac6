/*
 * A text item for the navigation bar: a 3×3 grid with a label in the middle cell. Setting Selected
 * or Selectable stores the flag and then recolours the background and the label text through
 * updateColors. BaseView returns the label rather than the grid, and Text reads and writes the
 * label's text.
 */
using System;
using Xamarin.Forms;

namespace XamarinTest
{
    class NavBarTextItem : Grid, INavBarItem
    {
        private Label m_textlbl;
        private bool m_selectable;
        private bool m_selected;        
        public static int WidthReq = 200;

        public NavBarTextItem ()
        {
            this.HorizontalOptions = LayoutOptions.StartAndExpand;
            this.VerticalOptions = LayoutOptions.StartAndExpand;
            this.HeightRequest = Controls.Sizes.NavBarElementsHeight;

            // The star rows above and below the auto-sized middle row share the spare height,
            // which centres the label vertically.
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // The two 15-unit outer columns pad the label on the left and the right, and the auto
            // middle column sizes to the text.
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });

            this.m_textlbl = new Label { FontSize = Controls.Sizes.NavBarFontSize };
            this.Children.Add(this.m_textlbl,1,1);
            // The item starts with the selected background even though m_selected is false. This
            // lasts until Selected or Selectable is first assigned, which calls updateColors.
            this.BackgroundColor = ZenteRen.IrasColors.NavItemhintergrundSelected;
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

        /// <summary>
        /// Callers get the inner label, not the grid, so anything they apply to BaseView affects
        /// only the text and not the padded background.
        /// </summary>
        public View BaseView
        {
            get
            {
                return this.m_textlbl;
            }

        }

        public bool Selectable
        {
            get
            {
                return this.m_selectable;
            }

            set
            {
                this.m_selectable = value;

                if (m_textlbl.Text == "Abschaltung")
                    Console.WriteLine("");
                this.updateColors();
            }
        }

        /// <summary>
        /// Selection wins: a selected item uses the selected colours whatever Selectable is. An
        /// unselected item always gets the unselected background, and its text uses the active
        /// colour only when it is selectable, otherwise the inactive colour.
        /// </summary>
        private void updateColors()
        {
            if (this.m_selected)
            {
                this.BackgroundColor = ZenteRen.IrasColors.NavItemhintergrundSelected;
                m_textlbl.TextColor = ZenteRen.IrasColors.NavElementActiveTextSelected;
            }
            else
            {
                this.BackgroundColor = ZenteRen.IrasColors.NavItemhintergrundUnselected;
                if (this.m_selectable)
                    m_textlbl.TextColor = ZenteRen.IrasColors.NavElementActiveTextUnselected;
                else
                    m_textlbl.TextColor = ZenteRen.IrasColors.NavElementInActiveText;
            }
        }

        public bool Selected
        {
            get
            {
                return this.m_selected;
            }

            set
            {
                this.m_selected = value;
                this.updateColors();
            }
        }

        public string Text
        {
            get
            {
                return this.m_textlbl.Text;
            }

            set
            {
                this.m_textlbl.Text = value;
            }
        }

        #endregion
    }

}
