// Stands in for: the ServerBox appliance itself — starts its web server (Kestrel, 127.0.0.1 only), the
// optional discovery beacon, and offers the panel console, usable in-process by tests.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ServerBoxStandIn
{
    public static class ServerBoxHost
    {
        /// <summary>Starts a ServerBox stand-in on 127.0.0.1:port (0 = a free port, see Port).
        /// panelFile null = the panel.json shipped beside the program. output receives what the box prints (null = discarded).</summary>
        public static ServerBoxInstance Start(int port, bool https = false, bool wartungsbox = false, string panelFile = null, bool beacon = false, Action<string> output = null)
        {
            return new ServerBoxInstance(port, https, wartungsbox, panelFile, beacon, output);
        }
    }

    public sealed class ServerBoxInstance : IDisposable
    {
        readonly WebApplication m_app;
        readonly Panel m_panel;
        readonly Timer m_beacon;

        /// <summary>The loopback port the box listens on.</summary>
        public int Port { get; }
        public bool Https { get; }
        /// <summary>"http://127.0.0.1:PORT" or "https://…" (the box's root).</summary>
        public string BaseUrl => (Https ? "https" : "http") + "://127.0.0.1:" + Port;
        /// <summary>"127.0.0.1:PORT", the form the app's ServerUrl takes.</summary>
        public string ServerUrl => "127.0.0.1:" + Port;

        internal ServerBoxInstance(int port, bool https, bool wartungsbox, string panelFile, bool beacon, Action<string> output)
        {
            m_panel = new Panel(Panel.LoadConfig(panelFile), wartungsbox);
            if (output != null)
            {
                m_panel.Output = output;
            }
            Https = https;
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            X509Certificate2 cert = https ? MakeCertificate() : null;
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, lo =>
            {
                if (cert != null)
                {
                    lo.UseHttps(cert);
                }
            }));
            m_app = builder.Build();
            var api = new Api(m_panel, () => BaseUrl);
            m_app.Run(api.Handle);
            m_app.StartAsync().GetAwaiter().GetResult();
            var addr = m_app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Port = new Uri(addr.Replace("[::]", "127.0.0.1")).Port;
            m_panel.Output("ServerBox stand-in listening on " + BaseUrl + (wartungsbox ? " (WartungsBox)" : ""));
            if (beacon)
            {
                var udp = new UdpClient();
                var data = Encoding.ASCII.GetBytes("ServerBox " + m_panel.Cfg.BoxIdentifier + " " + Port);
                m_beacon = new Timer(_ =>
                {
                    try
                    {
                        udp.Send(data, data.Length, "127.0.0.1", 8513);
                    }
                    catch (SocketException)
                    {
                    }
                }, null, 0, 3000);
            }
        }

        static X509Certificate2 MakeCertificate()
        {
            using (var rsa = RSA.Create(2048))
            {
                var req = new CertificateRequest("CN=ServerBox stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var san = new SubjectAlternativeNameBuilder();
                san.AddIpAddress(IPAddress.Loopback);
                san.AddDnsName("localhost");
                req.CertificateExtensions.Add(san.Build());
                req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (var cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
                }
            }
        }

        /// <summary>Runs one console command (alarm|fault|disable BMZ GROUP DETECTOR, clear ID, reset, events, help) and returns its output.</summary>
        public string Console(string commandLine)
        {
            lock (m_panel)
            {
                return m_panel.Console(commandLine);
            }
        }

        public void Stop()
        {
            m_beacon?.Dispose();
            m_app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)m_app).Dispose();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
