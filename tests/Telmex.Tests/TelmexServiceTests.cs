/*
 * Tests TelmexService against the conference site run inside the test process. The fixture starts
 * the site once for the test class and makes it the default proxy, so the library's requests reach
 * it while the site's address stays unchanged. The tests cover reading settings from app config,
 * logging in, booking rooms, duration rounding and argument checks.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

namespace Telmex
{
    // Starts the stand-in site (stubs/TelmexSite) on a free loopback port and sends every request through it as the proxy.
    public class SiteFixture
    {
        public const string LocalCallPhone = "0800-5558366";
        public const string RemoteCallPhone = "+54-1145558366";

        public SiteFixture()
        {
            // Reads the same telmex section the library reads, so the site accepts exactly the
            // configured user and secret.
            var section = ConfigurationManager.GetSection("telmex") as TelmexConfigurationSection;
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
            // the site can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var args = new[] { "--port", port.ToString(), "--user", section.ApiUsername, "--secret", section.ApiSecret,
                "--localNumber", LocalCallPhone, "--remoteNumber", RemoteCallPhone };
            // app.Run blocks, so the site's entry point runs on a background thread that doesn't
            // keep the test process alive.
            new Thread(() => Assembly.Load("TelmexSite").EntryPoint.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
            // Polls until a connection succeeds. After 100 failed tries, about ten seconds of
            // sleeping, the SocketException is no longer caught and the fixture fails.
            for (var tries = 0; ; tries++)
            {
                try { new TcpClient("127.0.0.1", port).Dispose(); break; }
                catch (SocketException) when (tries < 100) { Thread.Sleep(100); }
            }
            // Set only once the site answers, so requests that use the default web proxy are
            // routed through it.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }
    }

    public class TelmexServiceTests : IClassFixture<SiteFixture>
    {
        private static readonly DateTime Start = new DateTime(2027, 1, 5, 10, 0, 0);

        [Fact]
        public void LibraryIsConfiguredFromAppConfig()
        {
            Assert.True(TelmexConfigurationSection.IsConfigured());

            // A program with no telmex section: a fresh copy of the library and of its config reader, given such a file.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<configuration />");
            var context = new AssemblyLoadContext(null, true);
            context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "System.Configuration.ConfigurationManager.dll"));
            var library = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Telmex.dll"));
            // The real path is saved and restored in finally so later tests still read the real
            // app config.
            var configFile = AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE");
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", file);
            try
            {
                Assert.False((bool)library.GetType("Telmex.TelmexConfigurationSection").GetMethod("IsConfigured").Invoke(null, null));
                // dynamic is needed because this type comes from the other load context, not the
                // TelmexService compiled against here.
                dynamic service = Activator.CreateInstance(library.GetType("Telmex.TelmexService"));
                // With no section, Login() reports failure instead of throwing.
                Assert.False(service.Login());
            }
            finally { AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", configFile); File.Delete(file); }
        }

        [Fact]
        public void LoginFromConfigTakes()
        {
            var service = new TelmexService();

            Assert.True(service.Login());
            Assert.True(service.IsLoggedIn);
        }

        [Fact]
        public void LoginWithWrongSecretIsRefused()
        {
            var service = new TelmexService();

            // Wrong credentials return false, while a blank user or secret throws
            // ArgumentException.
            Assert.False(service.Login("tester", "wrong"));
            Assert.False(service.IsLoggedIn);
            Assert.Throws<ArgumentException>(() => service.Login(" ", "test-secret"));
            Assert.Throws<ArgumentException>(() => service.Login("tester", ""));
        }

        [Fact]
        public void CreateConferenceBooksARoom()
        {
            var service = new TelmexService();
            service.Login();

            // The site accepts only whole 30-minute steps, so the 45 minutes sent come back as one
            // hour.
            var conference = service.CreateConference(new Conference { Name = "Weekly sync", StartsOn = Start, Duration = TimeSpan.FromMinutes(45), Participants = 4 });

            // The site numbers rooms upward from 100 and pads PINs to five digits, hence these
            // patterns.
            Assert.Matches("^[0-9]{3}$", conference.Room);
            Assert.Matches("^[0-9]{5}$", conference.Pin);
            Assert.Equal(SiteFixture.LocalCallPhone, conference.LocalCallPhone);
            Assert.Equal(SiteFixture.RemoteCallPhone, conference.RemoteCallPhone);
            Assert.Equal(TimeSpan.FromHours(1), conference.Duration);
            Assert.Equal(("Weekly sync", Start, 4), (conference.Name, conference.StartsOn, conference.Participants));
            // A second booking in the same session gets a new room because the site increments a
            // shared counter.
            Assert.NotEqual(conference.Room, service.CreateConference(Start, 30, 2, "Standup", "42", "tester@example.com").Room);
            Assert.Throws<InvalidOperationException>(() => service.CreateConference(Start, 30, 2, "Standup", "", "tester@example.com"));
            Assert.Throws<InvalidOperationException>(() => service.CreateConference(Start, 30, 2, "Standup", "42", ""));
        }

        [Fact]
        public void CreateConferenceRefusesBadArgumentsBeforePosting()
        {
            var service = new TelmexService();

            // Zero minutes, a single participant and a blank name are rejected. Valid arguments on
            // a service that never logged in throw InvalidOperationException.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.CreateConference(Start, 0, 4, "Sync", "42", "tester@example.com"));
            Assert.Throws<ArgumentOutOfRangeException>(() => service.CreateConference(Start, 30, 1, "Sync", "42", "tester@example.com"));
            Assert.Throws<ArgumentException>(() => service.CreateConference(Start, 30, 4, " ", "42", "tester@example.com"));
            Assert.Throws<InvalidOperationException>(() => service.CreateConference(Start, 30, 4, "Sync", "42", "tester@example.com"));
        }
    }
}
