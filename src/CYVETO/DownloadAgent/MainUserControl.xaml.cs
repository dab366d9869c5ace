/*
 * Drives the agent's single window. On construction it loads settings through cClientAgent, then
 * either shows the settings panel or, once the control has loaded, starts the download on a
 * BackgroundWorker. cClientAgent reports progress, text and errors back through the public
 * methods, and each of them marshals onto the UI thread with Dispatcher.Invoke, so they can be
 * called from the worker. The worker's result decides whether the settings panel reappears with
 * error and tip tabs or the application exits. Failures are routed through runWithinTryCatch, and
 * taskbar progress and overlays change only when MainWPFWindow and its TaskbarItemInfo are set.
 */
using System;
using Microsoft.Win32.SafeHandles;
using CYVETO.Wcf;
using System.Windows.Shell;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Security.Principal;
using System.Windows.Documents;
using ICSharpCode.SharpZipLib.Zip;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Security.Policy;

namespace CYVETO.DownloadAgent
{
    public partial class MainUserControl : UserControl, IDownloadProgressWindow, IMainWPFControl
    {
        /// <summary>
        /// Created lazily by createPnlSettings and reused afterwards, so the same panel is moved
        /// between containers rather than recreated.
        /// </summary>
        ucSettings pnlSettings;
        /// <summary>
        /// Created on the first downloadAndRun and reused; RunWorkerAsync throws
        /// InvalidOperationException while the worker is still busy, and downloadAndRun's catch
        /// then opens the settings window with that exception.
        /// </summary>
        BackgroundWorker worker = null;

        cClientAgent clientAgent;

        /// <summary>
        /// Parametrem se určí okno, z kterého se volá metoda GetAncestor
        /// </summary>
        /// <param name="hwnd">handle okna</param>
        /// <param name="flags">GaFlags</param>
        /// <returns>handle rodiče okna, je-li vyplněn parametr GaFlags na 2</returns>
        [DllImport("user32", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        [DllImport("user32", CharSet = CharSet.Auto, ExactSpelling = false)]
        static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        public MainUserControl()
        {
            Utils.MainWPFControl = this;

            InitializeComponent();

            this.btnSaveAndRun.Content = "Uložit a spustit " + Utils.JmenoAplikace;
            // Everything that depends on the loaded settings runs inside runWithinTryCatch, so a
            // failure here opens the settings window with the error instead of ending
            // construction.
            runWithinTryCatch(() =>
            {
                Application.Current.MainWindow.Title = ("Agent " + Utils.JmenoAplikace).ToUpper();

                lblMainText.Content = Application.Current.MainWindow.Title;

                clientAgent = new cClientAgent(this);

                clientAgent.NactiNastaveni();

                // Settings are shown first only when an immediate download was not requested and
                // the saved settings ask for the prompt; in every other case the download starts
                // automatically.
                if (!Utils.DownloadImmediately && clientAgent.Setting.ZobrazovatDotaz)
                {
                    ShowSettingsWindow(null);
                }
                else
                {

                    // The start is deferred to Loaded and then queued at Render priority, so the
                    // window is laid out before the worker begins reporting progress.
                    this.Loaded += (o, e) =>
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                        {
                            downloadAndRun();
                        }));
                    };
                }

            });
        }

