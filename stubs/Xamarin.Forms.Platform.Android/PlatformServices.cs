// Stand-in for the platform part of Xamarin.Forms.Platform.Android that Xamarin.Forms core calls:
// IPlatformServices (main thread, timers, ticker, named sizes, a simple monospace text measure),
// DeviceInfo (screen size and density) and ISystemResourcesProvider (the Device.Styles).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private readonly AndroidDevice m_device;

        public AndroidPlatformServices(AndroidDevice device)
        {
            m_device = device;
        }

        public bool IsInvokeRequired => !m_device.Looper.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, unlike the real Android service, which reads the theme from
        /// the system's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            m_device.Looper.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LooperTicker(m_device.Looper);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStorage(Path.Combine(m_device.DataDir, "data", m_device.PackageName, "files"));
        }

        public void OpenUriAction(Uri uri)
        {
            // In this stub the link is only printed, whereas the real Android service starts an
            // activity to view it.
            DeviceOutput.Print("open", uri.OriginalString);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                    m_device.Looper.PostDelayed(Tick, interval);
            }
            m_device.Looper.PostDelayed(Tick, interval);
        }

        public void QuitApplication()
        {
            m_device.Activities.ToList().ForEach(a => a.Finish());
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // The size here is a text estimate that ignores the height constraint, unlike the real
            // Android service, which asks the view's native renderer to measure with both
            // constraints.
            return TextMeasure.Measure(view, widthConstraint);
        }
    }

    /// <summary>Animation frames every 16 ms on the main thread while Forms wants them.</summary>
    internal sealed class LooperTicker : Ticker
    {
        private readonly MainLooper m_looper;
        private int m_generation;
        private bool m_enabled;

        public LooperTicker(MainLooper looper)
        {
            m_looper = looper;
        }

        protected override void EnableTimer()
        {
            m_enabled = true;
            int generation = ++m_generation;
            void Frame()
            {
                if (!m_enabled || generation != m_generation)
                    return;
                SendSignals();
                m_looper.PostDelayed(Frame, TimeSpan.FromMilliseconds(16));
            }
            m_looper.PostDelayed(Frame, TimeSpan.FromMilliseconds(16));
        }

        protected override void DisableTimer()
        {
            m_enabled = false;
        }
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private readonly AndroidDevice m_device;

        public AndroidDeviceInfo(AndroidDevice device)
        {
            m_device = device;
            CurrentOrientation = device.WidthPixels > device.HeightPixels ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(m_device.WidthPixels, m_device.HeightPixels);

        public override Size ScaledScreenSize => new Size(m_device.WidthPixels / m_device.Density, m_device.HeightPixels / m_device.Density);

        public override double ScalingFactor => m_device.Density;
    }

    internal sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(16);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    /// <summary>
    /// Sizes without a real renderer: text in a monospace estimate (a character 0.55 of the font
    /// size wide, a line 1.2 high, wrapped at the width constraint), fixed sizes for the rest.
    /// </summary>
    internal static class TextMeasure
    {
        public static SizeRequest Measure(VisualElement view, double widthConstraint)
        {
            switch (view)
            {
                case Label label:
                    return Text(label.FormattedText?.ToString() ?? label.Text, label.FontSize, widthConstraint, label.LineBreakMode == LineBreakMode.WordWrap || label.LineBreakMode == LineBreakMode.CharacterWrap, 0, 0);
                case Button button:
                    return Text(button.Text, button.FontSize, widthConstraint, false, 32, 48);
                case Entry entry:
                    return Text(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text, entry.FontSize, widthConstraint, false, 100, 48);
                case Editor editor:
                    return Text(editor.Text, editor.FontSize, widthConstraint, true, 100, 48);
                case DatePicker picker:
                    return Text(picker.Date.ToString(picker.Format), picker.FontSize, widthConstraint, false, 24, 48);
                case Switch _:
                    return new SizeRequest(new Size(52, 32));
                case ActivityIndicator _:
                    return new SizeRequest(new Size(48, 48));
                case Slider _:
                    return new SizeRequest(new Size(100, 40));
                case Image _:
                    return new SizeRequest(new Size(32, 32));
                default:
                    return new SizeRequest(new Size(0, 0));
            }
        }

        private static SizeRequest Text(string text, double fontSize, double widthConstraint, bool wrap, double minWidth, double minHeight)
        {
            double charWidth = fontSize * 0.55;
            double lineHeight = fontSize * 1.2;
            string[] lines = (text ?? "").Split('\n');
            double width = lines.Max(l => l.Length) * charWidth;
            int lineCount = lines.Length;
            if (wrap && !double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lineCount = lines.Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * charWidth / widthConstraint)));
                width = widthConstraint;
            }
            return new SizeRequest(new Size(Math.Max(width, minWidth), Math.Max(lineCount * lineHeight, minHeight)));
        }
    }

    /// <summary>Application storage in a folder of the device.</summary>
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        private readonly string m_root;

        public FolderStorage(string root)
        {
            m_root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.Combine(m_root, path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Path.Combine(m_root, path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Path.Combine(m_root, path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(m_root, path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(m_root, path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(m_root, path), mode, access, share));
        }
    }
}
