/*
 * Drives a WPF window that collects a request description, attachments, chosen organizations, a
 * signature and a routing target, then sends them through classes.nsd_handling to create one or
 * more requests. At startup it fills the organization list and the signature choices, and
 * Settings.MySettings.typeaccess decides which routing options are shown. The attachment handlers
 * keep AttachmentsFiles, sum_size and IsExceedsSizeAttachments in step, and the create handler
 * will not go on while that flag is set. The four hand-routing combo boxes form a cascade: each
 * loads its items from the server the first time it opens, using the keys chosen above it, and a
 * new selection clears every box below it. While requests are being created, the window is
 * disabled, closing is cancelled through BlockClosing, and a status label is bound to the
 * StatusExecutingTaskClass singleton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Umbar_2
{
    /// <summary>
    /// Логика взаимодействия для CreateHandling.xaml
    /// </summary>
    public partial class CreateHandling : Window
    {
        /// <summary>
        /// Holds one shared status text that a label can bind to. The constructor is private and
        /// the only instance lives in a static readonly field, so every reader and writer of
        /// Instance works on the same object.
        /// </summary>
        public sealed class StatusExecutingTaskClass : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing field; it is null until the first assignment.
            /// </summary>
            private string _StatusExecutingTask;
            public static StatusExecutingTaskClass Instance { get { return instance; } }
            private StatusExecutingTaskClass() { }
            /// <summary>
            /// Created once, when the type is first initialized. Instance returns this object on
            /// every call.
            /// </summary>
            private static readonly StatusExecutingTaskClass instance = new StatusExecutingTaskClass();

            public string StatusExecutingTask
            {
                get { return _StatusExecutingTask; }
                set
                {
                    // PropertyChanged is raised only on a real change, so assigning the same text
                    // again does not refresh bindings.
                    if (value != _StatusExecutingTask)
                    {
                        _StatusExecutingTask = value;
                        NotifyPropertyChanged("StatusExecutingTask");
                    }
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// The null-conditional call skips raising the event when nothing has subscribed yet.
            /// </summary>
            private void NotifyPropertyChanged(String info) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Row item for Организацииlv: it pairs an organization with a selection flag. The create
        /// and count handlers later filter Организацииlv.Items by ЭтоВыбрано to find the chosen
        /// organizations.
        /// </summary>
        private class ВыбранныеОрганизацииКласс
        {
            public bool ЭтоВыбрано { get; set; }
            public Umbar_2.classes.Organizations.OrganizationClass Организация { get; set; }
        }

        /// <summary>
        /// Not read by any method in this window; the per-file limit is not checked here.
        /// </summary>
        private const long MaxAllowedAttachment = 15360000L; // 15*1024*1024
        /// <summary>
        /// Total byte limit for all attachments together. ДобавитьВложениеbtn_Click,
        /// UpdateAttachmentsGrid and each row's remove button compare sum_size with it.
        /// </summary>
        private const long MaxAllowedAttachments = 51200000L; // 50*1024*1024
        private const int DecimalPlaces = 2;
        /// <summary>
        /// Cached total byte size of every path in AttachmentsFiles. It is recomputed from
        /// FileInfo.Length whenever the list changes, and reset to 0 when the list is cleared.
        /// </summary>
        private long sum_size;

        /// <summary>
        /// Bytes per displayed megabyte (decimal, not 1024-based), used for every size shown to the
        /// user.
        /// </summary>
        private const long Multiplier = 1000000L;

        /// <summary>
        /// Times only the authorization and creation calls in Создатьbtn_Click; it is reset before
        /// each run.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Full paths of the chosen attachment files. This list object is passed by reference into
        /// CreateHandlingClass.Attachments.
        /// </summary>
        private List<string> AttachmentsFiles = new List<string>();
        /// <summary>
        /// Set by the size checks. Создатьbtn_Click refuses to continue while it is true.
        /// </summary>
        private bool IsExceedsSizeAttachments = false;
        /// <summary>
        /// Kept in a field so the same delegate instance can be added to Closing and removed again;
        /// a new lambda at each -= would not match the one that was added.
        /// </summary>
        private readonly CancelEventHandler BlockClosing = (q, ev) => { ev.Cancel = true; };

        /// <summary>
        /// Target area of the request. Создатьbtn_Click picks it from the access type and the radio
        /// buttons.
        /// </summary>
        public enum TypeAreaCreateHandlingEnum
        {
            OneC_BGU,
            OneC_ZKGU,
            HandRouting,
            UserEmpty
        }

        /// <summary>
        /// Four routing keys sent with a request. They come either from fixed ids chosen by access
        /// type and 1C subtype, or from the keys of the hand-routing combo boxes.
        /// </summary>
        public class NSD_Catalog
        {
            public string service { get; set; }
            public string component { get; set; }
            public string route { get; set; }
            public string catalog { get; set; }
        }

        /// <summary>
        /// The whole payload given to nsd.CreateHandling. Создатьbtn_Click fills it in a single
        /// object initializer.
        /// </summary>
        public class CreateHandlingClass
        {
            public NSD_Catalog nsd_catalog;

            public string Description { get; set; } //Описание
            public List<string> Attachments { get; set; } //Вложения
            public List<classes.Organizations.OrganizationClass> Организация { get; set; } //Организация
            public string Signature { get; set; } //Подпись
            public bool IsUnionRequest { get; set; } //Тип создания (в отдельности или объединять в один запрос)
            /// <summary>
            /// Also serves as the expected number of lines in the returned text, which decides
            /// whether creation counts as complete.
            /// </summary>
            public int NeedToCreateCount { get; set; } //Необходимое колчиство созданных запросов
            public bool IsEscalation { get; set; } //Эскалация
            public TypeAreaCreateHandlingEnum typearea { get; set; } //Тип создаваемой заявки
        }

        /// <summary>
        /// The window is sized to the height of the desktop work area, and its controls are filled
        /// right after InitializeComponent so that the named elements already exist.
        /// </summary>
        public CreateHandling()
        {
            InitializeComponent();

            // Resize
            this.Height = SystemParameters.WorkArea.Height;

            // Заполнить поля
            ЗаполнитьПоля();
        }

        /// <summary>
        /// Loads the organizations, builds the signature choices and then shows or hides controls
        /// by Settings.MySettings.typeaccess. A typeaccess value other than User or Special changes
        /// no visibility here.
        /// </summary>
        private void ЗаполнитьПоля()
        {
            // List View
            classes.Organizations.ЗаполнитьСписокИзФайла();

            // If the organization list is still null after loading, Организацииlv gets no items
            // and nothing can be selected.
            if (classes.Organizations.Организации != null)
                Организацииlv.ItemsSource = classes.Organizations.Организации.Select(x => new ВыбранныеОрганизацииКласс { ЭтоВыбрано = false, Организация = x });
            // -

            // ComboBox Signatures
            var posibleSignatures = Settings.MySettings.ПодписиКЗаявке;
            var signatures = new List<string>();
            // Sentinel entry placed first. Создатьbtn_Click turns it into an empty signature.
            signatures.Add("<Без подписи>");
            signatures.AddRange(posibleSignatures);

            SignaturesComboBox.ItemsSource = signatures;

            if (Settings.MySettings.typeaccess == TypeAccess.User)
            {
                // Skip(1) passes over the sentinel. With no configured signatures this gives null
                // and nothing is preselected.
                var val = signatures.Skip(1).FirstOrDefault();
                SignaturesComboBox.SelectedItem = val; // выбираем первое значение, если выбрана данная группа пользователей (TypeAccess.User)
            }
            // -

            switch (Settings.MySettings.typeaccess)
            {
                // User access: hand routing is hidden, escalation is forced off and locked, and a
                // support group must be chosen from GroupsComboBox.
                case TypeAccess.User:
                    RadioButton_handrouting.IsEnabled = false;
                    RadioButton_handrouting.Visibility = Visibility.Collapsed;

                    RaddioButton_differently.IsEnabled = true;
                    RaddioButton_differently.Visibility = Visibility.Visible;

                    IsEscalationCheckBox.IsChecked = false;
                    IsEscalationCheckBox.IsEnabled = false;

                    FillGroupsComboBox();
                    break;
                // Special access: hand routing is offered, the other option and the group picker
                // are hidden.
                case TypeAccess.Special:
                    RadioButton_handrouting.IsEnabled = true;
                    RadioButton_handrouting.Visibility = Visibility.Visible;

                    RaddioButton_differently.IsEnabled = false;
                    RaddioButton_differently.Visibility = Visibility.Collapsed;

                    GroupsGrid.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// The dictionary key is the route id that is sent, and the value is the name shown. Bound
        /// to a dictionary, the combo box holds KeyValuePair&lt;string, string&gt; items, which is
        /// why Создатьbtn_Click casts SelectedItem to that type.
        /// </summary>
        private void FillGroupsComboBox()
        {
            var sequence = new Dictionary<string, string>();

            sequence.Add("service$219073922", "Группа сопровождения ППО");
            sequence.Add("service$219073923", "Группа информационной безопасности");
            sequence.Add("service$219073924", "Группа техподдержки пользователей");

            GroupsComboBox.ItemsSource = sequence;
        }

        /// <summary>
        /// Validates the form, asks for confirmation, locks the window, builds a
        /// CreateHandlingClass, authorizes, creates the requests and reports the result. Being
        /// async void, any exception after an await reaches the dispatcher instead of a caller.
        /// </summary>
        private async void Создатьbtn_Click(object sender, RoutedEventArgs e)
        {
            // Проверка полей
            string checkingField = string.Empty;
            // Each failed check adds one line to checkingField, so every problem is shown together
            // in a single message instead of stopping at the first one.
            if (string.IsNullOrEmpty(Settings.MySettings.ВыбранныйСертификат))
            {
                checkingField += "- Сертификат не выбран (Настройки);\n";
            }
            if (string.IsNullOrWhiteSpace(Описаниеtb.Text))
            {
                checkingField += "- Поле \"Описание\" не заполнено;\n";
            }
            if (IsExceedsSizeAttachments)
            {
                checkingField += "- Вложения превышают максимально допустимый размер;\n";
            }
            // Choosing 1C also needs one of its two subtypes; without one, no 1C catalog ids could
            // be set below.
            if (RadioButton_1С.IsChecked == true && RadioButton_ZKGU.IsChecked == false && RadioButton_BGU.IsChecked == false)
            {
                checkingField += "- \"Зарплата и кадры\" или \"Бухгалтерский учет\"?\n";
            }
            // All four cascade selections must be present, because the hand-routing block further
            // down unboxes each SelectedItem.
            if (RadioButton_handrouting.IsChecked == true)
            {
                if (ServiceComboBoxNSD.SelectedItem == null)
                {
                    checkingField += "- Не выбрана \"Услуга\";\n";
                }
                if (ComponentComboBoxNSD.SelectedItem == null)
                {
                    checkingField += "- Не выбран \"Компонент\";\n";
                }
                if (RouteComboBoxNSD.SelectedItem == null)
                {
                    checkingField += "- Не выбран \"Уточните компонент\";\n";
                }
                if (CatalogComboBoxNSD.SelectedItem == null)
                {
                    checkingField += "- Не выбран \"Вид запроса\";\n";
                }
            }
            if (!string.IsNullOrEmpty(checkingField))
            {
                // Trim drops the trailing newline left by the last appended line.
                MessageBox.Show(checkingField.Trim(), "Продолжение невозможно", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // -

            if (MessageBox.Show("Проверьте еще раз все поля.\nДля продолжения нажмите \"ОК\".", "Проверка", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Блокирование необходимых обьектов
                StatusExecutingTaskLabel.SetBinding(ContentControl.ContentProperty, new Binding { Path = new PropertyPath("StatusExecutingTask") });
                // With the binding set up, any code that assigns
                // StatusExecutingTaskClass.Instance.StatusExecutingTask updates this label while
                // creation runs.
                StatusExecutingTaskLabel.DataContext = StatusExecutingTaskClass.Instance;

                // блокируем закрытие формы, т.к идет процесс создания
                Closing += BlockClosing;

                // Disabling the whole window stops edits and a second click while the awaits below
                // are pending.
                this.IsEnabled = false;
                pb.IsIndeterminate = true;

                // список выбранных организаций
                var organizationList = Организацииlv.Items.Cast<ВыбранныеОрганизацииКласс>().Where(x => x.ЭтоВыбрано).Select(x => x.Организация).ToList();
                // When nothing is selected, a placeholder organization is added so the list is
                // never empty. With it, creating separately with no selections gives
                // _needtocreatecount = 1.
                if (organizationList.Cast<classes.Organizations.OrganizationClass>().Count() == 0)
                {
                    organizationList.Add(new classes.Organizations.OrganizationClass { Организация = "<null>" }); // отправка null вложений в API
                }
                // -

                // Структура NSD каталога информирующая откуда беруться обращения
                NSD_Catalog catalogNSD = new NSD_Catalog();

                // Конечная зона создания обращения
                TypeAreaCreateHandlingEnum typearea = TypeAreaCreateHandlingEnum.UserEmpty;

                // Выбор группы NSD в которую отправить запрос
                switch (Settings.MySettings.typeaccess)
                {
                    // Special with 1C uses fixed service, catalog and route ids for the chosen
                    // subtype and leaves component null. Without 1C the area is HandRouting, and
                    // the keys are filled in below.
                    case TypeAccess.Special:
                        if (RadioButton_1С.IsChecked == true)
                        {
                            if (RadioButton_BGU.IsChecked == true)
                            {
                                catalogNSD.service = "service$121300441";
                                catalogNSD.catalog = "catalogs$121388842";
                                catalogNSD.route = "service$121387541";

                                typearea = TypeAreaCreateHandlingEnum.OneC_BGU;
                            }
                            if (RadioButton_ZKGU.IsChecked == true)
                            {
                                catalogNSD.service = "service$121300441";
                                catalogNSD.catalog = "catalogs$121388898";
                                catalogNSD.route = "service$121387549";

                                typearea = TypeAreaCreateHandlingEnum.OneC_ZKGU;
                            }
                        }
                        else
                        {
                            typearea = TypeAreaCreateHandlingEnum.HandRouting;
                        }

                        break;
                    // User always gets the same fixed service and catalog ids. The route is the
                    // key of the chosen group, or the first group key from FillGroupsComboBox when
                    // no group is chosen.
                    case TypeAccess.User:
                        if (GroupsComboBox.SelectedItem != null)
                        {
                            // The unboxing works because GroupsComboBox is bound to a
                            // Dictionary<string, string>.
                            var pvalue = (KeyValuePair<string, string>)GroupsComboBox.SelectedItem;

                            if (pvalue.Key != null)
                                catalogNSD.route = pvalue.Key;
                        }

                        catalogNSD.service = "service$219073901";
                        catalogNSD.catalog = "catalogs$219083150";

                        if (string.IsNullOrEmpty(catalogNSD.route))
                            catalogNSD.route = "service$219073922";

                        if (RadioButton_1С.IsChecked == true)
                        {
                            if (RadioButton_BGU.IsChecked == true)
                            {
                                typearea = TypeAreaCreateHandlingEnum.OneC_BGU;
                            }
                            if (RadioButton_ZKGU.IsChecked == true)
                            {
                                typearea = TypeAreaCreateHandlingEnum.OneC_ZKGU;
                            }
                        }
                        else
                        {
                            typearea = TypeAreaCreateHandlingEnum.UserEmpty;
                        }

                        break;
                }
                // -

                if (RadioButton_handrouting.IsChecked == true)
                {
                    // Если это самостоятельавя маршрутизация, то заполняем структуру самостоятельных каталогов NSD
                    catalogNSD.service = ((KeyValuePair<string, string>)ServiceComboBoxNSD.SelectedItem).Key;
                    catalogNSD.component = ((KeyValuePair<string, string>)ComponentComboBoxNSD.SelectedItem).Key;
                    catalogNSD.route = ((KeyValuePair<string, string>)RouteComboBoxNSD.SelectedItem).Key;
                    catalogNSD.catalog = ((KeyValuePair<string, string>)CatalogComboBoxNSD.SelectedItem).Key;
                }

                // Выбранная подпись
                string seledted_signature = string.Empty;
                // Both a missing selection and the "<Без подписи>" sentinel leave the signature
                // empty.
                if (SignaturesComboBox.SelectedItem != null && !string.IsNullOrEmpty(SignaturesComboBox.SelectedItem as string) && SignaturesComboBox.SelectedItem as string != "<Без подписи>")
                {
                    seledted_signature = SignaturesComboBox.SelectedItem as string;
                }
                // -

                // Колличество запросов которое нужно создать
                int _needtocreatecount = 0;
                // .Value assumes the checkbox is not in its indeterminate (null) state. A union
                // request always counts as one request, whatever the number of organizations.
                if (UnionRequestCheckBox.IsChecked.Value)
                {
                    _needtocreatecount = 1;
                }
                else
                {
                    if (organizationList.Count == 0) // Если отсутствуют Организации для создания
                        _needtocreatecount = 1;
                    else
                        _needtocreatecount = organizationList.Count;
                }
                // -

                var handling = new CreateHandlingClass {
                    Description = Описаниеtb.Text.Trim(),
                    Attachments = AttachmentsFiles,
                    Организация = organizationList,
                    Signature = seledted_signature,
                    nsd_catalog = catalogNSD,
                    IsUnionRequest = UnionRequestCheckBox.IsChecked.Value,
                    NeedToCreateCount = _needtocreatecount,
                    IsEscalation = IsEscalationCheckBox.IsChecked.Value,
                    typearea = typearea
                };

                stopWatch.Reset(); // сброс секундомера
                stopWatch.Start(); // запуск секундомера

                var nsd = new classes.nsd_handling();

                string ReadyCreatedRequest = null;
                // If authorization fails, ReadyCreatedRequest stays null. No notification is shown
                // in that case and the window simply unlocks at the end.
                if (await nsd.Authorization())
                {
                    ReadyCreatedRequest = await nsd.CreateHandling(handling);
                }

                stopWatch.Stop(); // остановка секундомера

                // Формирование оповещения

                if (!string.IsNullOrEmpty(ReadyCreatedRequest))
                {
                    // The result is read as one created request per non-empty line. For example,
                    // "A\nB\n" with three requests needed gives _count = 2, which leads to the
                    // "2/3" partial notification below.
                    var _count = ReadyCreatedRequest.Split('\n').Where(x => !string.IsNullOrEmpty(x)).Count();
                    if (!string.IsNullOrEmpty(ReadyCreatedRequest) && _count == _needtocreatecount)
                    {
                        // The cancelling handler must be removed before Close, or the Closing
                        // event would cancel the close.
                        Closing -= BlockClosing; // снимаем блокировку закрытия формы

                        Close(); // Закрываем форму только при успешном создании обращений

                        // The elapsed time is formatted as hours:minutes:seconds, for example
                        // 00:01:07.
                        NotifyWindow.ShowNotify("Naumen Service Desk\nВсе запросы успешно созданы",
                                    $"Список созданных запросов:\n{ReadyCreatedRequest}\nET:{stopWatch.Elapsed.ToString(@"hh\:mm\:ss")}",
                                    NotifyWindow.ImagesShowDialog.TD_53);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(ReadyCreatedRequest))
                            NotifyWindow.ShowNotify("Неудача",
                            $"Ни один из запросов не был создан, либо не удалось получить номер созданного запроса.",
                            NotifyWindow.ImagesShowDialog.TD_53);

                        // Reports how many of the expected requests came back. The window stays
                        // open so the user can see the form again.
                        if (_count != _needtocreatecount)
                            NotifyWindow.ShowNotify("Некоторые запросы не были созданы, либо не удалось получить номер созданного запроса.",
                            $"{_count}/{_needtocreatecount} - создано.",
                            NotifyWindow.ImagesShowDialog.TD_53);
                    }
                }

                // Возврат в исходное
                this.IsEnabled = true;
                // Runs after every outcome, so the controls are usable again and closing is
                // allowed once more.
                pb.IsIndeterminate = false;

                Closing -= BlockClosing; // снимаем блокировку закрытия формы
            }
        }

        /// <summary>
        /// Adds the chosen files to AttachmentsFiles, recomputes the total size, sets or clears the
        /// over-limit warning, then rebuilds the attachment rows.
        /// </summary>
        private void ДобавитьВложениеbtn_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == true)
            {
                foreach (var v in openFileDialog.FileNames)
                {
                    // Exact path comparison skips a file that is already in the list; the same
                    // file reached by a differently spelled path is added again.
                    if (!AttachmentsFiles.Exists(x => x == v))
                    {
                        AttachmentsFiles.Add(v);
                    }

                    sum_size = AttachmentsFiles.Select(x => x).Sum(x => new FileInfo(x).Length); // Подсчет размера всех вложений
                }

                // With a total of 60,345,678 bytes the label shows 9.15 over the limit, 60.35 in
                // total, of 51.2 allowed.
                if (sum_size > MaxAllowedAttachments)
                {
                    // Алгоритм
                    // 51200000 - разрешенный размер всех вложений
                    // +x - добавить x мб. к "sum_size" чтобы дождаться разрыва ограничения (>=) Например +27
                    // -1 - вычесть 1 мб. чтобы выйти из ограничения и разрешить пользователю добавить запрос в NSD

                    double _sum_size = Math.Round(sum_size / (double)Multiplier, DecimalPlaces); // 75 мб.
                    // Sizes are shown in decimal megabytes, using Multiplier = 1,000,000 and
                    // rounding to DecimalPlaces = 2. For example, the 51,200,000-byte limit
                    // is shown as 51.2.
                    double AllowedSize = Math.Round(MaxAllowedAttachments / (double)Multiplier, DecimalPlaces); // 51.20000мб.
                    double DivergenceSize = Math.Round((sum_size - MaxAllowedAttachments) / (double)Multiplier, DecimalPlaces); // 23.800000мб.

                    WarningAttachmentsInformationLabel.Text = $"Вложения превышают допустимый размер на {DivergenceSize} мб., на данный момент размер вложений составляет {_sum_size} мб. из допустимых {AllowedSize} мб.";
                    WarningAttachmentsInformationLabel.Visibility = Visibility.Visible;
                    IsExceedsSizeAttachments = true;
                }
                else
                {
                    WarningAttachmentsInformationLabel.Visibility = Visibility.Collapsed;
                    IsExceedsSizeAttachments = false;
                }
            }

            // Runs even when the dialog is cancelled, which only redraws the current list.
            UpdateAttachmentsGrid();
        }

        /// <summary>
        /// Rebuilds the attachment grid from AttachmentsFiles and refreshes the count and size
        /// summary. An empty list falls back to ListOfAddedAttachmentsGridToNull.
        /// </summary>
        private void UpdateAttachmentsGrid()
        {
            if (AttachmentsFiles != null && AttachmentsFiles.Count() > 0)
            {
                // Children and rows are cleared first so that each call starts from an empty grid
                // instead of adding to the old rows.
                ListOfAddedAttachmentsGrid.Children.Clear();
                ListOfAddedAttachmentsGrid.RowDefinitions.Clear();
                var _grid = ListOfAddedAttachmentsGrid;

                foreach (var v in AttachmentsFiles)
                {
                    {
                        var _image = new ContentPresenter { Content = Application.Current.FindResource("Canvas_Attachments") };
                        var _file_button = new Button { Content = $"{Path.GetFileName(v)}, {Math.Round(new FileInfo(v).Length / (double)Multiplier, DecimalPlaces)} мб.", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0), BorderThickness = new Thickness(0, 0, 0, 0) };
                        // Each lambda captures its own v, because a foreach variable is fresh in
                        // each iteration. Clicking the name opens that file through Process.Start.
                        _file_button.Click += (q, e) => { Process.Start(v); };
                        var _cancel_button = new Button { Content = Application.Current.FindResource("Canvas_Cancel_20"), BorderThickness = new Thickness(0) };
                        // Removing an attachment takes it out of the list but leaves its row,
                        // marked as deleted and disabled, so the rows of the other files do not
                        // move. The total and the over-limit flag are then counted again.
                        _cancel_button.Click += (qe, ee) => { AttachmentsFiles.Remove(v); _file_button.Content = "[Удален]"; _file_button.IsEnabled = false; ((Button)qe).Visibility = Visibility.Hidden; };
                        // This handler runs after the one above, so the total is counted without
                        // the file that was just removed.
                        _cancel_button.Click += (qe, ee) => { sum_size = AttachmentsFiles.Sum(x => new FileInfo(x).Length); IsExceedsSizeAttachments = sum_size > MaxAllowedAttachments;
                            if (!IsExceedsSizeAttachments) WarningAttachmentsInformationLabel.Visibility = Visibility.Collapsed; };

                        _grid.Children.Add(_image);
                        _grid.Children.Add(_file_button);
                        _grid.Children.Add(_cancel_button);

                        Grid.SetColumn(_image, 0);
                        Grid.SetColumn(_file_button, 1);
                        Grid.SetColumn(_cancel_button, 2);

                        // The row index is the number of rows that exist before this file's row is
                        // added. For example, the third file goes into row 2, and rows 0 and 1 are
                        // already in place.
                        Grid.SetRow(_image, _grid.RowDefinitions.Count());
                        Grid.SetRow(_file_button, _grid.RowDefinitions.Count());
                        Grid.SetRow(_cancel_button, _grid.RowDefinitions.Count());

                        _grid.RowDefinitions.Add(new RowDefinition());
                    }
                }

                sum_size = AttachmentsFiles.Select(x => x).Sum(x => new FileInfo(x).Length); // Подсчет размера всех вложений
                // A pasted image comes here without the check in ДобавитьВложениеbtn_Click.
                IsExceedsSizeAttachments = sum_size > MaxAllowedAttachments;

                // For example, 2 files totalling 3,456,789 bytes show "Вложений (2) 3.46 мб.".
                if (AttachmentsFiles != null)
                    InfoAboutAddedAttachmentsTextBlock.Text = $"Вложений ({AttachmentsFiles.Count().ToString()}) {Math.Round(sum_size / (double)Multiplier, DecimalPlaces).ToString()} мб.";
            }
            else
            {
                ListOfAddedAttachmentsGridToNull();
            }
        }

        /// <summary>
        /// Resets all attachment state together: list, total, over-limit flag, warning and grid. A
        /// gray placeholder label is placed in column 1.
        /// </summary>
        private void ListOfAddedAttachmentsGridToNull()
        {
            if (AttachmentsFiles != null)
            {
                sum_size = 0;
                AttachmentsFiles.Clear();

                InfoAboutAddedAttachmentsTextBlock.Text = "Добавить вложения";
                IsExceedsSizeAttachments = false;
                WarningAttachmentsInformationLabel.Visibility = Visibility.Collapsed;

                ListOfAddedAttachmentsGrid.Children.Clear();

                TextBlock _input_label = new TextBlock { Text = "<Без вложений>", Foreground = Brushes.Gray, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(_input_label, 1);

                ListOfAddedAttachmentsGrid.Children.Add(_input_label);
            }
        }

        private void ОчиститьВложенияbtn_Click(object sender, RoutedEventArgs e)
        {
            ListOfAddedAttachmentsGridToNull();
        }

        /// <summary>
        /// Shows on CountShouldBeCreateHandlingButton how many requests will be created: the number
        /// of selected organizations, at least 1, or exactly 1 when the union option is on. Any
        /// exception is ignored and the button keeps its previous content.
        /// </summary>
        private void OrganizationSelectionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var __countListView = Организацииlv.Items.Cast<ВыбранныеОрганизацииКласс>().Where(x => x.ЭтоВыбрано).Select(x => x.Организация).ToList().Count();
                if (__countListView < 1)
                {
                    __countListView = 1;
                }

                if (UnionRequestCheckBox.IsChecked == true)
                {
                    __countListView = 1; // Если включена опция "Объединить в один запрос", то создается одно обращение на все организации в списке
                }

                CountShouldBeCreateHandlingButton.Content = __countListView;
            }
            catch { }
        }

        // Сброс ComboBox в нулевое значение
        void ToNullComboBoxNSD(int choose)
        {
            // Each case clears the box's ItemsSource and selection and collapses its grid, so a
            // lower choice can never stay paired with a changed higher one.
            switch (choose)
            {
                case 1:
                    ComponentComboBoxNSD.ItemsSource = null;
                    ComponentComboBoxNSD.SelectedItem = null;
                    if (ComponentGrid.Visibility == Visibility.Visible)
                        ComponentGrid.Visibility = Visibility.Collapsed;

                    RouteComboBoxNSD.ItemsSource = null;
                    RouteComboBoxNSD.SelectedItem = null;
                    if (RouteGrid.Visibility == Visibility.Visible)
                        RouteGrid.Visibility = Visibility.Collapsed;

                    CatalogComboBoxNSD.ItemsSource = null;
                    CatalogComboBoxNSD.SelectedItem = null;
                    if (CatalogGrid.Visibility == Visibility.Visible)
                        CatalogGrid.Visibility = Visibility.Collapsed;

                    break;
                case 2:
                    RouteComboBoxNSD.ItemsSource = null;
                    RouteComboBoxNSD.SelectedItem = null;
                    if (RouteGrid.Visibility == Visibility.Visible)
                        RouteGrid.Visibility = Visibility.Collapsed;

                    CatalogComboBoxNSD.ItemsSource = null;
                    CatalogComboBoxNSD.SelectedItem = null;
                    if (CatalogGrid.Visibility == Visibility.Visible)
                        CatalogGrid.Visibility = Visibility.Collapsed;

                    break;
                case 3:
                    CatalogComboBoxNSD.ItemsSource = null;
                    CatalogComboBoxNSD.SelectedItem = null;
                    if (CatalogGrid.Visibility == Visibility.Visible)
                        CatalogGrid.Visibility = Visibility.Collapsed;

                    break;
            }
        }

        // Заполнение ComboBox
        private async void ServiceComboBoxNSD_DropDownOpened(object sender, EventArgs e)
        {
            var _comboBox = (ComboBox)sender;
            if (_comboBox.ItemsSource == null)
            {
                pbLoadNSDService.Visibility = Visibility.Visible;

                _comboBox.IsDropDownOpen = false;
                _comboBox.IsEnabled = false;

                var nsd = new classes.nsd_handling();
                if (await nsd.Authorization())
                {
                    _comboBox.ItemsSource = await nsd.GetService();

                    if (_comboBox.ItemsSource != null)
                    {
                        _comboBox.IsDropDownOpen = true;
                    }
                }
            }

            // Runs on every opening, including when the items were already loaded and no fetch
            // happened.
            _comboBox.IsEnabled = true;
            pbLoadNSDService.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A new service makes every lower choice invalid, so those boxes are reset and the
        /// component box is revealed.
        /// </summary>
        private void ServiceComboBoxNSD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ToNullComboBoxNSD(1); // сброс зависимых comboBox в нулевое значение

            if (((ComboBox)sender).SelectedItem != null)
                ComponentGrid.Visibility = Visibility.Visible;
        }


        // Заполнение ComboBox
        private async void ComponentComboBoxNSD_DropDownOpened(object sender, EventArgs e)
        {
            var _comboBox = (ComboBox)sender;
            if (_comboBox.ItemsSource == null && ServiceComboBoxNSD.SelectedItem != null)
            {
                pbLoadNSDService.Visibility = Visibility.Visible;
                var uuid = (KeyValuePair<string, string>)ServiceComboBoxNSD.SelectedItem;

                _comboBox.IsDropDownOpen = false;
                _comboBox.IsEnabled = false;

                var nsd = new classes.nsd_handling();
                if (await nsd.Authorization())
                {
                    _comboBox.ItemsSource = await nsd.GetComponent(uuid.Key);

                    if (_comboBox.ItemsSource != null)
                    {
                        _comboBox.IsDropDownOpen = true;
                    }
                }
            }

            _comboBox.IsEnabled = true;
            pbLoadNSDService.Visibility = Visibility.Collapsed;
        }

        private void ComponentComboBoxNSD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ToNullComboBoxNSD(2); // сброс зависимых comboBox в нулевое значение

            if (((ComboBox)sender).SelectedItem != null)
                RouteGrid.Visibility = Visibility.Visible;
        }


        // Заполнение ComboBox
        private async void RouteComboBoxNSD_DropDownOpened(object sender, EventArgs e)
        {
            var _comboBox = (ComboBox)sender;
            if (_comboBox.ItemsSource == null && ServiceComboBoxNSD.SelectedItem != null)
            {
                pbLoadNSDService.Visibility = Visibility.Visible;
                var uuid_1 = (KeyValuePair<string, string>)ServiceComboBoxNSD.SelectedItem;
                var uuid_2 = (KeyValuePair<string, string>)ComponentComboBoxNSD.SelectedItem;

                _comboBox.IsDropDownOpen = false;
                _comboBox.IsEnabled = false;

                var nsd = new classes.nsd_handling();
                if (await nsd.Authorization())
                {
                    _comboBox.ItemsSource = await nsd.GetRoute(uuid_1.Key, uuid_2.Key);

                    if (_comboBox.ItemsSource != null)
                    {
                        _comboBox.IsDropDownOpen = true;
                    }
                }
            }

            _comboBox.IsEnabled = true;
            pbLoadNSDService.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A new route clears the catalog box and reveals it once a route is chosen.
        /// </summary>
        private void RouteComboBoxNSD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ToNullComboBoxNSD(3); // сброс зависимых comboBox в нулевое значение

            if (((ComboBox)sender).SelectedItem != null)
                CatalogGrid.Visibility = Visibility.Visible;
        }


        // Заполнение ComboBox
        private async void CatalogComboBoxNSD_DropDownOpened(object sender, EventArgs e)
        {
            var _comboBox = (ComboBox)sender;
            if (_comboBox.ItemsSource == null && ServiceComboBoxNSD.SelectedItem != null)
            {
                pbLoadNSDService.Visibility = Visibility.Visible;
                var uuid_1 = (KeyValuePair<string, string>)ServiceComboBoxNSD.SelectedItem;
                var uuid_2 = (KeyValuePair<string, string>)RouteComboBoxNSD.SelectedItem;

                _comboBox.IsDropDownOpen = false;
                _comboBox.IsEnabled = false;

                var nsd = new classes.nsd_handling();
                if (await nsd.Authorization())
                {
                    _comboBox.ItemsSource = await nsd.GetCatalog(uuid_1.Key, uuid_2.Key);

                    if (_comboBox.ItemsSource != null)
                    {
                        _comboBox.IsDropDownOpen = true;
                    }
                }
            }

            _comboBox.IsEnabled = true;
            pbLoadNSDService.Visibility = Visibility.Collapsed;
        }

        // Установка и блокировка галочки "UnionRequestCheckBox" при выборе "Другое"
        private void RadioButton_Другое_Checked(object sender, RoutedEventArgs e)
        {
            if (UnionRequestCheckBox != null)
            {
                UnionRequestCheckBox.IsChecked = true;
                UnionRequestCheckBox.IsEnabled = false;
            }
        }

        // Активация галочки "UnionRequestCheckBox" при выборе "1С"
        private void RadioButton_1С_Checked(object sender, RoutedEventArgs e)
        {
            if (UnionRequestCheckBox != null)
            {
                UnionRequestCheckBox.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns to counting organizations. The count is the number selected when more than one
        /// is selected, otherwise 1. The early return covers the same load-time firing as the radio
        /// button handlers.
        /// </summary>
        private void UnionRequestCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CountShouldBeCreateHandlingButton == null)
                return;

            var organizationList = Организацииlv.Items.Cast<ВыбранныеОрганизацииКласс>().Where(x => x.ЭтоВыбрано).Select(x => x.Организация).ToList();

            if (organizationList.Cast<classes.Organizations.OrganizationClass>().Count() > 1)
            {
                CountShouldBeCreateHandlingButton.Content = organizationList.Count;
            }
            else
            {
                CountShouldBeCreateHandlingButton.Content = 1;
            }
        }

        private void UnionRequestCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (CountShouldBeCreateHandlingButton != null)
            {
                CountShouldBeCreateHandlingButton.Content = 1;
            }
        }

        /// <summary>
        /// Hides the hand-routing controls.
        /// </summary>
        private void RaddioButton_differently_Checked(object sender, RoutedEventArgs e)
        {
            HandRoutedGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Saves a clipboard image as a PNG file in the temp folder and adds it as an attachment. A
        /// new GUID name is drawn until no file with that name exists, so no existing file is
        /// overwritten.
        /// </summary>
        private void PasteImageFromClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            BitmapSource clip_img = System.Windows.Clipboard.GetImage();

            if (clip_img != null)
            {
                var img_path = Path.GetTempPath() + System.Guid.NewGuid().ToString() + ".png";
                while(File.Exists(img_path))
                    img_path = Path.GetTempPath() + System.Guid.NewGuid().ToString() + ".png";

                using (FileStream file = new FileStream(img_path, FileMode.Create))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(clip_img));
                    encoder.Save(file);

                    // The path is added without the duplicate check used for picked files. Each
                    // paste writes a new file anyway.
                    AttachmentsFiles.Add(img_path);
                    UpdateAttachmentsGrid();
                }
            }
        }
    }
}
