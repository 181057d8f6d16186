using System;
using System.Windows;
using DbControl.Model;

namespace DbControl
{
    /// <summary>
    /// Asks for the password; boolLogin is true only when the typed password matches the one
    /// passed in.
    /// </summary>
    public partial class LoginWindow : Window
    {
        public bool boolLogin;
        private readonly LoginObject login;

        public LoginWindow(string prompt, string password)
        {
            InitializeComponent();
            PromptText.Text = prompt;
            login = new LoginObject(password);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                login.Password = PasswordInput.Password;
                boolLogin = true;
                Close();
            }
            catch (ApplicationException ex)
            {
                ErrorText.Text = ex.Message;
                PasswordInput.Clear();
            }
        }
    }
}
