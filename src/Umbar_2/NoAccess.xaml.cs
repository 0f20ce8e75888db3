/*
 * Shows a window that cannot be closed the normal way, because its closing handler cancels every
 * close. The OK button therefore ends the whole process, and a second button clears the stored
 * access hash and saves the settings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Umbar_2.classes;

namespace Umbar_2
{
    /// <summary>
    /// Логика взаимодействия для NoAccess.xaml
    /// </summary>
    public partial class NoAccess : Window
    {
        public NoAccess()
        {
            InitializeComponent();
        }

        private void okbtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
            // Needed because Window_Closing cancels the Close call above, which leaves the window
            // open.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void clearhashbtn_Click(object sender, RoutedEventArgs e)
        {
            Settings.MySettings.hash_access = null;
            Settings.Save();
            (sender as Button).IsEnabled = false;
        }
    }
}
