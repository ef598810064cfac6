/*
 * Lays a half-transparent grey overlay and a red activity spinner over a cached image, so the
 * image can be shown as busy. The Source bindable property passes each new value to the inner
 * image, and the Source and GestureRecognizers members read and write that image directly. Setting
 * IsBusy shows or hides the overlay and the spinner together.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace XamarinTest.Controls
{
	/// <summary>
	/// A plain CachedImage subclass with no added behaviour, used as the bottom layer of the
	/// container.
	/// </summary>
	public class ImageClassUsedContainer : CachedImage
	{
		public ImageClassUsedContainer() : base()
		{

		}
	}
	public class ImgSpinCointainer : ContentView
	{
		ImageClassUsedContainer m_img;
		ActivityIndicator m_indicator;
		BoxView m_greytransp;

		static void ImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((ImgSpinCointainer)bindable).Source = (ImageSource)newValue;
		}
		public ImageSource Source
		{
			get { return m_img.Source; }
			set { m_img.Source = value; }
		}
		public IList<IGestureRecognizer> GestureRecognizers { get { return m_img.GestureRecognizers; } }


		/// <summary>
		/// A two-way bindable property whose change handler writes the new value into the inner
		/// image, so bound values reach the image that is drawn.
		/// </summary>
		public static BindableProperty SourceProperty = BindableProperty.Create(
		propertyName: "Source",
		returnType: typeof(ImageSource),
		declaringType: typeof(ImgSpinCointainer),
		defaultValue: default(ImageSource),
		defaultBindingMode: BindingMode.TwoWay,
		propertyChanged: ImageSourcePropertyChanged);

		private bool m_isbusy;
		public bool IsBusy
		{
			get
			{
				return m_isbusy;
			}
			set
			{
				m_isbusy = value;
				// The overlay and spinner visibility always follow the same flag, so the grey wash
				// never shows without the spinner.
				m_indicator.IsVisible = m_isbusy;
				m_indicator.IsRunning = m_isbusy;
				m_indicator.IsEnabled = m_isbusy;
				m_greytransp.IsVisible = m_isbusy;

			}
		}
		public ImgSpinCointainer(double _indicatorsize = 100)
		{
			AbsoluteLayout layout = new AbsoluteLayout();
			m_img = new ImageClassUsedContainer();
			m_greytransp = new BoxView { BackgroundColor = new Color(0.5, 0.5, 0.5, 0.5), IsVisible = false };
			m_indicator = new ActivityIndicator { Color = Color.Red, IsVisible = false, IsEnabled = false, IsRunning = false };
			// Children added later are drawn on top, so the order is image, then overlay, then
			// spinner.
			layout.Children.Add(m_img, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(m_greytransp, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			// The indicator size is a percentage of the container and is centred by proportional
			// layout: a size of 50 gives (0.25, 0.25, 0.5, 0.5), and 100 fills the whole area.
			layout.Children.Add(m_indicator, new Rectangle(0.5 - (_indicatorsize / 2) / 100, 0.5 - (_indicatorsize / 2) / 100, _indicatorsize / 100, _indicatorsize / 100), AbsoluteLayoutFlags.All);
			Content = layout;
		}

		private void ImgSpinCointainer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IsBusy))
			{

			}
		}
	}
}
