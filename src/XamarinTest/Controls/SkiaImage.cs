/*
 * Shows a bitmap on a Skia canvas, fitted to the canvas and transformed by one matrix that pinch,
 * pan and double-tap gestures change. Image bytes come from SetStaticImage or, in dynamic mode,
 * from a camera download loop. BackgroundTask runs while the control has a parent. It refits the
 * image when the canvas size changes, calls DownloadImage, decodes in dynamic mode, then waits 100
 * ms. DownloadImage is a step machine on m_step: step 1 checks the camera reply, then steps 2 and
 * 3 alternate, and step 3 returns the image bytes. DecodeImg skips bytes whose SHA1 hash matches
 * the image already shown.
 */
using FFImageLoading.Forms;
using ZenteRen;
using ZenteRen.IrasBasicCommon.Utility;
using Newtonsoft.Json;
using RestSharp;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace XamarinTest.Controls
{
	public class SkiaImage : SKCanvasView
	{
		const double MIN_SCALE = 1.0;
		const double MAX_SCALE = 4.0;
		/// <summary>
		/// A pinch can take the scale OVERSHOOT below MIN_SCALE, down to 0.85, and up to 4.6.
		/// </summary>
		const double OVERSHOOT = 0.15;

		public bool IsBusy { get; set; }

		/// <summary>
		/// The translation captured when a pan starts, so each running update sets start plus total
		/// offset instead of adding up deltas.
		/// </summary>
		double StartX, StartY;

		#region Touch
		public SkiaImage()
		{
			MapKey = "";
			var pinch = new PinchGestureRecognizer();
			pinch.PinchUpdated += OnPinchUpdated;
			GestureRecognizers.Add(pinch);

			var pan = new PanGestureRecognizer();
			pan.PanUpdated += OnPanUpdated;
			GestureRecognizers.Add(pan);

			var tap = new TapGestureRecognizer
			{
				NumberOfTapsRequired = 2
			};
			tap.Tapped += OnTapped;
			GestureRecognizers.Add(tap);

			EnableTouchEvents = true;
			Touch += SkiaImage_Touch;
			PaintSurface += SkiaImage_PaintSurface;
			// Starts the polling loop, which runs until the control is removed from its parent; it
			// is not awaited, so its exceptions are caught inside the loop.
			BackgroundTask();
		}

		/// <summary>
		/// m_stopped ends the loop once the control loses its parent; m_running stops a second loop
		/// from starting if the control is re-parented while the first still runs.
		/// </summary>
		bool m_stopped, m_running;

		protected override void OnParentSet()
		{
			base.OnParentSet();
			m_stopped = Parent == null;
			if (!m_stopped && !m_running)
				BackgroundTask();
		}

		private void SkiaImage_SizeChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// m_currentrect is where the bitmap is drawn in untransformed canvas pixels, and the two
		/// sizes record the canvas it was fitted to, which the loop uses to spot a resize.
		/// </summary>
		SKRect m_currentrect;
		float m_lastcanvassizewitdth, m_lastcanvassizeheight;
		SKPoint m_lastlocation;

		private void SkiaImage_Touch(object sender, SKTouchEventArgs e)
		{
			m_lastlocation = e.Location;
		}

		/// <summary>
		/// Fits the image inside the canvas with its aspect ratio kept, centred: an 800x400 image
		/// on a 400x400 canvas gives maxscale 2, size 400x200 and rect (0,100,400,300).
		/// </summary>
		private void UpdateRect()
		{
			if (Image == null)
				return;
			double wscale = (double)Image.Width / (double)CanvasSize.Width;
			double hscale = (double)Image.Height / (double)CanvasSize.Height;

			double maxscale = Math.Max(wscale, hscale);
			double w = (Image.Width / maxscale);
			double h = (Image.Height / maxscale);

			m_currentrect.Left = (float)((CanvasSize.Width - w) / 2);
			m_currentrect.Top = (float)((CanvasSize.Height - h) / 2);
			m_currentrect.Right = (float)(m_currentrect.Left + w);
			m_currentrect.Bottom = (float)(m_currentrect.Top + h);

			m_lastcanvassizeheight = CanvasSize.Height;
			m_lastcanvassizewitdth = CanvasSize.Width;
		}

		/// <summary>
		/// Each measure pass resets zoom and pan to identity.
		/// </summary>
		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			m_matrix = SKMatrix.CreateIdentity();
			return base.OnMeasure(widthConstraint, heightConstraint);
		}
		/// <summary>
		/// Cycles zoom on a double tap: above 2x resets, exactly 1x goes to 2x, and any other scale
		/// goes to 4x.
		/// </summary>
		void OnTapped(object sender, EventArgs e)
		{
			if(m_matrix.ScaleX > (float)2) {
				m_matrix = SKMatrix.CreateIdentity();
			}
			else if(m_matrix.ScaleX == (float)1) {
				// A translation of -p at scale 2 maps the tapped point p to 2p - p = p, so the
				// point stays under the finger.
				m_matrix.TransX = -m_lastlocation.X;
				m_matrix.TransY = -m_lastlocation.Y;
				m_matrix.ScaleX = 2;
				m_matrix.ScaleY = 2;
			}
			else {
				SKPoint point = getImagePoint();
				// At scale 4 a translation of -3q maps q to 4q - 3q = q.
				m_matrix.TransX = -point.X * (float)3;
				m_matrix.TransY = -point.Y * (float)3;
				m_matrix.ScaleX = 4;
				m_matrix.ScaleY = 4;
			}
			
			InvalidateSurface();
		}

		/// <summary>
		/// Maps the last touch back through the inverted matrix into untransformed coordinates,
		/// then subtracts the positive part of the image's shifted left and top edges.
		/// </summary>
		private SKPoint getImagePoint()
		{
			m_matrix.TryInvert(out var inverseMatrix);
			var inversePoint = inverseMatrix.MapPoint(m_lastlocation);
			inversePoint.X -= Math.Max(0, m_currentrect.Left + m_matrix.TransX);
			inversePoint.Y -= Math.Max(0, m_currentrect.Top + m_matrix.TransY);
			return inversePoint;
		}
		/// <summary>
		/// Only Started and Running change the matrix; the other statuses just redraw.
		/// </summary>
		void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType)
			{
				case GestureStatus.Started:
					StartX = m_matrix.TransX;
					StartY = m_matrix.TransY;
					break;
				case GestureStatus.Running:
					m_matrix.TransX =
						(float)(StartX + e.TotalX);
					m_matrix.TransY =
						(float)(StartY + e.TotalY);
					break;
			}
			Systemtools.ConsoleWriteLine(string.Format("m_matrix.TransX = {0} m_matrix.TransY = {1}",m_matrix.TransX,m_matrix.TransY));
			InvalidateSurface();
		}
		void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
			if (e.Status == GestureStatus.Running)
			{
				if(e.Scale < (double)0) {
					return;
				}

				// Each update moves only halfway toward the new scale: ScaleX 2 with e.Scale 1.1
				// gives (2 + 2.2) / 2 = 2.1.
				double current = (m_matrix.ScaleX + e.Scale * m_matrix.ScaleX) / (double)2;

				SKPoint inversePoint = getImagePoint();
				Systemtools.ConsoleWriteLine(string.Format("current = {0} e.Scale = {1} // invpointx = {2} invpointy = {3}",current,e.Scale,inversePoint.X,inversePoint.Y));

				float scale = (float)Clamp(current, MIN_SCALE - OVERSHOOT, 4.6);

				// A translation of p - p*s keeps image point p fixed, because p*s + p - p*s = p.
				m_matrix.TransX = inversePoint.X - inversePoint.X * scale;
				m_matrix.TransY = inversePoint.Y - inversePoint.Y * scale; 
				m_matrix.ScaleX = m_matrix.ScaleY = scale;
			}

			InvalidateSurface();
		}
		private T Clamp<T>(T value, T minimum, T maximum) where T : IComparable
		{
			if (value.CompareTo(minimum) < 0)
				return minimum;
			else if (value.CompareTo(maximum) > 0)
				return maximum;
			else
				return value;
		}

		#endregion Touch

		/// <summary>
		/// The time stamp is drawn under the same matrix as the bitmap, so it pans and zooms with
		/// the image.
		/// </summary>
		private void SkiaImage_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			m_sw.Reset();
			e.Surface.Canvas.Clear(SKColors.White);
			if (Image != null)
			{
				e.Surface.Canvas.SetMatrix(m_matrix);
				e.Surface.Canvas.DrawBitmap(Image, m_currentrect, new SKPaint() { FilterQuality = SKFilterQuality.Low });
				if (MapKey != "" && MapKey != null)
				{
					e.Surface.Canvas.DrawText(m_lastimgtime.ToString(), m_currentrect.Left + 5, m_currentrect.Top + 10, new SKPaint() { TextSize = 10.0f, Color = SKColors.Red });
				}
			}

		}
		SKBitmap m_image;
		SKMatrix m_matrix = SKMatrix.CreateIdentity();

		private SKBitmap Image { get { return m_image; } set { m_image = value; UpdateRect(); } }
		Stopwatch m_sw = new Stopwatch();

		byte[] m_imgbytes;
		string CurrentImgHash; public enum Mode_e { StaticImg, DynamicImg }

		/// <summary>
		/// Works only while no map key is set, and stores a copy of the array. In dynamic mode the
		/// bytes are decoded by the loop's next pass instead.
		/// </summary>
		public void SetStaticImage(byte[] _img)
		{
			if (MapKey == "")
			{
				ImgBytes = _img != null ? _img.ToArray() : null;
				if (m_mode == Mode_e.StaticImg)
				{
					DecodeImg();
				}
			}
		}

		/// <summary>
		/// it does not throw if the resource is missing, it will just return null
		/// </summary>
		public static byte[] ExtractResource(String filename)
		{
			using (Stream resFilestream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename))
			{
				if (resFilestream == null) return null;
				byte[] ba = new byte[resFilestream.Length];
				resFilestream.Read(ba, 0, ba.Length);
				return ba;
			}
		}
		private byte[] ImgBytes
		{
			get { return m_imgbytes; }
			set { m_imgbytes = value; if (m_imgbytes != null && m_imgbytes.Length == 68) System.Console.Write(""); }
		}

		/// <summary>
		/// A failed pass is logged and the loop goes on with the next pass.
		/// </summary>
		private async void BackgroundTask()
		{
			m_running = true;
			while (!m_stopped)
			{
				try
				{
					if (m_lastcanvassizeheight != CanvasSize.Height || CanvasSize.Width != m_lastcanvassizewitdth)
					{
						UpdateRect();
						InvalidateSurface();
					}

					await DownloadImage();
					if (m_mode == Mode_e.DynamicImg)
					{
						DecodeImg();
					}
					await Task.Delay(100);

				}
				catch (Exception ex)
				{
					System.Console.WriteLine(ex.ToString());
				}
			}
			m_running = false;
		}
		public void Clear()
		{
			Systemtools.ConsoleWriteLine("Clear Skia Img");
			ImgBytes = null;
			DecodeImg();
		}

		private Mode_e m_mode = Mode_e.StaticImg;
		/// <summary>
		/// The old image is cleared before the mode changes, so a frame from the old mode is not
		/// kept; setting the same mode does nothing.
		/// </summary>
		public void SetMode(Mode_e _mode)
		{
			if (m_mode != _mode)
			{
				Clear();
				m_mode = _mode;
			}

		}

		private void DecodeImg()
		{
			if (ImgBytes != null)
			{
				// The hash is stored before decoding, so bytes that failed to decode are not tried
				// again until different bytes arrive.
				string currentimghash = TaskExtensions.GetHashSHA1(ImgBytes);
				if (CurrentImgHash != currentimghash)
				{
					CurrentImgHash = currentimghash;
					try
					{
						var oldImage = m_image;
						Image = SKBitmap.Decode(ImgBytes);
						// The old bitmap is disposed only after Image points to the new one.
						oldImage?.Dispose();
						InvalidateSurface();
					}
					catch (Exception ex)
					{
						Systemtools.ConsoleWriteLine(ex.ToString());
					}
				}
			}
			else
			{
				if (Image != null)
				{
					// Clearing the hash lets the same bytes decode again later.
					CurrentImgHash = null;
					Image = null;
					InvalidateSurface();
				}
			}
		}


		IrasProject m_project;

		/// <summary>
		/// Shows the embedded loading.png until the first frame arrives, sets the key (which resets
		/// zoom if it changed) and restarts the download steps at step 1.
		/// </summary>
		public void StartWebCamDownload(IrasProject _proj, string _mapkey)
		{
			m_project = _proj;
			ImgBytes = ExtractResource(App.getAssemblyFile("loading.png"));
			DecodeImg();
			MapKey = _mapkey;
			m_step = 1;
		}

		public string MapKey
		{ get { return m_mapkey; }
			set
			{
				if (m_mapkey != value)
				{
					m_mapkey = value;
					m_matrix = SKMatrix.CreateIdentity();
				}
			}
		}
		string m_mapkey;
		int m_step = 1;
		DateTime m_lastimgtime;
		private async Task DownloadImage()
		{
			// With nothing to download, the 250 ms wait plus the loop's 100 ms keeps an idle pass
			// at about 350 ms.
			if (MapKey == null || MapKey == "" || m_project == null)
			{
				await Task.Delay(250);
				return;
			}
			try
			{
				switch (m_step)
				{
					case 1:
						var client = new RestClient(m_project.Api.Settings.BuildApiCamUrl(m_project.Api.SessionString, MapKey, m_step));
						// 9 s like the direct camera picture, so a stalled request does not hold
						// the polling loop.
						client.Timeout = 9000;
						var request = new RestRequest(Method.GET);
						var response = await client.ExecuteAsync(request);
						WebCamResponse res = JsonConvert.DeserializeObject<WebCamResponse>(response.Content);
						// Any other reply leaves m_step at 1, so the next loop pass asks again.
						if (res.urlempty == false && res.error == "")
						{
							m_step = 2;
						}
						else
						{
							break;
						}
						break;
					case 2:
						client = new RestClient(m_project.Api.Settings.BuildApiCamUrl(m_project.Api.SessionString, MapKey, m_step));
						client.Timeout = 9000;
						request = new RestRequest(Method.GET);
						response = await client.ExecuteAsync(request);
						// The step 2 response is not read; only the request is made before moving
						// to step 3.
						m_step = 3;
						break;
					case 3:
						client = new RestClient(m_project.Api.Settings.BuildApiCamUrl(m_project.Api.SessionString, MapKey, m_step));
						client.Timeout = 9000;
						request = new RestRequest(Method.GET);
						response = await client.ExecuteAsync(request);
						if(m_mode == Mode_e.DynamicImg)
						{
							// In static mode the downloaded frame is dropped, but the steps still
							// alternate.
							ImgBytes = response.RawBytes.ToArray();
							m_lastimgtime = DateTime.Now;
						}
						
						m_step = 2;
						break;
				}

			}
			catch(Exception ex) {
				// m_step is not changed on failure, so the same step is retried after the delay.
				await Task.Delay(250);
				System.Console.WriteLine(ex.ToString());
			}
		}
	}
	/// <summary>
	/// The JSON reply of step 1; only urlempty and error are read.
	/// </summary>
	public class WebCamResponse
	{
		public bool urlempty { get; set; }
		public string error { get; set; }
	}

}
