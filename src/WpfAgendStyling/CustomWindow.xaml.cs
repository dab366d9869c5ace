/*
 * Handles the title bar and caption buttons of a custom window template kept in a resource
 * dictionary, where the handlers have no window of their own. Each handler finds the owning Window
 * from the sending Border or Button through Utils.GetControlFromTo, and does nothing when none is
 * found.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CYVETO.DownloadAgent;

namespace WpfAgendStyling
{
    public partial class CustomWindow : ResourceDictionary
    {
        private void PART_TITLEBAR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window window = Utils.GetControlFromTo<Border, Window>(sender);
            if (window != null)
            {
                // DragMove needs the left button to be down, which this MouseLeftButtonDown
                // handler ensures.
                window.DragMove();
            }
        }

        private void PART_CLOSE_Click(object sender, RoutedEventArgs e)
        {
            Window window = Utils.GetControlFromTo<Button, Window>(sender);
            if (window != null)
            {
                window.Close();
            }
        }

        private void PART_MAXIMIZE_RESTORE_Click(object sender, RoutedEventArgs e)
        {
            Window window = Utils.GetControlFromTo<Button, Window>(sender);
            if (window != null)
            {
                // A Normal window becomes Maximized, while a Maximized or Minimized one goes back
                // to Normal.
                if (window.WindowState == WindowState.Normal)
                {
                    window.WindowState = WindowState.Maximized;
                    return;
                }
                window.WindowState = WindowState.Normal;
            }
        }

        private void PART_MINIMIZE_Click(object sender, RoutedEventArgs e)
        {
            Window window = Utils.GetControlFromTo<Button, Window>(sender);
            if (window != null)
            {
                window.WindowState = WindowState.Minimized;
            }
        }
    }
}
