/*
 * Keeps two checkable lists, contact persons and support groups, plus a date range, stores them in
 * collection.json beside the executable and checks them before a collection run.
 * ЗагрузитьНастройки reads the JSON into Статистика at construction and binds both lists to it;
 * the add, remove and check-all buttons change those lists in place and refresh the views;
 * Window_Closing writes Статистика back. НачатьСборbtn_Click locks closing and disables the window
 * while it reads the dates and checks the chosen search type against its list. ExportCsv appends
 * any object list to a semicolon-separated file.
 */
using LiveCharts;
using LiveCharts.Wpf;
using MD_HTML_Analyze.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Umbar_2.classes;

namespace Umbar_2
{
    /// <summary>
    /// Логика взаимодействия для Statictics.xaml
    /// </summary>
    public partial class Statictics : Window
    {
        /// <summary>
        /// Chooses which list НачатьСборbtn_Click checks and whether КлючВыводаComboBox is enabled.
        /// </summary>
        public enum ТипПоиска
        {
            ПоГруппамПоддержки,
            ПоКонтактнымЛицам,
        }

        /// <summary>
        /// НачатьСборbtn_Click resets the chart-type selector to index 0, which is Все.
        /// </summary>
        enum ТипВыводаГрафика
        {
            Все,
            Решено,
            Открыто,
        }
        public enum КлючВывода
        {
            ГруппаПоддержки,
            Назначенный,
        }

        /// <summary>
        /// This whole object is what collection.json holds; its two lists are bound directly as
        /// ItemsSource, so changes to them are the saved state.
        /// </summary>
        public class СтатистикаКласс
        {

            public List<ListViewКласс> КонтактныеЛицаList = new List<ListViewКласс>();
            public List<ListViewКласс> ГПList = new List<ListViewКласс>();

            /// <summary>
            /// These start as default(DateTime), not null, until a collection run overwrites them
            /// from the date pickers.
            /// </summary>
            public DateTime? Дата_с = default(DateTime);
            public DateTime? Дата_до = default(DateTime);
        }

        public class ListViewКласс
        {
            /// <summary>
            /// Plain auto-properties raise no change notifications, which is why every handler that
            /// edits items calls Items.Refresh afterwards.
            /// </summary>
            public bool IsChecked { get; set; }
            public string Name { get; set; }
        }

        public СтатистикаКласс Статистика = new СтатистикаКласс();
        /// <summary>
        /// Resolved against the application base directory, not the working directory.
        /// </summary>
        string path_json = AppDomain.CurrentDomain.BaseDirectory + "collection.json";

        public Statictics()
        {
            InitializeComponent();
            ЗагрузитьНастройки();
        }

        void ЗагрузитьНастройки()
        {
            ТипПоискаComboBox.ItemsSource = Enum.GetValues(typeof(ТипПоиска));

            // A missing file leaves the default empty lists.
            if (File.Exists(path_json))
            {
                string js = File.ReadAllText(path_json);
                if (js != null && !string.IsNullOrEmpty(js))
                {
                    // An empty or "null" file leaves the defaults in Статистика rather than replacing it
                    // with null.
                    var js_n = JsonConvert.DeserializeObject<СтатистикаКласс>(js);
                    if (js_n != null)
                        Статистика = js_n;
                }
            }

            // Bound only after deserialization, because Статистика may have been replaced and
            // earlier bindings would point at the old lists; a read or JSON error is not caught
            // here and propagates out of the constructor.
            КонтактныеЛицаlb.ItemsSource = Статистика.КонтактныеЛицаList;
            ГруппыПоддержкиlv.ItemsSource = Статистика.ГПList;

            ТипВыводаГрафикаComboBox.ItemsSource = Enum.GetValues(typeof(ТипВыводаГрафика));
            КлючВыводаComboBox.ItemsSource = Enum.GetValues(typeof(КлючВывода));
        }

        void СохранитьНастройки()
        {
            // Rewrites the file in full from the current Статистика, including the check states of
            // both lists and the last dates.
            string js = JsonConvert.SerializeObject(Статистика);
            File.WriteAllText(path_json, js);
        }

