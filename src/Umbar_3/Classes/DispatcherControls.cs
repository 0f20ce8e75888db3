/*
 * ShowMyDialog blocks on a modal window and hands back its answer. SetStateProgressBar either
 * shows a bar reset to zero or collapses it.
 */
using System.Windows;
using System.Windows.Controls;
using Umbar_3.Windows;

namespace Umbar_3.Classes
{
    /// <summary>
    /// The program's dialog and progress-bar helpers for the pages and App.
    /// </summary>
    public static class DispatcherControls
    {
        public static MyDialogWindow.TypeAnswerMyDialog ShowMyDialog(string text, MyDialogWindow.TypeMyDialog type = MyDialogWindow.TypeMyDialog.OK)
        {
            MyDialogWindow dialog = new MyDialogWindow(text, type);
            dialog.ShowDialog();
            // This is read after ShowDialog returns, so it holds the choice the user made.
            return dialog.result;
        }

        public static void SetStateProgressBar(ProgressBar pb, bool state, bool isIndeterminate = false)
        {
            if (state)
            {
                pb.Value = 0;
                pb.IsIndeterminate = isIndeterminate;
                pb.Visibility = Visibility.Visible;
            }
            else
            {
                pb.IsIndeterminate = false;
                // Collapsed, unlike Hidden, also frees the bar's layout space.
                pb.Visibility = Visibility.Collapsed;
            }
        }
    }
}
