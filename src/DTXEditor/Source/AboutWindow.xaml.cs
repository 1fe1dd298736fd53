/*
 * Shows the about box. The constructor fills the version label from the running assembly's
 * version, and a hyperlink handler opens the clicked address in the system's default handler.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Reflection;

namespace DTXEditor.Source
{
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            this.VersionText.Text = $"Version: {Assembly.GetExecutingAssembly().GetName().Version}";
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute makes the shell pick a handler for the URL instead of trying to
                // run it as a program; Handled is set only when the launch succeeds.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Failed to open hyperlink: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
