/*
 * Builds a JSApplicationState from three checks, network availability, a GET of the server's ping
 * path and a non-empty stored token, and broadcasts it through the shared MessageManager on a
 * thread-pool thread.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Dalriria.Core.Messenger;

namespace Dalriria.Core.Utils
{
    /// <summary>
    /// Sends the application state at once and then every 5 seconds until disposed.
    /// </summary>
    public class ApplicationChecker : IDisposable
    {
        private readonly Timer _timer;

        public ApplicationChecker()
        {
            // Due time 0 runs the first check right away; a check slower than 5 seconds, such as a
            // hanging ping, can overlap with the next one on another thread.
            _timer = new Timer(Check, null, 0, 5000);
        }

        private void Check(object state)
        {
            // Starts with no flags, so a failed check leaves its bit clear; for example, network
            // and ping but no token gives 2 | 4 = 6.
            JSApplicationState appState = 0;
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                appState |= JSApplicationState.HasConnectivity;
            }
            if (IsDalririaReachable())
            {
                appState |= JSApplicationState.DalririaReachable;
            }
            if (!String.IsNullOrEmpty(UserSettings.Default.Token))
            {
                appState |= JSApplicationState.Authenticated;
            }
            MessageManager.Shared.SendMessage(new JSMessage(JSMessageNames.ApplicationState, appState));
        }

        private static bool IsDalririaReachable()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadData(Settings.Default.ServerUrl + "ping");
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
