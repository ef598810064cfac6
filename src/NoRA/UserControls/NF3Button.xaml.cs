/*
 * Builds a round, tappable image button from layered parts: backgroundBtn carries color, corner
 * radius and the press animation, imageBtn on top takes taps, image, command and gloss settings,
 * and btnLabel shows the text. Each public bindable property stores its value on this control, and
 * OnPropertyChanged copies a changed value onto the matching inner element by property name.
 * Resizing recomputes the corner radius, which reaches backgroundBtn through that same forwarding
 * path. A tap plays a sound and runs a half-second shrink-and-bounce scale animation on
 * backgroundBtn, then resets its scale.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NoRA.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NF3Button : XFControls.AspectRatioView
	{
		#region Public Properties
		/// <summary>
		/// Xamarin.Forms raises no property change for a default value, so a default such as the
		/// white background is not copied to backgroundBtn until a value is set or bound.
		/// </summary>
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(propertyName: nameof(BackgroundColor), returnType: typeof(Xamarin.Forms.Color), declaringType: typeof(NF3Button), defaultValue: Xamarin.Forms.Color.White);
		public static readonly BindableProperty ImageProperty = BindableProperty.Create(propertyName: nameof(Image), returnType: typeof(string), declaringType: typeof(NF3Button));
		public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(propertyName: nameof(InputTransparent), returnType: typeof(bool), declaringType: typeof(NF3Button), defaultValue: false);
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(propertyName: nameof(CornerRadius), returnType: typeof(int), declaringType: typeof(NF3Button), defaultValue: 3);
		public static readonly BindableProperty ImagePaddingProperty = BindableProperty.Create(propertyName: nameof(ImagePadding), returnType: typeof(string), declaringType: typeof(NF3Button), defaultValue: string.Empty);
		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(propertyName: nameof(HasShadow), returnType: typeof(bool), declaringType: typeof(NF3Button), defaultValue: false);
		public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(propertyName: nameof(ShadowColor), returnType: typeof(Xamarin.Forms.Color), declaringType: typeof(NF3Button), defaultValue: Xamarin.Forms.Color.Black);
		public static readonly BindableProperty HasGlossProperty = BindableProperty.Create(propertyName: nameof(HasGloss), returnType: typeof(bool), declaringType: typeof(NF3Button), defaultValue: true);
		public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(propertyName: "VerticalOptions", returnType: typeof(Xamarin.Forms.LayoutOptions), declaringType: typeof(NF3Button), defaultValue: Xamarin.Forms.LayoutOptions.Center);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(NF3Button), string.Empty);
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(NF3Button));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(NF3Button));

		public Xamarin.Forms.Color BackgroundColor
		{
			get { return (Xamarin.Forms.Color)GetValue(BackgroundColorProperty); }
			set { SetValue(BackgroundColorProperty, value); }
		}
		public string Image
		{
			get { return (string)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}
		public bool InputTransparent
		{
			get { return (bool)GetValue(InputTransparentProperty); }
			set { SetValue(InputTransparentProperty, value); }
		}
		/// <summary>
		/// Besides callers, NF3Button_SizeChanged writes this on every resize, and each write
		/// reaches backgroundBtn.CornerRadius through OnPropertyChanged.
		/// </summary>
		public int CornerRadius
		{
			get { return (int)GetValue(CornerRadiusProperty); }
			set
			{
				SetValue(CornerRadiusProperty, value);
			}
		}

		public new string ImagePadding
		{
			get { return (string)GetValue(ImagePaddingProperty); }
			set { SetValue(ImagePaddingProperty, value); }
		}
		public bool HasShadow
		{
			get { return (bool)GetValue(HasShadowProperty); }
			set { SetValue(HasShadowProperty, value); }
		}
		public Xamarin.Forms.Color ShadowColor
		{
			get { return (Xamarin.Forms.Color)GetValue(ShadowColorProperty); }
			set { SetValue(ShadowColorProperty, value); }
		}
		public bool HasGloss
		{
			get { return (bool)GetValue(HasGlossProperty); }
			set { SetValue(HasGlossProperty, value); }
		}
		public new Xamarin.Forms.LayoutOptions VerticalOptions
		{
			get { return (Xamarin.Forms.LayoutOptions)GetValue(VerticalOptionsProperty); }
			set { SetValue(VerticalOptionsProperty, value); }
		}
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}
		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}
        #endregion

        /// <summary>
        /// Handlers attach straight to imageBtn.Clicked, so they fire on the same taps as the
        /// internal ImageBtn_Clicked handler.
        /// </summary>
        public event EventHandler Clicked
        {
            add { imageBtn.Clicked += value; }
            remove { imageBtn.Clicked -= value; }
        }

        /// <summary>
        /// Holds only the most recent press animation; each tap replaces it.
        /// </summary>
        Animation backgroundAnimation;
        public NF3Button()
		{
			// InitializeComponent must run first because it creates imageBtn and backgroundBtn,
			// which the handler wiring below and every forwarding branch use.
			InitializeComponent();
			SizeChanged += NF3Button_SizeChanged;
            imageBtn.Clicked += ImageBtn_Clicked;
		}

        private async void ImageBtn_Clicked(object sender, EventArgs e)
        {
            // Three segments over the 500 ms length: 0–10% (50 ms) shrinks the scale from 1 to
            // 0.7, 10–40% (150 ms) grows it to 1.1, and 40–100% (300 ms) settles it back to 1.
            backgroundAnimation = new Animation
		{
			{ 0,   0.1, new Animation (v => backgroundBtn.Scale = v, 1, 0.7, Easing.Linear) },
			{ 0.1, 0.4, new Animation (v => backgroundBtn.Scale = v, 0.7, 1.1, Easing.CubicOut) },
			{ 0.4, 1.0, new Animation (v => backgroundBtn.Scale = v, 1.1, 1, Easing.SpringOut) } 
		};
            ZenteRen.IrasBasicCommon.Utility.Systemtools.PlaySound("beep.mp3");
            // Runs once, since repeat returns false, under the handle "A1" with a frame every 10
            // ms, about 50 frames in all; AbortAnimation below finds it by that handle.
            backgroundAnimation.Commit (backgroundBtn, "A1", 
				                      length: 500, 
				                      rate: 10, 
				                      finished: (v, f) => 
				                      {} , 
				                      repeat: ()=>false);
			// Waiting the animation's own 500 ms and then aborting "A1" stops anything still
			// running; errors here are swallowed because an async void handler has no caller to
			// catch them.
			try
			{
				await Task.Delay (500);
				backgroundBtn.AbortAnimation ("A1");
			}catch{}
			finally
			{
				// Forces exactly 1.0 whether the animation finished or was cut off mid-segment, so
				// the button never stays shrunk or enlarged.
				backgroundBtn.Scale = 1.0;
			}
        }

		private void NF3Button_SizeChanged(object sender, EventArgs e)
		{
			// Half the smaller side of the background button, rounded to the nearest integer,
			// makes it a circle or pill; an 80×61 button gives 30.5 + 0.5 = 31.
			// Runs on every resize, so it replaces any CornerRadius set from outside.
			CornerRadius = (int)(Math.Min(backgroundBtn.Width, backgroundBtn.Height) / 2.0 + 0.5);
		}

		/// <summary>
		/// Matches on string literals, so each must equal its property's registered name; a
		/// property renamed without its literal here stops reaching the inner element.
		/// </summary>
		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == "BackgroundColor")
			{
				backgroundBtn.BackgroundColor = (Xamarin.Forms.Color)GetValue(BackgroundColorProperty);
			}
			else if (propertyName == "Image")
			{
				imageBtn.Image = (string)GetValue(ImageProperty);
			}
			else if (propertyName == "InputTransparent")
			{
				// Goes to imageBtn, the part that receives taps, so true lets taps pass through
				// the image button.
				imageBtn.InputTransparent = (bool)GetValue(InputTransparentProperty);
			}
			else if (propertyName == "CornerRadius")
			{
				backgroundBtn.CornerRadius = (int)GetValue(CornerRadiusProperty);
			}
			else if (propertyName == "ImagePadding")
			{
				imageBtn.ImagePadding = (string)GetValue(ImagePaddingProperty);
			}
			else if (propertyName == "HasShadow")
			{
				imageBtn.HasShadow = (bool)GetValue(HasShadowProperty);
			}
			else if (propertyName == "ShadowColor")
			{
				imageBtn.BackgroundColor = (Xamarin.Forms.Color)GetValue(ShadowColorProperty);
			}
			else if (propertyName == "HasGloss")
			{
				imageBtn.HasGloss = (bool)GetValue(HasGlossProperty);
			}
			else if (propertyName == "Text")
			{
				btnLabel.Text = (string)GetValue(TextProperty);
			}
			else if (propertyName == "Command")
			{
				imageBtn.Command = (ICommand)GetValue(CommandProperty);
			}
			else if (propertyName == "CommandParameter")
			{
                imageBtn.CommandParameter = GetValue(CommandParameterProperty);
			}
			else if (propertyName == "IsEnabled")
			{
				// Reads the inherited IsEnabledProperty and copies it to backgroundBtn.
				backgroundBtn.IsEnabled = (bool)GetValue(IsEnabledProperty);
			}
		}
	}
}
