// Stand-in for SkiaSharp.Views.Forms (package not served here): SKCanvasView with PaintSurface,
// Touch, EnableTouchEvents, CanvasSize and InvalidateSurface, the called members only.
// The view draws into a real SKSurface of its own size (one pixel per unit, at least 1x1).
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKPoint location)
        {
            Location = location;
        }

        public SKPoint Location { get; }
    }

    public class SKCanvasView : View
    {
        private readonly object m_drawlock = new object();
        private SKImage m_lastimage;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }

        /// <summary>
        /// Pixel size of the last drawn surface; empty until the first draw.
        /// </summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>
        /// Draws now: a new surface of the view's size is handed to PaintSurface and kept as the
        /// last drawn image.
        /// </summary>
        public void InvalidateSurface()
        {
            lock (m_drawlock)
            {
                var info = new SKImageInfo(Math.Max(1, (int)Math.Round(Width)), Math.Max(1, (int)Math.Round(Height)));
                using (var surface = SKSurface.Create(info))
                {
                    CanvasSize = new SKSize(info.Width, info.Height);
                    PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                    m_lastimage?.Dispose();
                    m_lastimage = surface.Snapshot();
                }
            }
        }

        /// <summary>
        /// A new size is drawn again, as the device does after a layout.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        /// <summary>
        /// Device host input: a touch at a point in the view (pixels); ignored unless
        /// EnableTouchEvents.
        /// </summary>
        public void SendTouch(SKPoint location)
        {
            if (EnableTouchEvents)
                Touch?.Invoke(this, new SKTouchEventArgs(location));
        }

        /// <summary>
        /// Device host screenshot: the last drawn surface as PNG, null before the first draw.
        /// </summary>
        public byte[] LastPng
        {
            get
            {
                lock (m_drawlock)
                {
                    using (var data = m_lastimage?.Encode(SKEncodedImageFormat.Png, 100))
                    {
                        return data?.ToArray();
                    }
                }
            }
        }
    }
}
