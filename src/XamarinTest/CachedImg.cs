/*
 * Shows one image source through two ImgSpinCointainer views stacked in the same grid cell. Source
 * pushes an image into both views at once, while CachedSource alternates between them by hiding
 * one view and showing the other. The visible and hidden views swap on every CachedSource
 * assignment.
 */
using XamarinTest.Controls;
using Xamarin.Forms;

namespace XamarinTest
{
	public class CachedImg : Grid
	{
        public bool IsBusy
        {
            // Reads only the first view's flag; the setter keeps both views equal, so either one
            // would give the same answer.
            get { return m_img_1.IsBusy; }
            set { m_img_1.IsBusy = value; m_img_2.IsBusy = value; }
        }
        public ImageSource Source
        {
            set
            {
                m_img_1.Source = value;
                m_img_2.Source = value;
                this.IsBusy = false;
            }
        }

        public ImageSource CachedSource
        {
            set
            {
                // The new source goes into the view being hidden, and the view made visible is the
                // one loaded on the previous call. With m_imgnr 0, view 1 is hidden and receives
                // the source while view 2 is shown.
                switch (m_imgnr)
                {
                    case 0:
                        m_img_1.IsVisible = false;
                        m_img_2.IsVisible = true;
                        m_img_1.Source = value;
                        m_img_1.IsBusy = false;
                        break;
                    case 1:
                        m_img_2.IsVisible = false;
                        m_img_1.IsVisible = true;
                        m_img_2.Source = value;
                        m_img_2.IsBusy = false;
                        break;
                    default:
                        break;
                }
                // Toggles 0 → 1 → 0, so each assignment flips which view is on top.
                m_imgnr = (m_imgnr + 1) % 2;
            }
        }

		public CachedImg(double indicatorsize = 100)
		{

			RowSpacing = 0;
			ColumnSpacing = 0;
			m_img_1 = new ImgSpinCointainer(indicatorsize);
			m_img_2 = new ImgSpinCointainer(indicatorsize);

			this.Children.Add(m_img_1,0,0);
			this.Children.Add(m_img_2,0,0);

		}

		ImgSpinCointainer m_img_1;
		ImgSpinCointainer m_img_2;

		int m_imgnr;
	}
}
