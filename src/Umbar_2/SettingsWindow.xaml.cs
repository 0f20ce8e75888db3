/*
 * A settings dialog that fills its controls from the shared MySettings object, the employee and
 * organization lists and the certificate list, and lets the user change them. Save copies the
 * controls back into MySettings and persists them, while several list edits write into the shared
 * collections directly. The refresh buttons call the Employees, Organizations and Updater classes
 * asynchronously. During each refresh ЗапретитьЗакрытия blocks closing and disables the bottom
 * panel, so the window cannot close halfway through an update. A singleton that raises change
 * notifications gives a progress bar a value to bind to during the organization detail download.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Umbar_2.classes;
using System.Collections.Generic;
using static Umbar_2.Settings;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Umbar_2 {
	public partial class SettingsWindow : Window {

		public enum Портал {

			Специалиста,
			Самообслуживания

		}

		/// <summary>
		/// The window starts disabled with the info label hidden, and Load switches both back on
		/// once every control has been filled; LoadAsyncEvents starts that load without the
		/// constructor waiting for it.
		/// </summary>
		public SettingsWindow() {

			InitializeComponent();
			InfoApp.Visibility = Visibility.Hidden;
			IsEnabled = false;
			LoadAsyncEvents();

		}

		/// <summary>
		/// The async void wrapper lets the constructor start the Task-returning Load; because
		/// nothing awaits it, any exception from Load goes to the dispatcher rather than to the
		/// constructor's caller.
		/// </summary>
		private async void LoadAsyncEvents() => await Load();

		private async Task Load() {
			// The short delay yields first, so the constructor returns and the window can appear
			// before any loading work runs.
			await Task.Delay(50);
			var hash = "<NO__SECURITY__HASH>";
			// If verification fails, the NoAccess dialog is shown modally and loading continues
			// afterwards, with the info text showing the placeholder hash instead of the stored
			// one.
			if (DispatcherControls.Security.Верификация()) {
				hash = MySettings.hash_access;
			} else {
				NoAccess noAccess = new();
				noAccess.ShowDialog();
			}
			var инфо = DispatcherControls.ПолучитьИнформацию_О_Приложении();
			InfoAppName.Content = инфо.Name;
			InfoApp.Content = $"Assembly Type: {инфо.Type}\nVersion: {инфо.version}\nBuild Date: {инфо.buildDate}\nCreator: {инфо.Company}\nSecurity Hash Key: {hash}";
			InfoAppAdditional.Content = $"Unique Mutex:\n{инфо.Configuration}\nUser: {Environment.UserName}\nWorkgroup: {инфо.Workgroup}\nMachine Name: {Environment.MachineName}";
			InfoApp.Visibility = Visibility.Visible;
			Settings.Load();
			Employees.ЗаполнитьСотрудникиСписок();
			КоличествоСотрудниковlbl.Content = Employees.СотрудникиСписок.Count();
			Organizations.ЗаполнитьСписокИзФайла();
			КоличествоОрганизацийlbl.Content = Organizations.Организации.Count();
			Организацияtb.ItemsSource = (IEnumerable<Organizations.OrganizationClass>)Organizations.Организации;
			СертификатыCB.ItemsSource = classes.Certifications.ПолучитьСписокСертификатов();
			// The stored certificate serial is matched against the freshly read list; when nothing
			// matches, FirstOrDefault gives null and the combo box is left with no selection.
			СертификатыCB.SelectedItem = СертификатыCB.ItemsSource.Cast<Certifications.СертификатыКласс>().Where(x => x.sn == Settings.MySettings.ВыбранныйСертификат).FirstOrDefault();
			GetListOfFreeServiceCallCheckbox.IsChecked = Settings.MySettings.ПолучатьСписокСвободныхЗадачКоманды;
			// If the stored host is none of the three options, no radio button is checked here,
			// and Save then leaves HostNSD unchanged.
			if (Settings.MySettings.HostNSD == HostNSD.Option1) {
				OptionHostRadioButtonOne.IsChecked = true;
			} else if (Settings.MySettings.HostNSD == HostNSD.Option2) {
				OptionHostRadioButtonTwo.IsChecked = true;
			} else if (Settings.MySettings.HostNSD == HostNSD.Option3) {
				OptionHostRadioButtonThree.IsChecked = true;
			}
			Логинtb.Text = MySettings.NSD_Login;
			Парольtb.Password = MySettings.NSD_Password;
			ВремяДоИсполненияЗадачиМинутыtb.Text = MySettings.ВремяДоИсполненияЗадачиМинуты.ToString();
			// An empty or null signature list is seeded with one default entry, so the ListBox
			// below always binds to a non-null list; the Add and Remove handlers rely on that same
			// list instance.
			if (MySettings.ПодписиКЗаявке == null || MySettings.ПодписиКЗаявке.Count() == 0) {
				MySettings.ПодписиКЗаявке ??= new List<string>();
				MySettings.ПодписиКЗаявке.Add("Просьба назначить на Иванов Иван Иванович");
			}
			ПодписиКЗаявкеListBox.ItemsSource = Settings.MySettings.ПодписиКЗаявке;
			IsUseGlobalHookCheckBox.IsChecked = MySettings.IsUseGlobalHook;
			AutoCheckedTask.IsChecked = MySettings.AutoCheckedTask;
			FillListOfEmployeesInComboBox();
			responsibleTeamsComboBox.ItemsSource = Enum.GetValues(typeof(responsibleTeams));
			responsibleTeamsComboBox.SelectedItem = MySettings.responsibleTeams;
			RemoveHTMLTagsFromTextCheckBox.IsChecked = MySettings.RemoveHTMLTagsFromText;
			RemoveLinksFromTextCheckBox.IsChecked = MySettings.RemoveLinksFromText;
			GetFullDecriptionAndSolutionServiceCallCheckBox.IsChecked = MySettings.GetFullDecriptionAndSolutionServiceCall;
			GetCommentsServiceCallCheckBox.IsChecked = MySettings.GetCommentsServiceCall;
			GetInfoAboutIIMsCheckBox.IsChecked = MySettings.GetInfoAboutIIMs;
			// A typeaccess value other than these two leaves both radio buttons unchecked.
			switch (Settings.MySettings.typeaccess) {
				case TypeAccess.User: TypeAccessUserRadioButton.IsChecked = true; break;
				case TypeAccess.Special: TypeAccessSpecialRadioButton.IsChecked = true; break;
			}
			IsEnabled = true;
		}

		/// <summary>
		/// The combo box is only rebound when the list has entries, sorted by department and then
		/// by name; with an empty list it keeps whatever it showed before.
		/// </summary>
		private void FillListOfEmployeesInComboBox() {
			Employees.ЗаполнитьСотрудникиСписок();
			if (Employees.СотрудникиСписок != null && Employees.СотрудникиСписок.Count() > 0) {
				EmployeesComboBox.ItemsSource =
					Employees.СотрудникиСписок.OrderBy(x => x.Отдел).ThenBy(x => x.ФИО).ToList();
			}
		}

		private void Save() {
			// Each setting below is overwritten only where the control gives a definite choice;
			// with no certificate selected or no host radio checked, the earlier value is kept.
			if (СертификатыCB.SelectedItem is Certifications.СертификатыКласс сертификат) {
				Settings.MySettings.ВыбранныйСертификат = сертификат.sn;
			}
			if (OptionHostRadioButtonOne.IsChecked == true) {
				Settings.MySettings.HostNSD = HostNSD.Option1;
			} else if (OptionHostRadioButtonTwo.IsChecked == true) {
				Settings.MySettings.HostNSD = HostNSD.Option2;
			} else if (OptionHostRadioButtonThree.IsChecked == true) {
				Settings.MySettings.HostNSD = HostNSD.Option3;
			}
			Settings.MySettings.NSD_Login = Логинtb.Text;
			Settings.MySettings.NSD_Password = Парольtb.Password;
			Settings.MySettings.ПолучатьСписокСвободныхЗадачКоманды = GetListOfFreeServiceCallCheckbox.IsChecked.Value;
			Settings.MySettings.IsUseGlobalHook = IsUseGlobalHookCheckBox.IsChecked.Value;
			// Only whole numbers of at least 1 are accepted, so "0", "-5" or "abc" leave the
			// stored minutes as they were, while "15" stores 15.
			if (int.TryParse(ВремяДоИсполненияЗадачиМинутыtb.Text, out int minuts)) {
				if (minuts >= 1) {
					Settings.MySettings.ВремяДоИсполненияЗадачиМинуты = minuts;
				}
			}
			// The list is copied out of the ListBox source into a new list, so MySettings ends up
			// holding a separate instance from the one the ListBox was showing.
			Settings.MySettings.ПодписиКЗаявке = ПодписиКЗаявкеListBox.ItemsSource.Cast<string>().ToList();
			Settings.MySettings.responsibleTeams = (responsibleTeams)responsibleTeamsComboBox.SelectedItem;
			Settings.MySettings.AutoCheckedTask = AutoCheckedTask.IsChecked.Value;
			Settings.MySettings.RemoveHTMLTagsFromText = RemoveHTMLTagsFromTextCheckBox.IsChecked.Value;
			Settings.MySettings.RemoveLinksFromText = RemoveLinksFromTextCheckBox.IsChecked.Value;
			Settings.MySettings.GetFullDecriptionAndSolutionServiceCall = GetFullDecriptionAndSolutionServiceCallCheckBox.IsChecked.Value;
			Settings.MySettings.GetCommentsServiceCall = GetCommentsServiceCallCheckBox.IsChecked.Value;
			Settings.MySettings.GetInfoAboutIIMs = GetInfoAboutIIMsCheckBox.IsChecked.Value;
			if (TypeAccessUserRadioButton.IsChecked == true) Settings.MySettings.typeaccess = TypeAccess.User;
			if (TypeAccessSpecialRadioButton.IsChecked == true) Settings.MySettings.typeaccess = TypeAccess.Special;
			// Settings.Save runs only after every field above has been written.
			Settings.Save();

		}

		/// <summary>
		/// A single shared instance whose count and brush raise PropertyChanged only when the value
		/// actually changes; the organization detail handler assigns it as the progress bar's
		/// DataContext.
		/// </summary>
		public sealed class РУНБПчислоЗавершенныхКласс: INotifyPropertyChanged {

			private int _РУНБПчислоЗавершенных;
			private Brush _backgroundbrush;
			private static readonly РУНБПчислоЗавершенныхКласс instance = new();

			private РУНБПчислоЗавершенныхКласс() {

			}

			public static РУНБПчислоЗавершенныхКласс Instance {

				get {
					return instance;
				}
			}

			public int РУНБПчислоЗавершенных {
				get {
					return _РУНБПчислоЗавершенных;
				}
				set {
					if (value != _РУНБПчислоЗавершенных) {
						_РУНБПчислоЗавершенных = value;
						NotifyPropertyChanged();
					}
				}
			}

			public Brush backgroundbrush {
				get {
					return _backgroundbrush;
				}
				set {
					// Brushes are compared by reference here, so assigning a different Brush
					// object with the same colour still raises a notification.
					if (value != _backgroundbrush) {
						_backgroundbrush = value;
						NotifyPropertyChanged();
					}
				}
			}

			public event PropertyChangedEventHandler? PropertyChanged;

			/// <summary>
			/// CallerMemberName fills in the calling property's name, so the setters above notify
			/// with their own names without passing a string.
			/// </summary>
			private void NotifyPropertyChanged([CallerMemberName] string? info = null) {
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
			}
		}

		/// <summary>
		/// The button stays disabled and closing stays blocked until the awaited refresh returns;
		/// the list is then re-read and re-sorted by FillListOfEmployeesInComboBox.
		/// </summary>
		private async void ОбновитьСписокСотрудников1Cbtn_Click(object sender, RoutedEventArgs e) {
			ЗапретитьЗакрытия(true);
			ОбновитьСписокСотрудников1Cbtn.IsEnabled = false;
			if (СертификатыCB.SelectedItem is Certifications.СертификатыКласс сертификат) {
				await Employees.ОбновитьСотрудников(сертификат.sn);
				FillListOfEmployeesInComboBox();
				КоличествоСотрудниковlbl.Content = Employees.СотрудникиСписок.Count();
			} else {
				MessageBox.Show("Для подключения к 1С требуется сертификат!\nВыберите его.", "Не удалось", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			ОбновитьСписокСотрудников1Cbtn.IsEnabled = true;
			ЗапретитьЗакрытия(false);
		}

		private async void ОбновитьСписокОрганизацийbtn_Click(object sender, RoutedEventArgs e) {
			ЗапретитьЗакрытия(true);
			ОбновитьСписокОрганизацийbtn.IsEnabled = false;
			ПолучитьДопИнформациюОргbtn.IsEnabled = false;
			if (СертификатыCB.SelectedItem is Certifications.СертификатыКласс сертификат) {
				await Organizations.ОбновитьСписокОрганизация(сертификат.sn);
				Organizations.ЗаполнитьСписокИзФайла();
				КоличествоОрганизацийlbl.Content = Organizations.Организации.Count();
				// Setting ItemsSource to null before assigning the same collection again forces
				// the combo box to rebind, because reassigning an identical reference would not
				// refresh it.
				Организацияtb.ItemsSource = null;
				Организацияtb.ItemsSource = Organizations.Организации;
			} else {
				MessageBox.Show("Для подключения к 1С требуется сертификат!\nСперва необходимо выбрать сертификат.", "Не удалось", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			ОбновитьСписокОрганизацийbtn.IsEnabled = true;
			ПолучитьДопИнформациюОргbtn.IsEnabled = true;
			ЗапретитьЗакрытия(false);
		}

		private void Организацияtb_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (sender is ComboBox senderbox) {
				if (senderbox.SelectedItem is Organizations.OrganizationClass org) {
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

		private async void ПроверитьОбновлениеbtn_Click(object sender, RoutedEventArgs e) {
			ЗапретитьЗакрытия(true);
			IsEnabled = false;
			// The whole window is disabled during the check, then the button shows the result text
			// for three seconds before its original content is restored; closing is allowed again
			// before that delay starts.
			await Updater.ПроверитьОбновления(true);
			IsEnabled = true;
			ПроверитьОбновлениеbtn.IsEnabled = false;
			var wascontent = ПроверитьОбновлениеbtn.Content;
			if (Updater.IsError) {
				ПроверитьОбновлениеbtn.Content = "Ошибка (см. логи)";
			} else {
				ПроверитьОбновлениеbtn.Content = "Обновлений не обнаружено";
			}
			ЗапретитьЗакрытия(false);
			await Task.Delay(3000);
			ПроверитьОбновлениеbtn.Content = wascontent;
			ПроверитьОбновлениеbtn.IsEnabled = true;
		}

		private async void ПолучитьДопИнформациюОргbtn_Click(object sender, RoutedEventArgs e) {
			ЗапретитьЗакрытия(true);
			pb.Value = 0;
			pb.DataContext = РУНБПчислоЗавершенныхКласс.Instance;
			// The progress bar's maximum is the organization count, so it fills completely once
			// every organization has been processed.
			pb.Maximum = Organizations.Организации.Count();
			ПолучитьДопИнформациюОргbtn.IsEnabled = false;
			ОбновитьСписокОрганизацийbtn.IsEnabled = false;
			pb.Visibility = Visibility.Visible;
			// The certificate serial is passed only when the third host option is off and a
			// certificate is selected; otherwise null is passed.
			if (OptionHostRadioButtonThree.IsChecked == false && СертификатыCB.SelectedItem != null) {
				if (СертификатыCB.SelectedItem is Certifications.СертификатыКласс certificate) {
					await Organizations.ПолучитьДопИнформациюИзРУНБП(certificate.sn);
				}
			} else {
				await Organizations.ПолучитьДопИнформациюИзРУНБП(null);
			}
			// The organizations are updated in place, so Items.Refresh is needed to redraw the
			// combo box entries.
			Организацияtb.Items.Refresh();
			pb.Visibility = Visibility.Collapsed;
			ПолучитьДопИнформациюОргbtn.IsEnabled = true;
			ОбновитьСписокОрганизацийbtn.IsEnabled = true;
			ЗапретитьЗакрытия(false);
		}

		/// <summary>
		/// While islock is true, the bottom Save/Close panel is disabled and a Closing handler sets
		/// Cancel to the lock state; each call replaces the handler of the call before.
		/// </summary>
		private void ЗапретитьЗакрытия(bool islock) {
			ControlBottomPanel.IsEnabled = !islock;
			Closing -= ClosingLock;
			// The lambda captures this call's islock value; detaching the previous handler first
			// keeps exactly one handler attached, and on the first call ClosingLock is still null,
			// so the removal does nothing.
			Closing += ClosingLock = (q, e) => {
				e.Cancel = islock;
			};
		}
		/// <summary>
		/// Holds the currently attached Closing handler so the next ЗапретитьЗакрытия call can
		/// detach it.
		/// </summary>
		private CancelEventHandler ClosingLock;

		private void СохранитьBtn_Click(object sender, RoutedEventArgs e) {
			Save();
			// On a modal window, setting DialogResult also closes it, and Save has already
			// persisted the settings by that point.
			DialogResult = true;
			Close();
		}

		private void ДобавитьПодпись_Click(object sender, RoutedEventArgs e) {
			if (!string.IsNullOrEmpty(ПодписьКзаявкеtb.Text)) {
				// The text is appended straight into MySettings' list, which is the ListBox's
				// ItemsSource; a List does not raise change notifications, so Refresh is needed to
				// show the new entry.
				Settings.MySettings.ПодписиКЗаявке.Add(ПодписьКзаявкеtb.Text);
				ПодписиКЗаявкеListBox.Items.Refresh();
				ПодписьКзаявкеtb.Text = null;
			}
		}

		private void УдалитьПодпись_Click(object sender, RoutedEventArgs e) {
			if (ПодписиКЗаявкеListBox.SelectedItem != null) {
				if (ПодписиКЗаявкеListBox.SelectedItem is string item) {
					// List.Remove deletes only the first matching string, so with duplicate
					// entries one copy stays, and the removal takes effect in MySettings at once.
					Settings.MySettings.ПодписиКЗаявке.Remove(item);
					ПодписиКЗаявкеListBox.Items.Refresh();
				}
			}
		}

		/// <summary>
		/// The dialog closes without calling Save, so control values are discarded, although
		/// signature additions and removals already made remain in MySettings in memory.
		/// </summary>
		private void ЗакрытьBtn_Click(object sender, RoutedEventArgs e) => DialogResult = false;

		private void EmployeesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (sender is ComboBox senderbox) {
				if (senderbox.SelectedItem is СотрудникиКласс сотрудники) {
					var age = 0;
					if (!string.IsNullOrEmpty(сотрудники.DateBirthDate)) {
						if (DateTime.TryParse(сотрудники.DateBirthDate, out var date)) {
							// The elapsed span is added to year 1, and one is subtracted from the
							// resulting year: someone who turned 30 a few days ago gives a span
							// just over 30 years, which lands in year 31, so the age shown is 30;
							// an empty or unparsable date shows 0.
							age = (new DateTime(1, 1, 1) + (DateTime.Now - date)).Year - 1;
						}
					}
					Employees_FIO_TextBox.Text = сотрудники.ФИО;
					Employees_Number_TextBox.Text = сотрудники.Number;
					Employees_DateBirthDate_TextBox.Text = сотрудники.DateBirthDate;
					Employees_Age_TextBox.Text = age.ToString();
					Employees_Team_TextBox.Text = сотрудники.Отдел;
					Employees_DateReceipt_TextBox.Text = сотрудники.DateReceipt;
					Employees_SNILS_TextBox.Text = сотрудники.SNILS;
					Employees_INN_TextBox.Text = сотрудники.INN;
					Employees_MobilePhone_TextBox.Text = сотрудники.MobilePhone;
					Employees_Position_TextBox.Text = сотрудники.Должность;
					Employees_Status_TextBox.Text = сотрудники.Status;
					Employees_Sex_Label.Content = ReturnSexContent(сотрудники.Sex);
				}
			}
		}

		/// <summary>
		/// Looks up a Viewbox resource by key for each Sex value; a value matching none of the
		/// three cases, or a resource that is not a Viewbox, yields null.
		/// </summary>
		public static Viewbox? ReturnSexContent(object value) {
			var val = (Sex)value;
			switch (val) {
				case Sex.Female: {
					return Application.Current.Resources["Canvas_Employee_Female"] as Viewbox;
				}
				case Sex.Male: {
					return Application.Current.Resources["Canvas_Employee_Male"] as Viewbox;
				}
				case Sex.Undefinded: {
					return Application.Current.Resources["Canvas_Employee_Undefinded"] as Viewbox;
				}
			}
			return null;
		}

		private async void CheckLoginNSDButton_Click(object sender, RoutedEventArgs e) {

			var btn = (sender as Button)!;
			btn.IsEnabled = false;

			// The entered credentials are written into MySettings immediately and the stored token
			// is cleared before the new handler authorizes, so this check changes the shared
			// settings even if Save is never pressed.
			MySettings.NSD_Login = Логинtb.Text;
			MySettings.NSD_Password = Парольtb.Password;
			MySettings.NSD_AccessToken = null;

			nsd_handling nsd = new();

			// A notification is shown only when authorization succeeds; after a failed
			// authorization this method shows nothing and only re-enables the button.
			if (await nsd.Authorization()) {
				var js = await nsd.GetInfoAboutLoggedUser();
				if (!string.IsNullOrEmpty(js)) {
					NotifyWindow.ShowNotify("Naumen Service Desk\nАвторизация прошла успешно.",
						js, NotifyWindow.ImagesShowDialog.TD_53);
				} else {
					NotifyWindow.ShowNotify("Naumen Service Desk",
						"Не удалось получить информацию о пользвателе.", NotifyWindow.ImagesShowDialog.TD_53);
				}
			}

			btn.IsEnabled = true;
		}

		private void ClearAllOrgsButton_Click(object sender, RoutedEventArgs e) {
			if (MessageBox.Show("Подтвердите действие.", "Вопрос", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
				// The list is emptied and written to file only after the user answers Yes, and the
				// combo box is then rebound through null for the same reason as in the
				// organization refresh.
				Organizations.Организации.Clear();
				Organizations.ЗаписатьВФайл();
				КоличествоОрганизацийlbl.Content = Organizations.Организации.Count();
				Организацияtb.ItemsSource = null;
				Организацияtb.ItemsSource = Organizations.Организации;
			}
		}
	}
}
