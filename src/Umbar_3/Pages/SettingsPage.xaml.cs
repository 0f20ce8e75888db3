/*
 * Code-behind for a settings page that fills its controls from MySettings.Settings, writes them
 * back and saves them. The constructor loads the certificate list first and only then applies the
 * stored settings, because the active certificate is chosen from that list. Opening the
 * certificate drop-down reloads the list, and closing it brings back the earlier choice by serial
 * number. Other handlers check the NSD account against the server, keep the specialist and control
 * options consistent, lock options unless Security.VerifyHashOnFlashDrive passes, and edit the
 * in-memory collection of 1C credentials.
 */
using Umbar_3.Classes;
using static Umbar_3.Classes.Certificates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Umbar_3.Pages
{
    /// <summary>
    /// Any value that is not a non-empty string gives Collapsed. For example, the integer 5 becomes
    /// null through "as string", so IsNullOrEmpty is true and the result is Collapsed.
    /// </summary>
    public class VisibilityNullableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value as string))
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Despite the name, this maps true to Visible and false or null to Collapsed; a non-bool value
    /// throws on the cast.
    /// </summary>
    public class VisibilityDisabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if ((bool)value)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else
            {
                return Visibility.Collapsed;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Логика взаимодействия для SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
        /// <summary>
        /// Certificate that was selected when the drop-down opened; DropDownClosed uses it and then
        /// sets it back to null.
        /// </summary>
        CertificatesClass previous_selected_certificate = null;

        public SettingsPage()
        {
            InitializeComponent();

            LoadAsyncEvents();
        }

        /// <summary>
        /// async void started from the constructor, so the page appears before the list and the
        /// settings have been applied.
        /// </summary>
        private async void LoadAsyncEvents()
        {
            CertificatesComboBox.ItemsSource = await Classes.Certificates.GetListOfCertificates();
            await LoadSettings();
        }

        /// <summary>
        /// Runs synchronously and returns a completed Task. The certificate is found by SN in the
        /// current ItemsSource, because SelectedItem must be an instance from that list; if no SN
        /// matches, nothing is selected.
        /// </summary>
        private Task LoadSettings()
        {
            List<CertificatesClass> certificates = CertificatesComboBox.ItemsSource as List<CertificatesClass>;
            if (certificates != null && certificates.Count() > 0)
            {
                var certificates_selected = certificates.Where(x => x.SN == MySettings.Settings.ActiveСertificateSN);
                if (certificates_selected != null && certificates_selected.Count() > 0)
                {
                    CertificatesComboBox.SelectedItem = certificates_selected.FirstOrDefault();
                }
            }

            switch (MySettings.Settings.CircleType)
            {
                case CircleType.Opened:
                    OpenedCircleTypeRadioButton.IsChecked = true;
                    break;
                case CircleType.Closed:
                    ClosedCircleTypeRadioButton.IsChecked = true;
                    break;
            }
            LoginNSDTextBox.Text = MySettings.Settings.Login_NSD;
            UseThinClientCheckBox.IsChecked = MySettings.Settings.UseThinClient;
            IsSpecialistCheckBox.IsChecked = MySettings.Settings.IsSpecialist;
            WorkOn1CWithAccountCheckBox.IsChecked = MySettings.Settings.WorkOn1CWithCredentials;
            IsControlSMCheckBox.IsChecked = MySettings.Settings.IsControlSM;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The NSD password is overwritten only when the box is non-empty, so an empty box keeps
        /// the stored password. WorkOn1CWithCredentials is forced to false for non-specialists,
        /// whatever its checkbox shows.
        /// </summary>
        private async Task SaveSettings()
        {
            if (CertificatesComboBox.SelectedItem is CertificatesClass selected_certificate)
            {
                MySettings.Settings.ActiveСertificateSN = selected_certificate.SN;
            }

            if (ClosedCircleTypeRadioButton.IsChecked == true)
            {
                MySettings.Settings.CircleType = CircleType.Closed;
            }
            else
            {
                MySettings.Settings.CircleType = CircleType.Opened;
            }

            MySettings.Settings.Login_NSD = LoginNSDTextBox.Text;
            if (!string.IsNullOrEmpty(PasswordNSDPasswordBox.Password))
            {
                MySettings.Settings.Password_NSD = PasswordNSDPasswordBox.Password;
            }
            MySettings.Settings.UseThinClient = (bool)UseThinClientCheckBox.IsChecked;
            MySettings.Settings.IsSpecialist = (bool)IsSpecialistCheckBox.IsChecked;
            MySettings.Settings.WorkOn1CWithCredentials = (bool)WorkOn1CWithAccountCheckBox.IsChecked;
            MySettings.Settings.IsControlSM = (bool)IsControlSMCheckBox.IsChecked;
            if (!MySettings.Settings.IsSpecialist)
            {
                MySettings.Settings.WorkOn1CWithCredentials = false;
            }

            await MySettings.Save();
        }

        /// <summary>
        /// Reloading replaces the list with new objects, so the old selected object is no longer
        /// among the items; it is saved here so that DropDownClosed can select the matching one by
        /// SN.
        /// </summary>
        private async void CertificatesComboBox_DropDownOpened(object sender, EventArgs e)
        {
            previous_selected_certificate = CertificatesComboBox.SelectedItem as CertificatesClass;
            CertificatesComboBox.ItemsSource = await Classes.Certificates.GetListOfCertificates();
        }

        /// <summary>
        /// The button stays disabled until the label is restored. A second click during the
        /// 2-second pause would otherwise capture "Сохранено" as old_name and keep it as the label.
        /// </summary>
        private async void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            string old_name = SaveSettingsButtonTextBlock.Text;
            (sender as Button).IsEnabled = false;
            MiddleMenuGrid.IsEnabled = false;

            await SaveSettings();

            SaveSettingsButtonContentPresenter.Content = Application.Current.FindResource("Canvas_Mark") as Viewbox;
            SaveSettingsButtonTextBlock.Text = "Сохранено";


            MiddleMenuGrid.IsEnabled = true;
            await Task.Delay(2000);
            SaveSettingsButtonContentPresenter.Content = Application.Current.FindResource("Canvas_Save") as Viewbox;
            SaveSettingsButtonTextBlock.Text = old_name;
            (sender as Button).IsEnabled = true;

        }

        /// <summary>
        /// The matching certificate from the reloaded list is selected when nothing is selected or
        /// the selection has the remembered SN. If the user picked a certificate with another SN,
        /// that choice is kept.
        /// </summary>
        private void CertificatesComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (previous_selected_certificate != null)
            {
                List<CertificatesClass> certificates = CertificatesComboBox.ItemsSource as List<CertificatesClass>;
                if (certificates != null)
                {
                    var certificates_selected = certificates.Where(x => x.SN == previous_selected_certificate.SN);
                    if (certificates_selected.Count() > 0)
                    {
                        var foundCertificate = certificates_selected.FirstOrDefault();
                        var currenSelected = (sender as ComboBox).SelectedItem as CertificatesClass;
                        if (currenSelected == null || currenSelected.SN == foundCertificate.SN) // проверяет был ли выбранный элемент null или было выбрано значение из истории
                        {
                            (sender as ComboBox).SelectedItem = foundCertificate;
                        }
                    }
                }
                previous_selected_certificate = null;
            }
        }

        /// <summary>
        /// Uses the typed password or, when the box is empty, the stored one. It returns silently
        /// when the login or the password is empty or no certificate is selected. Before
        /// authorization it writes these values to MySettings and saves all settings.
        /// </summary>
        private async void CheckLoginNSDButton_Click(object sender, RoutedEventArgs e)
        {
            var login_nsd = LoginNSDTextBox.Text;
            var password_nsd = string.IsNullOrEmpty(PasswordNSDPasswordBox.Password) ? MySettings.Settings.Password_NSD : PasswordNSDPasswordBox.Password;
            if (string.IsNullOrEmpty(login_nsd) || string.IsNullOrEmpty(password_nsd))
            {
                return;
            }
            if (CertificatesComboBox.SelectedItem == null)
            {
                return;
            }
            var btn = (Button)sender;
            btn.IsEnabled = false;
            MySettings.Settings.Login_NSD = login_nsd;
            MySettings.Settings.Password_NSD = password_nsd;
            await SaveSettings();
            var nsd = new NSD();
            var result = await nsd.Authorization(true);
            // The result has three states: true shows the user info, which stays on screen; false
            // means the server refused; null means the request could not be sent, and the
            // host_headers value is shown with the message.
            if (result == true)
            {
                ResultOfCheckingAccountTextBlock.Text = await nsd.GetInfoAboutUser();
            }
            else if (result == false)
            {
                ResultOfCheckingAccountTextBlock.Text = "Ответ от сервера: отрицательный.\nМожет неверный логин/пароль.";
            }
            else if (result == null)
            {
                ResultOfCheckingAccountTextBlock.Text = "Не удалось отправить запрос на сервер.\nАдрес сервера: " + nsd.host_headers;
            }
            // Any message other than a success is cleared after 6 seconds. The button is enabled
            // before that pause, so a new check can run while the message is still shown.
            if (result != true)
            {
                btn.IsEnabled = true;
                await Task.Delay(6000);
                ResultOfCheckingAccountTextBlock.Text = null;
            }

            btn.IsEnabled = true;
        }

        /// <summary>
        /// Without a passing flash-drive check, the specialist, circle type and control options
        /// cannot be changed here. A checked specialist box also forces the control option on and
        /// locks it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            bool drive = Security.VerifyHashOnFlashDrive();
            IsSpecialistCheckBox.IsEnabled = drive;
            CircleTypeGrid.IsEnabled = drive;
            IsControlSMCheckBox.IsEnabled = drive;
            if (IsSpecialistCheckBox.IsChecked == true)
            {
                IsControlSMCheckBox.IsChecked = true;
                IsControlSMCheckBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// Cancels the Copy and Cut commands in the password box, so the password cannot be put on
        /// the clipboard from it.
        /// </summary>
        private void PasswordNSDPasswordBox_PreviewExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Command == System.Windows.Input.ApplicationCommands.Copy ||
               e.Command == System.Windows.Input.ApplicationCommands.Cut)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Matches the rule in SaveSettings: without specialist mode, 1C work with credentials is
        /// turned off. The control option is unlocked but stays checked.
        /// </summary>
        private void IsSpecialistCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            WorkOn1CWithAccountCheckBox.IsChecked = false;
            IsControlSMCheckBox.IsEnabled = true;
        }

        private void IsSpecialistCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            IsControlSMCheckBox.IsChecked = true;
            IsControlSMCheckBox.IsEnabled = false;
        }

        /// <summary>
        /// Add needs both a login and a password; the collection is created on first use and the
        /// inputs are cleared after adding. Remove does nothing when no item is selected. This
        /// handler does not call MySettings.Save.
        /// </summary>
        private void ControlCredentialsCollectionButton_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as Button).CommandParameter as string)
            {
                case "Add":
                    if (!string.IsNullOrEmpty(Login1CTextBox.Text) && !string.IsNullOrEmpty(Password1CPasswordBox.Password))
                    {
                        if (MySettings.Settings.Credentials_1C_Collection == null)
                        {
                            MySettings.Settings.Credentials_1C_Collection = new System.Collections.ObjectModel.ObservableCollection<Credentials_1C_Class>();
                        }
                        MySettings.Settings.Credentials_1C_Collection.Add(new Credentials_1C_Class { Login_1C = Login1CTextBox.Text, Password_1C = Password1CPasswordBox.Password });
                        Login1CTextBox.Text = null;
                        Password1CPasswordBox.Password = null;
                    }
                    break;
                case "Remove":
                    if (Credentials_1C_ListView.SelectedItem is Credentials_1C_Class removed_item)
                    {
                        MySettings.Settings.Credentials_1C_Collection.Remove(removed_item);
                    }
                    break;
            }
        }
    }
}
