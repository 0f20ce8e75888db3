/*
 * Shows a modal message window with a header, text and an optional image, and cancels its own
 * close requests unless they come through the OK button or the Enter key. ShowNotify builds and
 * shows the window; both of those paths go through _Close, which lifts the block that
 * Window_Closing otherwise applies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Umbar_2
{
    /// <summary>
    /// Interaction logic for NotifyWindow.xaml
    /// </summary>
    public partial class NotifyWindow : Window
    {
        public enum ImagesShowDialog
        {
            /// <summary>
            /// Has no case in the constructor's switch, so path stays empty and the constructor
            /// leaves ImageImage untouched.
            /// </summary>
            Standart,
            TD_25,
            TD_53,
            OneC_25,
            OneC_64,
            OneC_Blue_16,
            OneC_Blue_32,
            EB_16,

        }

        /// <summary>
        /// While true, Window_Closing cancels every close, including the title-bar button.
        /// </summary>
        bool BlockClosing = true;

        NotifyWindow(string header, string content, ImagesShowDialog image)
        {
            InitializeComponent();

            this.Title = header;
            this.Headerlbl.Content = header;
            this.Contentlbl.Text = content;

            double heigh = 0;
            string path = "";
            switch (image)
            {
                case ImagesShowDialog.TD_25:
                    path = "images/td_25x28.png";
                    heigh = 25;
                    break;
                case ImagesShowDialog.TD_53:
                    path = "images/td_53x58.png";
                    heigh = 53;
                    break;
                case ImagesShowDialog.OneC_25:
                    path = "images/onec_25x25.png";
                    heigh = 25;
                    break;
                case ImagesShowDialog.OneC_64:
                    path = "images/onec_64x64.png";
                    heigh = 64;
                    break;
                case ImagesShowDialog.OneC_Blue_16:
                    path = "images/onec_blue_16x16.png";
                    heigh = 16;
                    break;
                case ImagesShowDialog.OneC_Blue_32:
                    path = "images/onec_blue_32x32.png";
                    heigh = 32;
                    break;
                case ImagesShowDialog.EB_16:
                    path = "images/eb_16x16.png";
                    heigh = 16;
                    break;

            }

            if (!string.IsNullOrEmpty(path))
            {
                this.ImageImage.Height = heigh;
                // Pack URI into this assembly's resources; for example, TD_25 gives
                // ";component/images/td_25x28.png" with a height of 25.
                this.ImageImage.Source = new BitmapImage(new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + path));
            }

        }


        public static void ShowNotify(string header, string content, ImagesShowDialog image)
        {
            NotifyWindow application = new NotifyWindow(header, content, image);
            // Blocks the caller until the window closes.
            application.ShowDialog();
        }

        void _Close()
        {
            // Cleared before DialogResult is set, because setting DialogResult on a modal window
            // starts closing it, and Closing would cancel that close if the flag were still true.
            BlockClosing = false;
            this.DialogResult = true;
        }

        private void Okbtn_Click(object sender, RoutedEventArgs e)
        {
            _Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = BlockClosing;
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Because PreviewKeyUp tunnels from the window, Enter closes the dialog like OK even
            // when a child control has focus.
            if (e.Key == Key.Return)
            {
                _Close();
            }
        }
    }
}
