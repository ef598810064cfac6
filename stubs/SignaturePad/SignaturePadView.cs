// Stand-in for SignaturePad.Forms (package not served here): SignaturePadView with CaptionText,
// ClearText and GetImageStreamAsync, plus SignatureImageFormat, the called members only.
// The device host signs by AddStroke; the image is drawn with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    /// <summary>
    /// Shows the caption under the signing area and a clear button while something is signed.
    /// </summary>
    public class SignaturePadView : ContentView
    {
        private readonly List<Point[]> m_strokes = new List<Point[]>();
        private readonly Label m_caption = new Label();
        private readonly Button m_clear = new Button { IsVisible = false };

        public SignaturePadView()
        {
            m_clear.Clicked += (sender, e) => Clear();
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Children = { m_caption, m_clear }
            };
        }

        public string CaptionText
        {
            get { return m_caption.Text; }
            set { m_caption.Text = value; }
        }

        public string ClearText
        {
            get { return m_clear.Text; }
            set { m_clear.Text = value; }
        }

        public IReadOnlyList<Point[]> Strokes => m_strokes;

        /// <summary>
        /// Device host input: one stroke drawn through the points (view coordinates).
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            m_strokes.Add(points.ToArray());
            m_clear.IsVisible = true;
        }

        public void Clear()
        {
            m_strokes.Clear();
            m_clear.IsVisible = false;
        }

        /// <summary>
        /// The strokes in black on white, cut to their bounds with a small margin; null when
        /// nothing is signed.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            var points = m_strokes.SelectMany(s => s).ToList();
            if (points.Count == 0)
                return Task.FromResult<Stream>(null);

            const float margin = 5, strokewidth = 2;
            float left = (float)points.Min(p => p.X) - margin, top = (float)points.Min(p => p.Y) - margin;
            int width = (int)Math.Ceiling(points.Max(p => p.X) - left + margin);
            int height = (int)Math.Ceiling(points.Max(p => p.Y) - top + margin);

            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint { Color = SKColors.Black, StrokeWidth = strokewidth, Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                surface.Canvas.Clear(SKColors.White);
                foreach (var stroke in m_strokes)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X - left, (float)stroke[0].Y - top);
                        foreach (var p in stroke.Skip(1))
                            path.LineTo((float)p.X - left, (float)p.Y - top);
                        if (stroke.Length == 1)
                            surface.Canvas.DrawPoint((float)stroke[0].X - left, (float)stroke[0].Y - top, paint);
                        else
                            surface.Canvas.DrawPath(path, paint);
                    }
                }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100))
                {
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
                }
            }
        }
    }
}
