/*
 * Loads the program's settings, application info, employee list and organization list into this
 * window, lets the user edit them, and writes them back. The constructor disables the window and
 * starts ЗагрузитьНастройки without awaiting it. That method fills every control from the shared
 * НастройкиПрограммы.Настройки object and the static classes.Employees and classes.Organizations
 * lists, then enables the window. СохранитьНастройки copies control states back into the same
 * object and persists it. The refresh handlers await remote loads keyed by the selected
 * certificate's sn. While they run, ЗапретитьЗакрытия disables the bottom panel and cancels
 * closing.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Umbar_2
{
    /// <summary>
    /// Логика взаимодействия для settings.xaml
    /// </summary>
    public partial class settings : Window
    {
        public enum Портал
        {
            Специалиста,
            Самообслуживания
        }

        public settings()
        {
            InitializeComponent();
            // InfoApp stays hidden until its text has been built, so the user never sees an empty
            // info block.
            InfoApp.Visibility = Visibility.Hidden;
            // The window stays disabled until ЗагрузитьНастройки reaches its last line, so no
            // control can be edited or saved before it holds the stored values.
            IsEnabled = false;
            // The constructor returns as soon as the load reaches its first await, so the window
            // can appear while loading continues.
            LoadAsyncEvents();
        }
        private async void LoadAsyncEvents()
        {
            // An async void wrapper lets the constructor start the load. Any exception from
            // ЗагрузитьНастройки is raised on the dispatcher rather than returned to a caller.
            await ЗагрузитьНастройки();
        }

        private async Task ЗагрузитьНастройки()
        {
            // The short delay yields control so construction finishes and the window can render.
            // The rest of the method resumes on the UI thread, where it can touch controls.
            await Task.Delay(50);

            // This placeholder is what the info text shows unless verification succeeds.
            string HashAccess = "<NO__SECURITY__HASH>";
            {
                if (classes.DispatcherControls.Security.Верификация())
                {
                    // hash_access is read here, before ЗагрузитьНастройкиИзФайла runs further
                    // down, so it reflects whatever Настройки holds at this moment.
                    HashAccess = НастройкиПрограммы.Настройки.hash_access;
                }
                else
                {
                    NoAccess winNoAccess = new NoAccess();
                    // The dialog is modal, so loading pauses until it is closed and then carries
                    // on with the placeholder hash.
                    winNoAccess.ShowDialog();
                }
            }
            var ИнфПриложения = classes.DispatcherControls.ПолучитьИнформацию_О_Приложении();

            InfoAppName.Content = ИнфПриложения.Name;
            InfoApp.Content = string.Format("Assembly Type: {0}\nVersion: {1}\nBuild Date: {2}\nCreator: {3}\nSecurity Hash Key: {4}"
                    , ИнфПриложения.Type, ИнфПриложения.version, ИнфПриложения.buildDate, ИнфПриложения.Company, HashAccess);
            InfoAppAdditional.Content = string.Format("Unique Mutex:\n{0}\nUser: {1}\nWorkgroup: {2}\nMachine Name: {3}"
                    , ИнфПриложения.Configuration, Environment.UserName, ИнфПриложения.Workgroup, Environment.MachineName);
            InfoApp.Visibility = Visibility.Visible;

            // The settings file is loaded before any control is set from Настройки, so every
            // control below shows the stored values.
            НастройкиПрограммы.ЗагрузитьНастройкиИзФайла();
            // FillListOfEmployeesInComboBox, called further down, fills this list again before
            // binding it.
            classes.Employees.ЗаполнитьСотрудникиСписок();
            КоличествоСотрудниковlbl.Content = classes.Employees.СотрудникиСписок.Count();
            classes.Organizations.ЗаполнитьСписокИзФайла();
            КоличествоОрганизацийlbl.Content = classes.Organizations.Организации.Count();

            // The combo box is bound to the collection itself. The organization refresh handler
            // has to reset ItemsSource to pick up a new collection.
            Организацияtb.ItemsSource = classes.Organizations.Организации;
            СертификатыCB.ItemsSource = classes.Certifications.ПолучитьСписокСертификатов();
            // Picks the certificate whose sn equals the stored one. FirstOrDefault yields null
            // when none matches, which leaves the combo box with no selection.
            СертификатыCB.SelectedItem = (СертификатыCB.ItemsSource).Cast<classes.Certifications.СертификатыКласс>().Where(x => x.sn == НастройкиПрограммы.Настройки.ВыбранныйСертификат).FirstOrDefault();
            GetListOfFreeServiceCallCheckbox.IsChecked = НастройкиПрограммы.Настройки.ПолучатьСписокСвободныхЗадачКоманды;
            // Exactly one host radio button is checked for the three known values. For any other
            // value, none of them is checked here.
            if (НастройкиПрограммы.Настройки.HostNSD == HostNSD.Option1)
            {
                OptionHostRadioButtonOne.IsChecked = true;
            }
            else if (НастройкиПрограммы.Настройки.HostNSD == HostNSD.Option2)
            {
                OptionHostRadioButtonTwo.IsChecked = true;
            }
            else if (НастройкиПрограммы.Настройки.HostNSD == HostNSD.Option3)
            {
                OptionHostRadioButtonThree.IsChecked = true;
            }
            Логинtb.Text = НастройкиПрограммы.Настройки.ЛогинNSD;
            Парольtb.Password = НастройкиПрограммы.Настройки.ПарольNSD;
            ВремяДоИсполненияЗадачиМинутыtb.Text = НастройкиПрограммы.Настройки.ВремяДоИсполненияЗадачиМинуты.ToString();
            // A null or empty list gets one default entry, so the list box is never empty on first
            // display. The entry goes into Настройки itself, not just the view.
            if (НастройкиПрограммы.Настройки.ПодписиКЗаявке == null || НастройкиПрограммы.Настройки.ПодписиКЗаявке.Count == 0)
            {
                if (НастройкиПрограммы.Настройки.ПодписиКЗаявке == null)
                    НастройкиПрограммы.Настройки.ПодписиКЗаявке = new List<string>();
                НастройкиПрограммы.Настройки.ПодписиКЗаявке.Add("Просьба назначить на Иванов Иван Иванович");
            }
            // The list box shows the settings list instance itself, so the add and remove handlers
            // change Настройки directly.
            ПодписиКЗаявкеListBox.ItemsSource = НастройкиПрограммы.Настройки.ПодписиКЗаявке;
            IsUseGlobalHookCheckBox.IsChecked = НастройкиПрограммы.Настройки.IsUseGlobalHook;
            AutoCheckedTask.IsChecked = НастройкиПрограммы.Настройки.AutoCheckedTask;
            FillListOfEmployeesInComboBox();
            // The combo box holds every member of the enum. Setting SelectedItem to the stored
            // value selects the equal boxed member.
            responsibleTeamsComboBox.ItemsSource = System.Enum.GetValues(typeof(classes.responsibleTeams));
            responsibleTeamsComboBox.SelectedItem = НастройкиПрограммы.Настройки.responsibleTeams;
            RemoveHTMLTagsFromTextCheckBox.IsChecked = НастройкиПрограммы.Настройки.RemoveHTMLTagsFromText;
            RemoveLinksFromTextCheckBox.IsChecked = НастройкиПрограммы.Настройки.RemoveLinksFromText;
            GetFullDecriptionAndSolutionServiceCallCheckBox.IsChecked = НастройкиПрограммы.Настройки.GetFullDecriptionAndSolutionServiceCall;
            GetCommentsServiceCallCheckBox.IsChecked = НастройкиПрограммы.Настройки.GetCommentsServiceCall;
            GetInfoAboutIIMsCheckBox.IsChecked = НастройкиПрограммы.Настройки.GetInfoAboutIIMs;
            // Values other than User and Special leave both access radio buttons unchecked.
            switch (НастройкиПрограммы.Настройки.typeaccess)
            {
                case TypeAccess.User:
                    TypeAccessUserRadioButton.IsChecked = true;
                    break;
                case TypeAccess.Special:
                    TypeAccessSpecialRadioButton.IsChecked = true;
                    break;
            }
            // The window is enabled only here. If any step above throws, it stays disabled.
            IsEnabled = true;
        }

        /// <summary>
        /// A single shared object, set as the progress bar's DataContext, that reports a count and
        /// a brush through PropertyChanged.
        /// </summary>
        public sealed class РУНБПчислоЗавершенныхКласс : INotifyPropertyChanged
        {
            /// <summary>
            /// The type initializer creates the one instance, and the private constructor means no
            /// other can be made.
            /// </summary>
            private static readonly РУНБПчислоЗавершенныхКласс instance = new РУНБПчислоЗавершенныхКласс();

            private РУНБПчислоЗавершенныхКласс()
            {

            }
            public static РУНБПчислоЗавершенныхКласс Instance
            {
                get
                {
                    return instance;
                }
            }

            private int _РУНБПчислоЗавершенных;
            public int РУНБПчислоЗавершенных
            {
                set
                {
                    // Notifies only on a real change, so setting the same count twice raises one
                    // event.
                    if (value != _РУНБПчислоЗавершенных)
                    {
                        _РУНБПчислоЗавершенных = value;
                        NotifyPropertyChanged("РУНБПчислоЗавершенных");
                    }
                }
                get { return _РУНБПчислоЗавершенных; }
            }

            private System.Windows.Media.Brush _backgroundbrush;
            public System.Windows.Media.Brush backgroundbrush
            {
                set
                {
                    // Brush does not overload !=, so this is a reference comparison. A different
                    // brush object with the same look still raises a notification.
                    if (value != _backgroundbrush)
                    {
                        _backgroundbrush = value;
                        NotifyPropertyChanged("backgroundbrush");
                    }
                }
                get { return _backgroundbrush; }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged(String info)
            {
                // When no one has subscribed, the null-conditional call does nothing.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Заполнить список сотрудников, содержит их данные
        /// </summary>
        private void FillListOfEmployeesInComboBox()
        {
            // The list is reloaded every time, then sorted by Отдел and within that by ФИО into a
            // new list. When the result is null or empty, ItemsSource keeps its previous items.
            classes.Employees.ЗаполнитьСотрудникиСписок();
            if (classes.Employees.СотрудникиСписок != null && classes.Employees.СотрудникиСписок.Count() > 0)
            {
                EmployeesComboBox.ItemsSource = classes.Employees.СотрудникиСписок
                    .OrderBy(x => x.Отдел)
                    .ThenBy(x => x.ФИО)
                    .ToList();
            }
        }
        /// <summary>
        /// Сохранить в файл настройки
        /// </summary>
        private void СохранитьНастройки()
        {
            // With no certificate selected, the stored sn is left unchanged rather than cleared.
            if (СертификатыCB.SelectedItem is classes.Certifications.СертификатыКласс cert)
            {
                НастройкиПрограммы.Настройки.ВыбранныйСертификат = cert.sn;
            }

            // When no host radio button is checked, HostNSD keeps its previous value.
            if (OptionHostRadioButtonOne.IsChecked == true)
            {
                НастройкиПрограммы.Настройки.HostNSD = HostNSD.Option1;
            }
            else if (OptionHostRadioButtonTwo.IsChecked == true)
            {
                НастройкиПрограммы.Настройки.HostNSD = HostNSD.Option2;
            }
            else if (OptionHostRadioButtonThree.IsChecked == true)
            {
                НастройкиПрограммы.Настройки.HostNSD = HostNSD.Option3;
            }
            НастройкиПрограммы.Настройки.ЛогинNSD = Логинtb.Text;
            НастройкиПрограммы.Настройки.ПарольNSD = Парольtb.Password;
            НастройкиПрограммы.Настройки.ПолучатьСписокСвободныхЗадачКоманды = GetListOfFreeServiceCallCheckbox.IsChecked.Value;
            НастройкиПрограммы.Настройки.IsUseGlobalHook = IsUseGlobalHookCheckBox.IsChecked.Value;
            // Only whole numbers of at least 1 replace the stored value. For example, "15" is
            // saved, while "0", "-3" or "abc" keep the previous minutes.
            if (int.TryParse(ВремяДоИсполненияЗадачиМинутыtb.Text, out int minutes))
            {
                if (minutes >= 1)
                    НастройкиПрограммы.Настройки.ВремяДоИсполненияЗадачиМинуты = minutes;
            }
            // ItemsSource is the settings list itself, so this replaces it with a new list holding
            // the same strings in the same order.
            НастройкиПрограммы.Настройки.ПодписиКЗаявке = ПодписиКЗаявкеListBox.ItemsSource.Cast<string>().ToList();
            НастройкиПрограммы.Настройки.responsibleTeams = (classes.responsibleTeams)responsibleTeamsComboBox.SelectedItem;
            НастройкиПрограммы.Настройки.AutoCheckedTask = AutoCheckedTask.IsChecked.Value;
            НастройкиПрограммы.Настройки.RemoveHTMLTagsFromText = RemoveHTMLTagsFromTextCheckBox.IsChecked.Value;
            НастройкиПрограммы.Настройки.RemoveLinksFromText = RemoveLinksFromTextCheckBox.IsChecked.Value;
            НастройкиПрограммы.Настройки.GetFullDecriptionAndSolutionServiceCall = GetFullDecriptionAndSolutionServiceCallCheckBox.IsChecked.Value;
            НастройкиПрограммы.Настройки.GetCommentsServiceCall = GetCommentsServiceCallCheckBox.IsChecked.Value;
            НастройкиПрограммы.Настройки.GetInfoAboutIIMs = GetInfoAboutIIMsCheckBox.IsChecked.Value;
            // Two separate checks mean that if neither radio button is checked, typeaccess keeps
            // its previous value.
            if (TypeAccessUserRadioButton.IsChecked == true)
            {
                НастройкиПрограммы.Настройки.typeaccess = TypeAccess.User;
            }
            if (TypeAccessSpecialRadioButton.IsChecked == true)
            {
                НастройкиПрограммы.Настройки.typeaccess = TypeAccess.Special;
            }
            // The file is written last, after every field above has been assigned.
            НастройкиПрограммы.СохранитьНастройкиВФайл();
        }

        private void СохранитьBtn_Click(object sender, RoutedEventArgs e)
        {
            СохранитьНастройки();
            // Setting DialogResult to true lets the code that opened the window with ShowDialog
            // tell a save apart from a cancel.
            DialogResult = true;
            this.Close();
        }

        private async void ОбновитьСписокСотрудников1Cbtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing is blocked and the bottom panel disabled for the whole await. Both are
            // released at the end of both branches.
            ЗапретитьЗакрытия(true);
            ОбновитьСписокСотрудников1Cbtn.IsEnabled = false;
            if (СертификатыCB.SelectedItem is classes.Certifications.СертификатыКласс cert)
            {
                // Employees are fetched with the selected certificate's sn. The combo box and the
                // count label are then rebuilt from the refreshed static list.
                await classes.Employees.ОбновитьСотрудников(cert.sn);
                FillListOfEmployeesInComboBox();
                КоличествоСотрудниковlbl.Content = classes.Employees.СотрудникиСписок.Count();
            }
            else
            {
                MessageBox.Show($"Для подключения к 1С требуется сертификат!\nВыберите его.", "Не удалось",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            ОбновитьСписокСотрудников1Cbtn.IsEnabled = true;
            ЗапретитьЗакрытия(false);
        }

        private async void ОбновитьСписокОрганизацийbtn_Click(object sender, RoutedEventArgs e)
        {
            // Both organization buttons are disabled together, so a refresh and a detail fetch
            // cannot overlap.
            ЗапретитьЗакрытия(true);
            ОбновитьСписокОрганизацийbtn.IsEnabled = false;
            ПолучитьДопИнформациюОргbtn.IsEnabled = false;
            if (СертификатыCB.SelectedItem is classes.Certifications.СертификатыКласс cert)
            {
                await classes.Organizations.ОбновитьСписокОрганизация(cert.sn);
                // The list is re-read from file after the remote update, so the file is the source
                // for what is shown.
                classes.Organizations.ЗаполнитьСписокИзФайла();
                КоличествоОрганизацийlbl.Content = classes.Organizations.Организации.Count();
                // Assigning the same collection to ItemsSource again would not rebind, so setting
                // it to null first forces the combo box to rebuild its items.
                Организацияtb.ItemsSource = null;
                Организацияtb.ItemsSource = classes.Organizations.Организации;
            }
            else
            {
                MessageBox.Show($"Для подключения к 1С требуется сертификат!\nСперва необходимо выбрать сертификат.", "Не удалось",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            ОбновитьСписокОрганизацийbtn.IsEnabled = true;
            ПолучитьДопИнформациюОргbtn.IsEnabled = true;
            ЗапретитьЗакрытия(false);
        }

        private void Организацияtb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox item = (ComboBox)sender;

            if (item != null)
            {
                // Only an organization selection fills the boxes. A null selection, for example
                // after ItemsSource is reset, leaves the previous values shown.
                if (item.SelectedItem is classes.Organizations.ОрганизацииКласс org)
                {
                    ОрганизацииЗКГУtb.Text = org.Href_zkgu;
                    ОрганизацииБГУtb.Text = org.Href_bgu;
                    ОрганизацииКодtb.Text = org.КодОрганизации;
                    ОрганизацииКодУФКtb.Text = org.КодУФК;
                    ОрганизацииРегионtb.Text = org.Регион;
                    ОрганизацииНаименованиеtb.Text = org.Организация;
                    ОрганизацииПолноеНаимаенованиеtb.Text = org.ПолноеИмя;
                    ОрганизацииИННtb.Text = org.ИНН;
                    ОрганизацииКППtb.Text = org.КПП;
                    ОрганизацииОГРНtb.Text = org.ОГРН;
                    ОрганизацииНаименованиеУФКtb.Text = org.НаименованиеУФК;
                    ОрганизацииФИОРуководителяtb.Text = org.ФИОРуководителя;
                    ОрганизацииДолжностьtb.Text = org.ДолжностьРуководителя;
                }
            }
        }

        private async void ПроверитьОбновлениеbtn_Click(object sender, RoutedEventArgs e)
        {
            ЗапретитьЗакрытия(true);
            // The whole window is disabled while the update check runs, not just this button.
            IsEnabled = false;
            await classes.Updater.ПроверитьОбновления(yourselfcheck: true);
            IsEnabled = true;
            ПроверитьОбновлениеbtn.IsEnabled = false;
            // The original content is kept so it can be put back after the result text has been
            // shown.
            var контенткнопки = ПроверитьОбновлениеbtn.Content;
            // Any run without IsError set shows the no-updates text.
            if (classes.Updater.IsError)
            {
                ПроверитьОбновлениеbtn.Content = "Ошибка (см. логи)";
            }
            else
            {
                ПроверитьОбновлениеbtn.Content = "Обновлений не обнаружено";
            }
            // The close lock is lifted before the three-second delay, so the window can be closed
            // while the result text is still shown.
            ЗапретитьЗакрытия(false);
            await Task.Delay(3000);
            ПроверитьОбновлениеbtn.Content = контенткнопки;
            ПроверитьОбновлениеbtn.IsEnabled = true;
        }

        /// <summary>
        /// Field initializers give a new instance its defaults. For example, the task time starts
        /// at 10 minutes, which satisfies the minimum of 1 that saving enforces.
        /// </summary>
        public class SettingsClass
        {
            public bool ПервичныйЗапуск;

            public TypeAccess typeaccess;

            public string hash_access { get; set; }

            public string ВыбранныйСертификат { get; set; }

            public HostNSD HostNSD { get; set; }

            public string ЛогинNSD { get; set; }

            public string ПарольNSD { get; set; }

            public string NSD_token { get; set; }

            public string ПутьОбновлениеЗКВС = @"\\fileserver.example\Umbar\";

            /// <summary>
            /// Starts empty, so ЗагрузитьНастройки adds its default entry the first time.
            /// </summary>
            public List<string> ПодписиКЗаявке = new List<string>();

            public int ВремяДоИсполненияЗадачиМинуты = 10;

            public bool AutoCheckedTask = true;

            public bool ПолучатьСписокСвободныхЗадачКоманды = true;

            public bool IsUseGlobalHook = true;

            public classes.responsibleTeams responsibleTeams = classes.responsibleTeams.МРФ_ЦОКР28_Группа_сопровождения_ППО;

            public bool RemoveHTMLTagsFromText = true;

            public bool RemoveLinksFromText = true;

            public bool GetFullDecriptionAndSolutionServiceCall = true;

            public bool GetCommentsServiceCall = true;

            public bool GetInfoAboutIIMs = true;
        }

        private async void ПолучитьДопИнформациюОргbtn_Click(object sender, RoutedEventArgs e)
        {
            ЗапретитьЗакрытия(true);
            pb.Value = 0;
            // The bar is bound to the shared counter instance, with Value reset and Maximum set to
            // the number of organizations.
            pb.DataContext = РУНБПчислоЗавершенныхКласс.Instance;
            pb.Maximum = classes.Organizations.Организации.Count();

            ПолучитьДопИнформациюОргbtn.IsEnabled = false;
            ОбновитьСписокОрганизацийbtn.IsEnabled = false;
            pb.Visibility = Visibility.Visible;
            // The certificate's sn is passed only when the third host option is not checked and a
            // certificate is selected. Otherwise null is passed. A selection that is not a
            // certificate object makes no call at all.
            if (OptionHostRadioButtonThree.IsChecked == false && СертификатыCB.SelectedItem != null)
            {
                if (СертификатыCB.SelectedItem is classes.Certifications.СертификатыКласс cert)
                {
                    await classes.Organizations.ПолучитьДопИнформациюИзРУНБП(cert.sn);
                }
            }
            else
            {
                await classes.Organizations.ПолучитьДопИнформациюИзРУНБП(null);
            }
            // Refresh re-reads the items already in the combo box after the fetch, without
            // replacing the collection.
            Организацияtb.Items.Refresh();
            pb.Visibility = Visibility.Collapsed;
            ПолучитьДопИнформациюОргbtn.IsEnabled = true;
            ОбновитьСписокОрганизацийbtn.IsEnabled = true;
            ЗапретитьЗакрытия(false);
        }

        private void ЗапретитьЗакрытия(bool islock)
        {
            // The bottom panel is disabled exactly while closing is blocked.
            ControlBottomPanel.IsEnabled = !islock;
            // The handler of the call before is removed. The handler added below captures the
            // current islock value.
            Closing -= ClosingLock;
            Closing += ClosingLock = (q, e) =>
            {
                e.Cancel = islock;
                return;
            };
        }
        /// <summary>
        /// Holds the currently attached Closing handler, so the next ЗапретитьЗакрытия call can
        /// detach it.
        /// </summary>
        private CancelEventHandler ClosingLock;

        private void ДобавитьПодпись_Click(object sender, RoutedEventArgs e)
        {
            // Empty text is ignored. Duplicates are accepted.
            if (!String.IsNullOrEmpty(ПодписьКзаявкеtb.Text))
            {
                НастройкиПрограммы.Настройки.ПодписиКЗаявке.Add(ПодписьКзаявкеtb.Text);
                // List<string> raises no change notifications, so the list box must be refreshed
                // by hand after the settings list changes.
                ПодписиКЗаявкеListBox.Items.Refresh();
                // The change exists only in memory. It reaches the file only when
                // СохранитьНастройки runs, and closing without saving does not undo it.
                ПодписьКзаявкеtb.Text = null;
            }
        }

        private void УдалитьПодпись_Click(object sender, RoutedEventArgs e)
        {
            if (ПодписиКЗаявкеListBox.SelectedItem != null)
            {
                var text = ПодписиКЗаявкеListBox.SelectedItem as string;
                // List.Remove deletes only the first equal string, so with duplicates one copy is
                // removed per click.
                НастройкиПрограммы.Настройки.ПодписиКЗаявке.Remove(text);
                ПодписиКЗаявкеListBox.Items.Refresh();
            }
        }

        private void ЗакрытьBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, so no Close call
            // follows.
            DialogResult = false;
        }

        /// <summary>
        /// Вернуть женский, мужской или не определенный значок в зависимости от пола сотрудника
        /// </summary>
        public static Viewbox ReturnSexContent(Object value)
        {
            // Each case looks up a resource by key and returns it only when it is a Viewbox. Any
            // other enum value, or a missing or differently typed resource, returns null.
            switch ((classes.Sex)value)
            {
                case classes.Sex.Female:
                    if (Application.Current.Resources["Canvas_Employee_Female"] is Viewbox viewBoxFemale)
                    {
                        return viewBoxFemale;
                    }
                    break;
                case classes.Sex.Male:
                    if (Application.Current.Resources["Canvas_Employee_Male"] is Viewbox viewBoxMale)
                    {
                        return viewBoxMale;
                    }
                    break;
                case classes.Sex.Undefinded:
                    if (Application.Current.Resources["Canvas_Employee_Undefinded"] is Viewbox viewBoxUndefinded)
                    {
                        return viewBoxUndefinded;
                    }
                    break;
            }
            return null;
        }

        private void EmployeesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox item = (ComboBox)sender;
            if (item != null)
            {
                if (item.SelectedItem is classes.СотрудникиКласс сотрудник)
                {
                    // Age stays 0 when the birth date is empty or cannot be parsed.
                    int age = 0;
                    if (!String.IsNullOrEmpty(сотрудник.DateBirthDate))
                    {
                        if (DateTime.TryParse(сотрудник.DateBirthDate, out DateTime datebirth))
                        {
                            // The elapsed span is added to the first day of year 1, and the
                            // resulting year minus one gives whole years. For example, a span just
                            // under 24 years lands in year 24, giving age 23.
                            age = (new DateTime(1, 1, 1) + (DateTime.Now - datebirth)).Year - 1;
                        }
                    }
                    Employees_FIO_TextBox.Text = сотрудник.ФИО;
                    Employees_Number_TextBox.Text = сотрудник.Number;
                    Employees_DateBirthDate_TextBox.Text = сотрудник.DateBirthDate;
                    Employees_Age_TextBox.Text = age.ToString();
                    Employees_Team_TextBox.Text = сотрудник.Отдел;
                    Employees_DateReceipt_TextBox.Text = сотрудник.DateReceipt;
                    Employees_SNILS_TextBox.Text = сотрудник.SNILS;
                    Employees_INN_TextBox.Text = сотрудник.INN;
                    Employees_MobilePhone_TextBox.Text = сотрудник.MobilePhone;
                    Employees_Position_TextBox.Text = сотрудник.Должность;
                    Employees_Status_TextBox.Text = сотрудник.Status;
                    // The icon is chosen from the employee's sex through ReturnSexContent and may
                    // be null, which leaves the label empty.
                    Employees_Sex_Label.Content = ReturnSexContent(сотрудник.Sex);
                }
            }
        }
    }
}