        public void SetMoveAndStart()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                runWithinTryCatch(() =>
                {
                    this.Background = System.Windows.Media.Brushes.Red;
                });
            }));
        }

        public Window MainWPFWindow
        {
            get;
            set;
        }
        
        public void LoginOrShowProxyAuthenticationWindow(string userName, string password)
        {
            // Runs on the UI thread; a silent login is tried first and the dialog is shown modally
            // only if it fails, while blank arguments leave the dialog's own values untouched.
            this.Dispatcher.Invoke(new Action(() =>
            {
                var d = new winProxyAuthentication();
                if (!String.IsNullOrWhiteSpace(userName))
                {
                    d.UserName = userName;
                }
                if (!String.IsNullOrWhiteSpace(password))
                {
                    d.Password = password;
                }

                if (!d.TryToLogSilently(false))
                    d.ShowDialog();
            }));
        }

        public bool ShowSettingsWindowWinForms(cAgentSettings settings, Exception e)
        {
            return true;
        }

        public void ShowSettingsWindow(Exception e)
        {
            // The trailing true passed to runWithinTryCatch sends a failure here to a message box;
            // with the default, the catch would call ShowSettingsWindow again and recurse.
            this.Dispatcher.Invoke(new Action(() =>
            {

                runWithinTryCatch(() =>
                {
                    // A null exception means an ordinary settings visit; a non-null one switches
                    // the taskbar to the error look and places the panel inside the tab control
                    // next to the error text.
                    if (e == null)
                    {
                        SetNormalState();
                    }
                    else
                    {
                        SetErrorState();
                    }

                    setUcSettingsVisibility(true);
                    setUcSettingsLocation(e != null);

                    pnlSettings.SetSettings(clientAgent.Setting);

                    this.txtError.Text = Utils.GetFullExceptionText(e);
                    pnlSettings.OpravCestuAccesDenied(e);

                    tabControl.Visibility = System.Windows.Visibility.Visible;

                    // Without a tip stream the error tab is selected and the tip tab hidden; with
                    // one, the RTF is loaded and the tip tab selected. A null exception finally
                    // overrides both by selecting the settings tab.
                    var ms = Utils.GetTipMessageRTFStream(e);
                    if (ms == null)
                    {
                        var range = new TextRange(rtbTip.Document.ContentStart, rtbTip.Document.ContentEnd);
                        range.Text = "";

                        tabControl.SelectedItem = tabItemError;
                        tabItemTip.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        var range = new TextRange(rtbTip.Document.ContentStart, rtbTip.Document.ContentEnd);
                        range.Load(ms, System.Windows.DataFormats.Rtf);
                        // The stream is closed here once its content has been loaded into the
                        // document.
                        ms.Close();

                        tabItemTip.Visibility = System.Windows.Visibility.Visible;
                        tabControl.SelectedItem = tabItemTip;
                    }

                    if (e == null)
                    {
                        tabControl.SelectedItem = tabItemSettings;
                    }

                }, true);
            }));
        }

        public void SetNormalState()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                runWithinTryCatch(() =>
                {
                    if (MainWPFWindow != null && MainWPFWindow.TaskbarItemInfo != null)
                    {
                        // Clears every taskbar property that SetErrorState, InicializeDownload and
                        // SetMainText may have set.
                        MainWPFWindow.TaskbarItemInfo.ProgressValue = Double.NaN;
                        MainWPFWindow.TaskbarItemInfo.Overlay = null;
                        MainWPFWindow.TaskbarItemInfo.Description = null;
                        MainWPFWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                    }
                });
            }));
        }

        public void SetErrorState()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                runWithinTryCatch(() =>
                {
                    // Skipped entirely when no cancel overlay was loaded, so the taskbar then
                    // keeps its previous state.
                    if (MainWPFWindow != null && MainWPFWindow.TaskbarItemInfo != null && Utils.OverlayCancel != null)
                    {
                        MainWPFWindow.TaskbarItemInfo.ProgressValue = 50;
                        MainWPFWindow.TaskbarItemInfo.Overlay = Utils.OverlayCancel;
                        MainWPFWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
                    }
                });
            }));
        }

        /// <summary>
        /// Swaps the two layout rows: showing settings collapses the progress row to zero height
        /// and lets the settings row size to its content, and hiding reverses that and restores the
        /// plain title.
        /// </summary>
        void setUcSettingsVisibility(bool visible)
        {
            if (visible)
            {
                createPnlSettings();

                Application.Current.MainWindow.Title = ("Nastavení agenta " + Utils.JmenoAplikace).ToUpper();

                rowProgressBar.Height = new GridLength(0);
                rowSettings.Height = new GridLength(1, GridUnitType.Auto);

                gridProgressBar.Visibility = System.Windows.Visibility.Hidden;
                gridTabControlAndPnlSettings.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Application.Current.MainWindow.Title = ("Agent " + Utils.JmenoAplikace).ToUpper();

                rowProgressBar.Height = new GridLength(1, GridUnitType.Star);
                rowSettings.Height = new GridLength(0);

                gridProgressBar.Visibility = System.Windows.Visibility.Visible;
                gridTabControlAndPnlSettings.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        void setUcSettingsLocation(bool toTabItem)
        {
            // Ensures the panel exists even when setUcSettingsVisibility was not called first.
            createPnlSettings();

            if (toTabItem)
            {
                // A WPF element can have only one logical parent, so the panel is removed from the
                // grid before it becomes the tab content.
                if (gridTabControlAndPnlSettings.Children.Contains(pnlSettings))
                    gridTabControlAndPnlSettings.Children.Remove(pnlSettings);
                tabItemSettings.Content = pnlSettings;
                tabControl.Visibility = Visibility.Visible;
                tabItemError.Visibility = Visibility.Visible;
            }
            else
            {
                // Without an error only the settings tab stays visible; ShowSettingsWindow may
                // still show the tip tab again afterwards.
                tabItemError.Visibility = Visibility.Hidden;
                tabItemTip.Visibility = Visibility.Hidden;

                tabItemSettings.Content = pnlSettings;
            }
        }

        void createPnlSettings()
        {
            if (pnlSettings == null)
            {
                pnlSettings = new ucSettings();
                Grid.SetRow(pnlSettings, 0);
                Grid.SetColumnSpan(pnlSettings, 2);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitApplication();
        }

        private void btnSaveAndRun_Click(object sender, RoutedEventArgs e)
        {
            runWithinTryCatch(() =>
            {
                // The download restarts only when UlozitNastaveni returns true; otherwise the
                // settings panel stays up.
                if (pnlSettings.UlozitNastaveni())
                {
                    downloadAndRun();
                }
            });
        }

        void downloadAndRun()
        {
            // Set just before ExitApplication, so an exception raised while shutting down is not
            // shown as an error.
            bool exiting = false;
            try
            {
                try
                {
                    setUcSettingsVisibility(false);
                    // The worker and its DoWork handler are created only on the first call; later
                    // calls reuse both.
                    if (worker == null)
                    {
                        worker = new BackgroundWorker();

                        worker.DoWork += (o, e) =>
                        {
                            runWithinTryCatch(() =>
                            {
                                // Runs on the worker thread; the result is handed to the UI
                                // thread, where Continue means show the settings again with
                                // ProcessException, and anything else means exit.
                                var res = clientAgent.TakToVsechnoSpust(false);
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (res.Continue)
                                        {
                                            ShowSettingsWindow(res.ProcessException);
                                        }
                                        else
                                        {
                                            exiting = true;
                                            MainUserControl.ExitApplication();
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        if(!exiting)
                                            Utils.MessageBoxErrorShow(ex);
                                    }
                                }));
                            });
                        };
                    }
                    worker.RunWorkerAsync();
                }
                catch (Exception e)
                {
                    if (!exiting)
                        ShowSettingsWindow(e);
                }
            }
            catch (Exception ee)
            {
                if (!exiting)
                    Utils.MessageBoxErrorShow(ee);
            }
        }

        /// <summary>
        /// Runs an action and by default turns any exception into the settings window showing it.
        /// With exceptionToMessageBoxOnly the exception is rethrown to the outer catch and shown in
        /// a message box; that outer catch also receives failures of ShowSettingsWindow itself.
        /// </summary>
        void runWithinTryCatch(Action a, bool exceptionToMessageBoxOnly = false)
        {
            try
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    if (exceptionToMessageBoxOnly)
                        throw;

                    ShowSettingsWindow(e);
                }
            }
            catch (Exception ee)
            {
                Utils.MessageBoxErrorShow(ee);
            }
        }

        public void InicializeDownload(int max, bool justPreInit)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                runWithinTryCatch(() =>
                {
                    // With justPreInit the total is not yet known, so the taskbar shows
                    // indeterminate progress and the bar gets a placeholder maximum of 100;
                    // otherwise the maximum is max.
                    if (MainWPFWindow != null && MainWPFWindow.TaskbarItemInfo != null && Utils.OverlayDownloading != null)
                    {
                        MainWPFWindow.TaskbarItemInfo.ProgressValue = 50;
                        MainWPFWindow.TaskbarItemInfo.Overlay = Utils.OverlayDownloading;
                        MainWPFWindow.TaskbarItemInfo.ProgressState = justPreInit ? TaskbarItemProgressState.Indeterminate : TaskbarItemProgressState.Normal;

                    }
                    progressBar.Value = 0;
                    progressBar.Maximum = justPreInit ? 100 : max;
                });
            }));
        }

        public void NastavPozici(int pozice)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (MainWPFWindow != null && MainWPFWindow.TaskbarItemInfo != null)
                {
                    // The taskbar expects a fraction from 0 to 1, so the position is divided by
                    // the bar's maximum, e.g. 30 of 120 gives 0.25; a zero maximum gives 0 instead
                    // of dividing by zero.
                    if (progressBar.Maximum != 0)
                    {
                        MainWPFWindow.TaskbarItemInfo.ProgressValue = pozice / progressBar.Maximum;
                    }
                    else
                    {
                        MainWPFWindow.TaskbarItemInfo.ProgressValue = 0;
                    }
                    MainWPFWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                }
                progressBar.Value = pozice;
            }));
        }

        public void SetMainText(string text)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                runWithinTryCatch(() =>
                 {
                     if (MainWPFWindow != null && MainWPFWindow.TaskbarItemInfo != null)
                         MainWPFWindow.TaskbarItemInfo.Description = text;

                     // The taskbar description has already taken the raw text; the label below
                     // also clears the detailed line so stale text from SetText does not remain
                     // under the new heading.
                     text = text ?? "";
                    // Keeps the first 90 characters; "..." is appended only when the text was cut, so
                    // a 100-character text shows 90 characters plus "...".
                    lblMainText.Content = text.Substring(0, Math.Min(text.Length, 90)) + (text.Length > 90 ? "..." : "");
                    lblDetailedText.Content = "";
                });
            }));
        }

        public void SetText(string text)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                runWithinTryCatch(() =>
                 {
                     text = text ?? "";
                    // Same 90-character cut as SetMainText, e.g. a 95-character text becomes 90
                    // characters plus "...".
                    lblDetailedText.Content = text.Substring(0, Math.Min(text.Length, 90)) + (text.Length > 90 ? "..." : "");
                });
            }));
        }
        /// <summary>
        /// Static, with no instance state. In a browser-hosted run the hosting window is first
        /// asked to close through its ancestor's handle; then the application shuts down and the
        /// process exits with code 0, and any exception along the way is swallowed.
        /// </summary>
        public static void ExitApplication()
        {
            try
            {
                if (Utils.IsXBAP)
                {
                    var helper = new WindowInteropHelper(Application.Current.MainWindow);
                    //Close window in another app domain
                    //http://stackoverflow.com/questions/7822064/how-to-close-loose-xbap-window-from-another-application/7822178#7822178
                    PostMessage(GetAncestor(helper.Handle, 2), 0x0010, IntPtr.Zero, IntPtr.Zero);
                }
                Application.Current.Shutdown();
                // Environment.Exit ends the process even while other threads, such as the
                // BackgroundWorker, are still running.
                System.Environment.Exit(0);
            }
            catch
            {
            }

        }
    }
}
