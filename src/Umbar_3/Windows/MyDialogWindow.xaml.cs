/*
 * A modal message window with either a single OK button or YES and NO buttons. The constructor
 * hides and disables the unused buttons and resizes the grid columns. A button click turns its
 * CommandParameter into an answer stored in result.
 */
using Umbar_3.Pages;
using System;
using System.Windows;
using System.Windows.Controls;
using Umbar_3;

namespace Umbar_3.Windows
{
    /// <summary>
    /// Interaction logic for MyDialogWindow.xaml
    /// </summary>
    public partial class MyDialogWindow : Window
    {
        public enum TypeMyDialog { OK, YESNO }
        private TypeMyDialog _type;
        /// <summary>
        /// Numbering starts at 1, so if the window closes without a button click, result keeps its
        /// default 0, which matches no named answer.
        /// </summary>
        public enum TypeAnswerMyDialog { OK = 1, YES, NO }
        public TypeAnswerMyDialog result;

        public MyDialogWindow(string text, TypeMyDialog type)
        {
            InitializeComponent();
            _type = type;

            TextTextBox.Text = text;

            switch (type)
            {
                case TypeMyDialog.OK:
                    YesButton.Visibility = Visibility.Collapsed;
                    YesButton.IsEnabled = false;
                    NoButton.Visibility = Visibility.Collapsed;
                    NoButton.IsEnabled = false;

                    GridButtons.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    break;
                case TypeMyDialog.YESNO:
                    OkButton.Visibility = Visibility.Collapsed;
                    OkButton.IsEnabled = false;

                    GridButtons.ColumnDefinitions[1].Width = new GridLength(10, GridUnitType.Star);
                    GridButtons.ColumnDefinitions[2].Width = new GridLength(10, GridUnitType.Star);
                    break;
                default:
                    break;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
        }

        private void EventClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog. A parameter that is not
            // an answer name leaves the window open and result unchanged.
            if (Enum.TryParse((sender as Button).CommandParameter.ToString(), out TypeAnswerMyDialog status))
            {
                result = status;
                DialogResult = true;
            }
        }
    }
}
