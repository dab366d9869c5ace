/*
 * Sets up the host window: it hands itself to MainUserControl for taskbar updates, loads four
 * overlay images into Utils, creates the TaskbarItemInfo those updates need, and recentres itself
 * on its current screen whenever its size changes.
 */
using System;
using System.Windows.Shell;
using System.Windows.Controls;
using System.Windows;

namespace CYVETO.DownloadAgent
{
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            InitializeComponent();

            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

            mainUserControl.MainWPFWindow = this;

            Utils.OverlayInfo = Utils.GetBitmapSourceFromBitmap(Resource.img_info);
            Utils.OverlayQuestionmark = Utils.GetBitmapSourceFromBitmap(Resource.img_questionmark);
            Utils.OverlayDownloading = Utils.GetBitmapSourceFromBitmap(Resource.img_downloading);
            Utils.OverlayCancel = Utils.GetBitmapSourceFromBitmap(Resource.img_cancel);

            // Without this object, MainUserControl skips every taskbar progress and overlay
            // change.
            TaskbarItemInfo = new TaskbarItemInfo();

            Icon = Utils.GetIconForWPFWindow() ?? Icon;

            this.SizeChanged += (o, e) =>
            {
                try
                {
                    var screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);

                    // Centring uses the working area, which excludes the taskbar; e.g. a 1920-wide
                    // area at Left 0 and a 600-wide window give Left 660.
                    Left = screen.WorkingArea.Left + screen.WorkingArea.Width / 2 - e.NewSize.Width / 2;
                    Top = screen.WorkingArea.Top + screen.WorkingArea.Height / 2 - e.NewSize.Height / 2;
                }
                catch (Exception ex)
                {
                    if (Utils.ShowExceptionCallStack)
                        Utils.MessageBoxErrorShow(ex);
                }
            };
        }
    }
}
