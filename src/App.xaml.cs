/*
 * Sets up crash reporting at startup. HockeyApp is configured to show a message box on unhandled
 * exceptions, and the user's name and email are attached as contact info when all three stored
 * values are non-empty. Stored crash reports are then sent and an update check runs.
 */
using HockeyApp;
using Dalriria.Core.Helpers;
using System;
using System.Windows;

namespace Dalriria
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Declared async void so startup can await the crash upload and the update check;
        /// base.OnStartup runs before the first await.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
   
            IHockeyClientConfigurable hockeyClient = HockeyClient.Current.Configure("YOUR_HOCKEYAPP_APP_ID")
              .RegisterCustomUnhandledExceptionLogic((eArgs) => {
                  MessageBox.Show("It looks like your Dalriria app crashed. A bug report will be sent to the developers when you relaunch the app.", "Oops! Dalriria has crashed :(");
              });

            hockeyClient.UseCustomResourceManager(HockeyApp.ResourceManager);

            string email = UserData.GetUserSettingsForKey("Email") as string;
            string fname = UserData.GetUserSettingsForKey("FirstName") as string;
            string lname = UserData.GetUserSettingsForKey("LastName") as string;

            if(email.Length > 0 && fname.Length > 0 && lname.Length > 0)
            {
                hockeyClient.SetContactInfo(fname + " " + lname, email);
            }


            await HockeyClient.Current.SendCrashesAsync(true);

            // The callback closes the main window, if one exists, and returns true.
            await HockeyClient.Current.CheckForUpdatesAsync(true, () =>
            {
                if (System.Windows.Application.Current.MainWindow != null)
                {
                    System.Windows.Application.Current.MainWindow.Close();
                }

                return true;
            });

        }
    }
}
