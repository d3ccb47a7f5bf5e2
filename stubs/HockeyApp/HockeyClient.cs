// Stand-in for the HockeyApp SDK; the crash and update service is not rebuilt. Crash reports are
// saved locally and moved into the folder named by HOCKEYAPP_SERVICE, whose version.txt stands for
// the newest release.
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;

namespace HockeyApp
{
    public interface IHockeyClientConfigurable
    {
        IHockeyClientConfigurable RegisterCustomUnhandledExceptionLogic(Action<UnhandledExceptionEventArgs> customUnhandledExceptionLogic);

        IHockeyClientConfigurable UseCustomResourceManager(ResourceManager resourceManager);

        IHockeyClientConfigurable SetContactInfo(string userName, string email);
    }

    public class HockeyClient : IHockeyClientConfigurable
    {
        private static readonly HockeyClient _current = new HockeyClient();
        private static readonly string CrashFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HockeyApp", "Crashes");
        private string _appId;
        private string _contact = "";

        public static HockeyClient Current
        {
            get
            {
                return _current;
            }
        }

        public IHockeyClientConfigurable Configure(string appId)
        {
            _appId = appId;
            return this;
        }

        /// <summary>
        /// Saves a report for an unhandled exception, then runs the program's own logic.
        /// </summary>
        public IHockeyClientConfigurable RegisterCustomUnhandledExceptionLogic(Action<UnhandledExceptionEventArgs> customUnhandledExceptionLogic)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Directory.CreateDirectory(CrashFolder);
                File.WriteAllText(Path.Combine(CrashFolder, Guid.NewGuid() + ".log"), _appId + "\n" + _contact + "\n" + e.ExceptionObject);
                customUnhandledExceptionLogic(e);
            };
            return this;
        }

        /// <summary>
        /// The service's dialogs are not rebuilt, so their strings are not looked up.
        /// </summary>
        public IHockeyClientConfigurable UseCustomResourceManager(ResourceManager resourceManager)
        {
            return this;
        }

        public IHockeyClientConfigurable SetContactInfo(string userName, string email)
        {
            _contact = userName + " <" + email + ">";
            return this;
        }

        public Task<bool> SendCrashesAsync(bool sendAutomatically)
        {
            string service = Environment.GetEnvironmentVariable("HOCKEYAPP_SERVICE");
            if (String.IsNullOrEmpty(service) || !Directory.Exists(CrashFolder))
            {
                return Task.FromResult(false);
            }
            Directory.CreateDirectory(service);
            foreach (string report in Directory.GetFiles(CrashFolder))
            {
                File.Move(report, Path.Combine(service, Path.GetFileName(report)));
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Calls shutdownActions on the caller's thread when the service names a newer version.
        /// </summary>
        public Task CheckForUpdatesAsync(bool autoShowUi, Func<bool> shutdownActions)
        {
            string service = Environment.GetEnvironmentVariable("HOCKEYAPP_SERVICE");
            string versionFile = Path.Combine(service ?? "", "version.txt");
            if (!String.IsNullOrEmpty(service) && File.Exists(versionFile) && new Version(File.ReadAllText(versionFile).Trim()) > Assembly.GetEntryAssembly().GetName().Version)
            {
                shutdownActions();
            }
            return Task.FromResult(true);
        }
    }
}
