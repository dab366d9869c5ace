/*
 * Proxy credential dialog whose fields are passed to NetKredence.PripojSeNaProxy, either when OK
 * is pressed or directly through TryToLogSilently. The window stays open until a connection
 * attempt from OK succeeds or Cancel is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Interaction logic for winProxyAuthentication.xaml
    /// </summary>
    public partial class winProxyAuthentication : Window
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public winProxyAuthentication()
        {
            this.InitializeComponent();
            if (Utils.MainWPFControl != null && Utils.MainWPFControl.MainWPFWindow != null)
            {
                this.Owner = Utils.MainWPFControl.MainWPFWindow;
            }
            this.Icon = Utils.GetIconForWPFWindow() ?? this.Icon;
            // As in the message box, the template's minimize part is hidden once the template is
            // applied at Loaded, and errors are shown only when Utils.ShowExceptionCallStack is
            // set.
            this.Loaded += (o, e) =>
            {
                try
                {
                    var button = this.Template.FindName("PART_MINIMIZE", this) as Button;
                    if (button != null)
                    {
                        button.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    if (Utils.ShowExceptionCallStack)
                    {
                        Utils.MessageBoxErrorShow(ex);
                    }
                }
            };
        }

        #region Properties
        /// <summary>
        /// Uživatelské jméno.
        /// </summary>
        public string UserName
        {
            get { return this.txtUserName.Text; }
            set
            {
                // Setting a user name also checks the save-password box, so the save flag passed
                // to PripojSeNaProxy is true unless the user clears it.
                this.txtUserName.Text = value;
                this.chckSavePassword.IsChecked = true;
            }
        }
        /// <summary>
        /// Heslo.
        /// </summary>
        public string Password
        {
            get { return this.txtPassword.Password; }
            set { this.txtPassword.Password = value; }
        } 
        #endregion

        #region Methods
        /// <summary>
        /// Pokusí se přihlásit v tuchu
        /// </summary>
        /// <returns>False pokud nešla metoda použít, jinak se přihlásil</returns>
        public bool TryToLogSilently(bool showEx)
        {
            bool result = false;
            // The entered credentials are used only when both the name and the password are
            // non-blank; otherwise PripojSeNaProxy gets null credentials, its further flags and
            // showEx.
            if (!string.IsNullOrWhiteSpace(this.txtUserName.Text) && !string.IsNullOrWhiteSpace(this.txtPassword.Password))
            {
                result = NetKredence.PripojSeNaProxy(this.txtUserName.Text, this.txtPassword.Password, this.chckSavePassword.IsChecked.Value);
            }
            else
            {
                result = NetKredence.PripojSeNaProxy(null, null, false, true, showEx);
            }
            return result;
        }
        #endregion

        #region Events

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool ok = NetKredence.PripojSeNaProxy(this.txtUserName.Text, this.txtPassword.Password, this.chckSavePassword.IsChecked.Value);
                // After a failed attempt the window stays open, so the user can correct the
                // entries and try again.
                if (ok)
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.MessageBoxErrorShow(ex, null, Utils.JmenoAplikace, this);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Any exception while closing is ignored.
            try
            {
                this.Close();
            }
            catch { }
        } 
        #endregion
    }
}
