// Stands in for: the ServerBox's media — route-card pictures, camera frames, logos (drawn with
// SkiaSharp from the panel state) and PDF documents (a minimal PDF written by hand).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SkiaSharp;

namespace ServerBoxStandIn
{
    internal static class Drawing
    {
        static byte[] Encode(SKSurface surface, SKEncodedImageFormat format)
        {
            using (var image = surface.Snapshot())
            using (var data = image.Encode(format, 85))
            {
                return data.ToArray();
            }
        }

        /// <summary>The route card of a group: floor plan with its detectors; detectors with a present event are red.</summary>
        public static byte[] RouteCard(Panel p, GroupConfig g)
        {
            const int w = 800, h = 600;
            using (var surface = SKSurface.Create(new SKImageInfo(w, h)))
            using (var text = new SKPaint { Color = SKColors.Black, TextSize = 24, IsAntialias = true })
            using (var small = new SKPaint { Color = SKColors.Black, TextSize = 16, IsAntialias = true })
            using (var line = new SKPaint { Color = SKColors.DarkSlateGray, Style = SKPaintStyle.Stroke, StrokeWidth = 4 })
            using (var fill = new SKPaint { IsAntialias = true })
            {
                var c = surface.Canvas;
                c.Clear(SKColors.White);
                c.DrawRect(0, 0, w, 50, new SKPaint { Color = SKColors.Red });
                c.DrawText("Feuerwehr-Laufkarte " + g.MapKey, 16, 34, new SKPaint { Color = SKColors.White, TextSize = 26, IsAntialias = true });
                c.DrawText("Gruppe " + g.Gruppe + ": " + g.Text, 16, 84, text);
                c.DrawText(p.Cfg.ProjectName + "  " + Panel.Stamp(DateTime.Now), 16, 110, small);
                var plan = new SKRect(40, 140, w - 40, h - 40);
                c.DrawRect(plan, line);
                c.DrawLine(plan.Left + plan.Width * 0.8f, plan.Top, plan.Left + plan.Width * 0.8f, plan.Bottom - 120, line);
                c.DrawLine(plan.Left, plan.Top + plan.Height / 2, plan.Left + 200, plan.Top + plan.Height / 2, line);
                int n = Math.Max(1, g.Detectors.Count);
                for (int i = 0; i < g.Detectors.Count; i++)
                {
                    var d = g.Detectors[i];
                    bool active = p.Events.Values.Any(e => e.Present && e.Gruppe == g.Gruppe && e.Melder == d.Melder && e.Layer == 1);
                    bool disabled = p.Events.Values.Any(e => e.Present && e.Gruppe == g.Gruppe && (e.Melder == d.Melder || e.Melder == 0) && e.Code == 19);
                    float x = plan.Left + (i + 0.5f) * plan.Width / n;
                    float y = plan.Top + 80 + (i % 2) * 180;
                    fill.Color = active ? SKColors.Red : disabled ? SKColors.Gold : SKColors.ForestGreen;
                    c.DrawCircle(x, y, 18, fill);
                    c.DrawText(g.Gruppe + "/" + d.Melder, x - 20, y + 40, small);
                    c.DrawText(d.Text, x - 60, y + 60, small);
                }
                c.DrawText("Zugang", plan.Left + 10, plan.Bottom - 10, small);
                return Encode(surface, SKEncodedImageFormat.Jpeg);
            }
        }

        /// <summary>A camera frame: the group the camera watches, the time and a frame counter.</summary>
        public static byte[] CameraFrame(Panel p, GroupConfig g, string key, int frame)
        {
            const int w = 640, h = 480;
            using (var surface = SKSurface.Create(new SKImageInfo(w, h)))
            using (var text = new SKPaint { Color = SKColors.White, TextSize = 22, IsAntialias = true })
            {
                var c = surface.Canvas;
                c.Clear(new SKColor(30, 34, 40));
                bool fire = p.Events.Values.Any(e => e.Present && e.Layer == 1 && e.Gruppe == g.Gruppe);
                var rnd = new Random(frame);
                using (var noise = new SKPaint { Color = new SKColor(70, 75, 85) })
                {
                    for (int i = 0; i < 200; i++)
                    {
                        c.DrawRect(rnd.Next(w), rnd.Next(h), 3, 3, noise);
                    }
                }
                if (fire)
                {
                    c.DrawCircle(w / 2, h / 2 + 60, 60 + frame % 10, new SKPaint { Color = SKColors.OrangeRed, IsAntialias = true });
                }
                c.DrawText("CAM " + key + "  " + g.Text, 12, 30, text);
                c.DrawText(Panel.Stamp(DateTime.Now) + "  #" + frame, 12, h - 16, text);
                return Encode(surface, SKEncodedImageFormat.Jpeg);
            }
        }

