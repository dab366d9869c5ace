/*
 * Settings panel of the agent that shows a cAgentSettings object in its controls and writes the
 * controls back into it. SetSettings must be called before UlozitNastaveni, because it stores the
 * Settings instance that nactiSeDoTextBoxu reads and that saving overwrites. Several Utils flags
 * decide which controls are hidden or locked, both in the constructor and on each load.
 */
using CYVETO.Sys;
using System;
using System.Windows;
using System.Windows.Controls;


namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Interaction logic for ucSettings.xaml
    /// </summary>
    public partial class ucSettings : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public ucSettings()
        {
            InitializeComponent();
            if (Utils.OnlyWcf)
            {
                this.chckNoWCF.Visibility = System.Windows.Visibility.Hidden;
            }
            this.lblAppServer.Content = "Adresa aplikačního serveru";
            this.lblLocalFolder.Content = "Lokální složka aplikace";

            // Loading and saving both check this visibility, so outside that environment IsRobot
            // is never shown as checked and is always saved as false.
            this.chckRobot.Visibility = SharedFramework.IsCYVETOEnvironment() ? Visibility.Visible : Visibility.Hidden; //omezeni

        }

        /// <summary>
        /// Nastaví nastavení
        /// </summary>
        /// <param name="settings"></param>
        public void SetSettings(cAgentSettings settings)
        {
            this.Settings = settings;
            this.nactiSeDoTextBoxu();
        }
        /// <summary>
        /// Nastavení
        /// </summary>
        public cAgentSettings Settings { get; private set; }
        /// <summary>
        /// Applies the Utils layout restrictions first, then copies Settings into the controls;
        /// with Settings null only the restrictions are applied and the controls keep their current
        /// values.
        /// </summary>
        private void nactiSeDoTextBoxu()
        {
            this.btnLocalFolder.Visibility = Utils.BezimZWebu || Utils.IsXBAP ? Visibility.Hidden : Visibility.Visible;
            // Read-only in the same cases where the browse button is hidden, so the folder cannot
            // be changed by typing either.
            this.txtLocalFolder.IsReadOnly = Utils.BezimZWebu || Utils.IsXBAP ? true : false;
            if (Utils.Force32bitClient || Utils.ForceAnyCPUClient)
            {
                this.rowClientPlatform3264.Height = new GridLength(0);
            }
            if (Utils.ForceClassicClient || Utils.ForceWPFClient)
            {
                this.rowClientWinFormsWPF.Height = new GridLength(0);
                Grid.SetRow(lblClient, 1);
            }
            if (Utils.Force32bitClient || Utils.ForceAnyCPUClient)
            {
                if (Utils.ForceClassicClient || Utils.ForceWPFClient)
                {
                    // Both client rows are already at zero height here, so the whole client grid
                    // is hidden.
                    this.GridClient.Visibility = Visibility.Hidden;
                }
            }
            if (this.Settings != null)
            {
                this.txtAppServer.Text = this.Settings.SourcePath;
                this.txtLocalFolder.Text = this.Settings.TargetPath;
                // The checkbox is the inverse of PouzivatWcf, so PouzivatWcf true leaves it
                // unchecked.
                this.chckNoWCF.IsChecked = !this.Settings.PouzivatWcf;
                this.chckCreateLog.IsChecked = this.Settings.LogovatPrubeh;
                this.chckDownloadPDB.IsChecked = this.Settings.StahovatPDBKnihovny;
                this.chckShowAlways.IsChecked = this.Settings.ZobrazovatDotaz;
                this.chckNoProxy.IsChecked = this.Settings.NeProxy;
                // Each radio pair is set as complements, so exactly one button of a pair is
                // checked; for example, Bit32 false checks rbClient64 and clears rbClient32.
                this.rbClient32.IsChecked = this.Settings.Bit32;
                this.rbClient64.IsChecked = !this.Settings.Bit32;
                this.rbClientClasic.IsChecked = this.Settings.KlasickyKlient;
                this.rbClientWPF.IsChecked = !this.Settings.KlasickyKlient;
                this.chckRobot.IsChecked = this.chckRobot.Visibility == Visibility.Visible && this.Settings.IsRobot;
            }
        }

        /// <summary>
        /// Uloží nastavení do souboru XML.
        /// </summary>
        /// <returns></returns>
        public bool UlozitNastaveni()
        {
            // The checks run in order and each later one requires ok, so at most one message is
            // shown, and Settings is left untouched when any check fails.
            bool ok = true;
            if (string.IsNullOrWhiteSpace(this.txtAppServer.Text))
            {
                ok = false;
                Utils.MessageBoxShow("Zadejte adresu aplikačního serveru.");
            }
            if (ok && string.IsNullOrWhiteSpace(this.txtLocalFolder.Text))
            {
                ok = false;
                Utils.MessageBoxShow("Zadejte lokální složku aplikace.");
            }
            // IsChecked is a nullable bool, so comparing it with true treats both false and null
            // as unchecked.
            if (ok && this.rbClient32.IsChecked != true && this.rbClient64.IsChecked != true)
            {
                ok = false;
                Utils.MessageBoxShow("Vyberte 32/64bit platformu.");
            }
            if (ok && this.rbClientClasic.IsChecked != true && this.rbClientWPF.IsChecked != true)
            {
                ok = false;
                Utils.MessageBoxShow("Vyberte klasický/WPF typ klienta.");
            }
            if (ok)
            {
                this.Settings.SourcePath = this.txtAppServer.Text;
                this.Settings.TargetPath = this.txtLocalFolder.Text;
                // A checked chckNoWCF is saved as PouzivatWcf false, mirroring the inversion used
                // when loading.
                this.Settings.PouzivatWcf = !this.chckNoWCF.IsChecked.Value;
                this.Settings.LogovatPrubeh = this.chckCreateLog.IsChecked.Value;
                this.Settings.StahovatPDBKnihovny = this.chckDownloadPDB.IsChecked.Value;
                this.Settings.ZobrazovatDotaz = this.chckShowAlways.IsChecked.Value;
                this.Settings.NeProxy = this.chckNoProxy.IsChecked.Value;
                // Bit32 and KlasickyKlient come only from the first button of each pair; the
                // second button matters only for the validation above.
                this.Settings.Bit32 = this.rbClient32.IsChecked.Value;
                this.Settings.KlasickyKlient = this.rbClientClasic.IsChecked.Value;
                this.Settings.IsRobot = this.chckRobot.Visibility == Visibility.Visible && this.chckRobot.IsChecked == true;
                // ZapisSeDoSouboru is called on Settings before NactiSeZXmlFajlu, and only after
                // every check has passed.
                this.Settings.ZapisSeDoSouboru();
                this.Settings.NactiSeZXmlFajlu();
            }
            return ok;
        }
        /// <summary>
        /// Opraví cestu accessdenied
        /// </summary>
        /// <param name="e"></param>
        public void OpravCestuAccesDenied(Exception e)
        {
            // The folder text box is refreshed from Settings.TargetPath only when
            // Utils.OpravCestuAccesDenied returns true, which keeps the shown folder in step with
            // Settings.
            if (Utils.OpravCestuAccesDenied(e, this.Settings))
            {
                this.txtLocalFolder.Text = this.Settings.TargetPath;
            }
        }


        #region Events
        private void btnLocalFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new CYVETOOpenDirectory();
                var adr = dialog.DirectoryName;
                // A null DirectoryName leaves the current folder text unchanged; any exception
                // from the dialog is shown through Utils.MessageBoxErrorShow instead of
                // propagating.
                if (adr != null) this.txtLocalFolder.Text = adr;
            }
            catch (Exception ex)
            {
                Utils.MessageBoxErrorShow(ex);
            }
        }



        #endregion
    }
}