        private void ДобавитьКонтактноеЛицоbtn_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(КонтактноеЛицоtb.Text))
            {
                // Contact names are stored upper-cased and trimmed; entries are appended without a
                // duplicate check.
                Статистика.КонтактныеЛицаList.Add(new ListViewКласс { Name = КонтактноеЛицоtb.Text.ToUpper().Trim(), IsChecked = true });
                КонтактныеЛицаlb.Items.Refresh();
                // Cleared only after a successful add, so an empty box changes nothing.
                КонтактноеЛицоtb.Text = null;
            }
        }

        private void УдалитьКонтактноеЛицоbtn_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied before removing, because removing from Статистика.КонтактныеЛицаList
            // while enumerating the live selection would change it mid-loop.
            var list = КонтактныеЛицаlb.SelectedItems.Cast<ListViewКласс>();
            if (list != null && list.Count() > 0)
            {
                foreach (var l in list)
                {
                    Статистика.КонтактныеЛицаList.Remove(l);
                }
            }
            КонтактныеЛицаlb.Items.Refresh();
        }

        /// <summary>
        /// Settings are written on every close; if writing throws, the error is shown, Cancel
        /// remains true and the window stays open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            try
            {
                СохранитьНастройки();
                e.Cancel = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Ошибка", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ВыделитьВсеКЛbtn_Click(object sender, RoutedEventArgs e)
        {
            if (Статистика.КонтактныеЛицаList != null)
            {
                foreach (var l in Статистика.КонтактныеЛицаList)
                {
                    l.IsChecked = true;
                }
            }
            КонтактныеЛицаlb.Items.Refresh();
        }

        private void СнятьВсеКЛbtn_Click(object sender, RoutedEventArgs e)
        {
            if (Статистика.КонтактныеЛицаList != null)
            {
                foreach (var l in Статистика.КонтактныеЛицаList)
                {
                    l.IsChecked = false;
                }
            }
            КонтактныеЛицаlb.Items.Refresh();
        }

        private void ДобавитьГПbtn_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ГПtb.Text))
            {
                // Unlike contact names, group names are kept exactly as typed, without
                // upper-casing or trimming.
                Статистика.ГПList.Add(new ListViewКласс { Name = ГПtb.Text, IsChecked = true });
                ГруппыПоддержкиlv.Items.Refresh();
                ГПtb.Text = null;
            }
        }

        private void УдалитьГПbtn_Click(object sender, RoutedEventArgs e)
        {
            var list = ГруппыПоддержкиlv.SelectedItems.Cast<ListViewКласс>();
            if (list != null && list.Count() > 0)
            {
                foreach (var l in list)
                {
                    Статистика.ГПList.Remove(l);
                }
            }
            ГруппыПоддержкиlv.Items.Refresh();
        }

        private void ВыделитьВсеГПbtn_Click(object sender, RoutedEventArgs e)
        {
            if (Статистика.ГПList != null)
            {
                foreach (var l in Статистика.ГПList)
                {
                    l.IsChecked = true;
                }
            }
            ГруппыПоддержкиlv.Items.Refresh();
        }

        private void СнятьВсеГПbtn_Click(object sender, RoutedEventArgs e)
        {
            if (Статистика.ГПList != null)
            {
                foreach (var l in Статистика.ГПList)
                {
                    l.IsChecked = false;
                }
            }
            ГруппыПоддержкиlv.Items.Refresh();
        }

        /// <summary>
        /// Each call replaces the handler of the call before, which decides Cancel.
        /// </summary>
        void ЗапретитьЗакрытия(bool islock)
        {
            // Removing before adding keeps at most one ClosingLock attached; on the first call the
            // field is null and the removal does nothing.
            this.Closing -= ClosingLock;
            this.Closing += ClosingLock = (q, e) =>
            {
                e.Cancel = islock;
            };
        }
        /// <summary>
        /// Holds the lambda that is currently attached, so the next call can detach it.
        /// </summary>
        CancelEventHandler ClosingLock;

        private async void НачатьСборbtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing is locked and the window disabled before any work starts, and both are
                // undone at the end of the try block.
                this.ТипВыводаГрафикаComboBox.SelectedIndex = 0;
                ЗапретитьЗакрытия(true);
                this.IsEnabled = false;

                // If no start date is picked, Дата_с is null.
                Статистика.Дата_с = this.ДатаС.SelectedDate;
                // Extends the picked day to its last second so that the day counts in full:
                // midnight becomes 23:59:59 of the same day.
                if (this.ДатаДо.SelectedDate.HasValue)
                    Статистика.Дата_до = this.ДатаДо.SelectedDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                else
                    Статистика.Дата_до = null;

                // Errors collect in one string so that a single message lists them all.
                string error = string.Empty;
                if (this.ТипПоискаComboBox.SelectedItem == null)
                {
                    error += "Не указан тип сбора\n";
                    this.ТипПоискаComboBox.IsDropDownOpen = true;
                }
                // With no type selected this condition is false, so the else branch adds the
                // contact-list checks as well.
                if (this.ТипПоискаComboBox.SelectedItem != null && (ТипПоиска)this.ТипПоискаComboBox.SelectedItem == ТипПоиска.ПоГруппамПоддержки)
                {
                    // An empty list and a list with nothing checked are reported separately; the
                    // second check runs only on a non-empty list.
                    if (Статистика.ГПList == null || Статистика.ГПList.Count() == 0) error += "Список назначенных групп поддержки - пуст\n";

                    if (Статистика.ГПList != null && Статистика.ГПList.Count() > 0)
                    {
                        if (Статистика.ГПList.Where(x => x.IsChecked).Count() == 0) error += "Список назначенных групп поддержки - нет отмеченных\n";
                    }
                }
                else
                {
                    if (Статистика.КонтактныеЛицаList == null || Статистика.КонтактныеЛицаList.Count() == 0) error += "Список контактных лиц - пуст\n";

                    if (Статистика.КонтактныеЛицаList != null && Статистика.КонтактныеЛицаList.Count() > 0)
                    {
                        if (Статистика.КонтактныеЛицаList.Where(x => x.IsChecked).Count() == 0) error += "Список контактных лиц - нет отмеченных\n";
                    }
                }

                //Проверка заполнения
                if (string.IsNullOrEmpty(error))
                {
                    pb.Visibility = Visibility.Visible;
                    //Выбор типа
                    var ВыбранныйТип = (ТипПоиска)this.ТипПоискаComboBox.SelectedItem;
                }
                else
                {
                    System.Windows.MessageBox.Show(error, "Не заполнено", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Reached whether the checks passed or not.
                pb.Visibility = Visibility.Hidden;
                this.IsEnabled = true;
                ЗапретитьЗакрытия(false);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Ошибка", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Appends genericList to fileName as lines of public property values joined by "; ", in
        /// the order GetProperties returns them. A header of property names is written only when
        /// the file does not exist yet, so repeated calls add rows under one header. For example,
        /// an item whose two properties return True and ABC becomes the row "True; ABC".
        /// </summary>
        public void ExportCsv<T>(List<T> genericList, string fileName)
        {
            var sb = new StringBuilder();
            var headers = string.Empty;
            var properties = typeof(T).GetProperties();
            if (!File.Exists(fileName))
            {
                // Create returns an open stream, which is closed at once so the StreamWriter below
                // can open the file.
                File.Create(fileName).Close();
                foreach(var c in typeof(T).GetProperties())
                {
                    headers += c.Name + "; ";
                }
                // Drops the trailing "; "; for a type with no public properties the string is
                // empty and Substring throws.
                headers = headers.Substring(0, headers.Length - 2);
                sb.AppendLine(headers);
                // UTF8Encoding(true) writes a byte-order mark only at the start of an empty file;
                // the row writers below append to a non-empty file and add none.
                StreamWriter sw1 = new System.IO.StreamWriter(fileName, true, new UTF8Encoding(true));
                sw1.Write(sb.ToString());
                sw1.Close();
            }
            foreach (var obj in genericList)
            {
                sb = new StringBuilder();
                var line = string.Empty;
                foreach (var prop in properties)
                {
                    // A null property value becomes an empty field.
                    line += prop.GetValue(obj, null) + "; ";
                }
                line = line.Substring(0, line.Length - 2);
                sb.AppendLine(line);
                // Each row opens, appends to and closes its own writer.
                StreamWriter sw2 = new System.IO.StreamWriter(fileName, true, new UTF8Encoding(true));
                sw2.Write(sb.ToString());
                sw2.Close();

            }

        }

        private void Файл1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's ToolTip holds the target path: its text goes to Process.Start, so
                // the shell opens it with the associated program.
                if (((Button)sender).ToolTip != null)
                    System.Diagnostics.Process.Start(((Button)sender).ToolTip.ToString());
            }
            catch (Exception ex)
            {
                // A missing file or a file type with no associated program ends up here as a
                // message, not a crash.
                System.Windows.MessageBox.Show(ex.Message, "Ошибка открытия", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Файл2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as Файл1_Click.
                if (((Button)sender).ToolTip != null)
                    System.Diagnostics.Process.Start(((Button)sender).ToolTip.ToString());
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Ошибка открытия", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Проводникbtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the collections folder under the base directory in Explorer.
            Process.Start("explorer.exe", AppDomain.CurrentDomain.BaseDirectory + @"collections");
        }

        private void ИнформацияДляПоискаbtn_Click(object sender, RoutedEventArgs e)
        {
            ИнформацияДляПоискаPopup.IsOpen = true;
        }

        public SeriesCollection Series_Сбор { get; set; }

        void ЗаполнитьГрафик<T>(List<T> list, ТипВыводаГрафика тип)
         where T : class
        {
            // Leaves the window with no DataContext and no series.
            DataContext = null;
            Series_Сбор = null;

        }

        private void ТипВыводаГрафикаComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void КлючВыводаComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ТипПоискаComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The output-key selector is enabled only for search by support groups.
            if ((ТипПоиска)((ComboBox)sender).SelectedItem != ТипПоиска.ПоГруппамПоддержки)
            {
                this.КлючВыводаComboBox.IsEnabled = false;
            }
            else
            {
                this.КлючВыводаComboBox.IsEnabled = true;
            }
        }
    }

}