        /// <summary>A document picture (image/jpeg documents).</summary>
        public static byte[] DocumentPicture(string title, string body)
        {
            using (var surface = SKSurface.Create(new SKImageInfo(640, 400)))
            using (var text = new SKPaint { Color = SKColors.Black, TextSize = 24, IsAntialias = true })
            {
                var c = surface.Canvas;
                c.Clear(SKColors.LightYellow);
                c.DrawText(title, 20, 50, text);
                c.DrawText(body, 20, 100, text);
                return Encode(surface, SKEncodedImageFormat.Jpeg);
            }
        }

        /// <summary>The project logo (PNG).</summary>
        public static byte[] Logo(string name, bool fat)
        {
            using (var surface = SKSurface.Create(new SKImageInfo(256, 96)))
            using (var text = new SKPaint { Color = SKColors.White, TextSize = 28, IsAntialias = true, FakeBoldText = true })
            {
                var c = surface.Canvas;
                c.Clear(fat ? SKColors.DarkBlue : SKColors.DarkRed);
                c.DrawText(fat ? "FAT" : "LOGO", 16, 40, text);
                text.TextSize = 16;
                c.DrawText(name.Length > 28 ? name.Substring(0, 28) : name, 16, 76, text);
                return Encode(surface, SKEncodedImageFormat.Png);
            }
        }

        // ------------------------------------------------------------ minimal PDF
        /// <summary>A PDF of text lines (A4, Helvetica, 52 lines a page) and, optionally, a JPEG on the first page.</summary>
        public static byte[] Pdf(string title, IList<string> lines, byte[] jpeg = null, int jpegW = 0, int jpegH = 0)
        {
            var objects = new List<byte[]>();
            var latin = Encoding.Latin1;
            // 1 catalog, 2 pages, 3 font, 4 image (optional), then pages + contents
            var pages = new List<List<string>>();
            var all = new List<string> { title, "" };
            all.AddRange(lines);
            int perPage = jpeg != null ? 14 : 52;
            for (int i = 0; i < all.Count;)
            {
                int take = pages.Count == 0 ? perPage : 52;
                pages.Add(all.Skip(i).Take(take).ToList());
                i += take;
            }
            if (pages.Count == 0)
            {
                pages.Add(new List<string>());
            }
            int firstPageObj = jpeg != null ? 5 : 4;
            var kids = string.Join(" ", Enumerable.Range(0, pages.Count).Select(i => (firstPageObj + 2 * i) + " 0 R"));
            objects.Add(latin.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(latin.GetBytes("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>"));
            objects.Add(latin.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));
            if (jpeg != null)
            {
                var head = latin.GetBytes("<< /Type /XObject /Subtype /Image /Width " + jpegW + " /Height " + jpegH + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + jpeg.Length + " >>\nstream\n");
                var tail = latin.GetBytes("\nendstream");
                objects.Add(head.Concat(jpeg).Concat(tail).ToArray());
            }
            for (int pi = 0; pi < pages.Count; pi++)
            {
                var sb = new StringBuilder();
                if (pi == 0 && jpeg != null)
                {
                    float dw = 515, dh = 515f * jpegH / jpegW;
                    sb.Append("q " + F(dw) + " 0 0 " + F(dh) + " 40 " + F(800 - 14 * 14 - dh) + " cm /Im1 Do Q\n");
                }
                sb.Append("BT /F1 11 Tf 14 TL 40 800 Td\n");
                foreach (var l in pages[pi])
                {
                    sb.Append("(" + Escape(l) + ") Tj T*\n");
                }
                sb.Append("ET");
                var content = latin.GetBytes(sb.ToString());
                string res = "/Font << /F1 3 0 R >>" + (jpeg != null && pi == 0 ? " /XObject << /Im1 4 0 R >>" : "");
                objects.Add(latin.GetBytes("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << " + res + " >> /Contents " + (firstPageObj + 2 * pi + 1) + " 0 R >>"));
                objects.Add(latin.GetBytes("<< /Length " + content.Length + " >>\nstream\n").Concat(content).Concat(latin.GetBytes("\nendstream")).ToArray());
            }
            using (var ms = new MemoryStream())
            {
                void W(string s) { var b = latin.GetBytes(s); ms.Write(b, 0, b.Length); }
                W("%PDF-1.4\n%\xE2\xE3\xCF\xD3\n");
                var offsets = new List<long>();
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(ms.Position);
                    W((i + 1) + " 0 obj\n");
                    ms.Write(objects[i], 0, objects[i].Length);
                    W("\nendobj\n");
                }
                long xref = ms.Position;
                W("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (var o in offsets)
                {
                    W(o.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
                }
                W("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                return ms.ToArray();
            }
        }

        static string F(float f)
        {
            return f.ToString("0.##", CultureInfo.InvariantCulture);
        }

        static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (char ch in s)
            {
                if (ch == '(' || ch == ')' || ch == '\\')
                {
                    sb.Append('\\').Append(ch);
                }
                else if (ch < 32 || ch > 255)
                {
                    sb.Append('?');
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }
    }
}
