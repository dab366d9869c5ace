/*
 * Modal message box window that shows a text with either an OK button or Yes/No buttons and
 * returns which one closed it. Show is the only way to create it, because the constructor is
 * private. Show builds, initialises and shows the window inside one action, which runs either
 * directly or synchronously through mainThreadDispatcher. The result travels from the button
 * handlers through the messageBoxResult field back to Show after ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// MessageBox v duchu WPF
    /// </summary>
    public partial class winMessageBox : Window
    {
        /// <summary>
        /// Dispatcher hlavního vlákna, přes který se message box zobrazuje.
        /// Pokud není nastaven, zobrazí se message box v aktuálním vlákně.
        /// </summary>
        public static Dispatcher mainThreadDispatcher { get; set; }

        /// <summary>
        /// Zobrazí message box
        /// </summary>
        /// <param name="text">Text, který se má zobrazit</param>
        /// <param name="isQuestion">Dotaz</param>
        /// <param name="isWarning">Varování</param>
        /// <returns></returns>
        public static MessageBoxResult Show (string text, bool isQuestion = false, bool isWarning = false)
        {
            MessageBoxResult ret = MessageBoxResult.No;
            // The lambda writes ret from inside the action, so Show can return the real answer
            // only because both paths below run the action to completion before returning.
            var action = new System.Action(() =>
            {
                var box = new winMessageBox();
                box.init(text,isQuestion,isWarning);
                box.ShowDialog();
                // If the window is closed without pressing a button, messageBoxResult keeps its
                // initial No, and that is what Show returns.
                ret = box.messageBoxResult;
            });
            if (mainThreadDispatcher == null)
            {
                action.Invoke();
            }
            else
            {
                // Dispatcher.Invoke blocks until the action has finished on the dispatcher's
                // thread, so callers on other threads still receive the result.
                mainThreadDispatcher.Invoke(action);
            }
            return ret;
        }

        /// <summary>
        /// Návratový kód z message boxu
        /// </summary>
        private MessageBoxResult messageBoxResult = MessageBoxResult.No;
        private winMessageBox()
        {
            this.InitializeComponent();
            if (Utils.MainWPFControl != null && Utils.MainWPFControl.MainWPFWindow != null)
            {
                this.Owner = Utils.MainWPFControl.MainWPFWindow;
            }
            this.Icon = Utils.GetIconForWPFWindow() ?? this.Icon;
            this.Title = "Agent " + Utils.JmenoAplikace;
            this.Title = this.Title.ToUpper();
            // The template is applied by the time Loaded fires, so PART_MINIMIZE is looked up
            // there. A template without that part leaves nothing to hide, and errors are shown
            // only when Utils.ShowExceptionCallStack is set.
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

        /// <summary>
        /// isQuestion decides both the buttons and the icon and takes precedence over isWarning:
        /// with both true, the window still shows Yes/No and the question-mark image. isWarning
        /// only swaps the info image for the noWay one.
        /// </summary>
        private void init(string text, bool isQuestion = false, bool isWarning = false) {
            this.tbMessage.Text = text;
            if (isQuestion)
            {
                this.btnOK.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btnYes.Visibility = Visibility.Collapsed;
                this.btnNo.Visibility = Visibility.Collapsed;
            }
            
            if (isQuestion)
            {
                this.img.Source = Utils.GetBitmapSourceFromBitmap(Resource.msgbox_questionMark);
            } else
            if (isWarning)
            {
                this.img.Source = Utils.GetBitmapSourceFromBitmap(Resource.msgbox_noWay);
            }
            else
            {
                this.img.Source = Utils.GetBitmapSourceFromBitmap(Resource.msgbox_info);
            }
        }

        #region Events

        /// <summary>
        /// Each button handler stores its result before calling Close, which ends ShowDialog in
        /// Show so the stored value is read afterwards.
        /// </summary>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.messageBoxResult = MessageBoxResult.Yes;
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.MessageBoxErrorShow(ex, null, Utils.JmenoAplikace, this);
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.messageBoxResult = MessageBoxResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.MessageBoxErrorShow(ex, null, Utils.JmenoAplikace, this);
            }
        }
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.messageBoxResult = MessageBoxResult.No;
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.MessageBoxErrorShow(ex, null, Utils.JmenoAplikace, this);
            }
        } 
        #endregion
    }
}
