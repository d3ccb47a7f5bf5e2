using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Dalriria.Core.Helpers;
using Dalriria.Core.Messenger;

namespace Dalriria.UI
{
    /// <summary>
    /// The sign-in window.
    /// </summary>
    public class MainWindow : Window
    {
        private readonly TextBox _email = new TextBox();
        private readonly PasswordBox _password = new PasswordBox();
        private readonly TextBlock _result = new TextBlock();

        public MainWindow()
        {
            Title = "Dalriria";
            Width = 300;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;

            var signIn = new Button();
            signIn.Content = "Sign in";
            signIn.Margin = new Thickness(0, 8, 0, 8);
            signIn.Click += (sender, e) => MessageManager.Shared.SendMessage(new JSMessage(JSMessageNames.LoginUser, new Dictionary<string, object>()
            {
                { "Email", _email.Text },
                { "Password", _password.Password }
            }));

            var panel = new StackPanel();
            panel.Margin = new Thickness(12);
            panel.Children.Add(new Label() { Content = "Email" });
            panel.Children.Add(_email);
            panel.Children.Add(new Label() { Content = "Password" });
            panel.Children.Add(_password);
            panel.Children.Add(signIn);
            panel.Children.Add(_result);
            Content = panel;
        }

        public void ShowLoginResult(bool success)
        {
            _result.Text = success ? "Signed in as " + UserData.GetUserSettingsForKey("FirstName") + " " + UserData.GetUserSettingsForKey("LastName") : "Sign in failed: check the email and password";
        }
    }
}
