/*
 * Builds and submits service requests from a WPF page. The user ticks organizations, picks an area
 * with radio buttons, writes a description, adds files or a clipboard screenshot, and can assign a
 * four-level catalog chosen through cascading combo boxes. On confirmation, each ticked
 * organization, or one entry without an organization, becomes a TaskCollectionClass row. That
 * row's request runs through NSD authorization and CreateRequest while the row shows its progress.
 * The four combo boxes share one opening handler that loads each list lazily from NSD, and one
 * closing handler that clears the later lists when a selection changes. Task rows can later be
 * restarted or deleted, successful rows can be cleared, and their results can be copied.
 */
using HtmlAgilityPack;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Umbar_3.Classes;
using Umbar_3.Windows;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static Umbar_3.Classes.Logger;
using System.Diagnostics;
using static Umbar_3.Classes.Organizations;

namespace Umbar_3.Pages
{
    /// <summary>
    /// Payload handed to NSD.CreateRequest for one request: the shared description and attachments,
    /// plus the target organization row and the area. Organization is null when nothing is ticked
    /// outside the specialist Другое branch; in that branch it is a row with no Key that carries
    /// only the catalog.
    /// </summary>
    public class CreateRequestClass
    {
        public string Description { get; set; }
        public List<AttachmentsClass> Attachments { get; set; }
        public CreateRequestPage.RequestOrganizationsClass Organization { get; set; }
        public AreaTypeRequest area { get; set; }
    }
    /// <summary>
    /// One attached file, identified by its full path; the add handler uses the path to detect
    /// duplicates.
    /// </summary>
    public class AttachmentsClass
    {
        public string name { get; set; }
        public string path { get; set; }

        /// <summary>
        /// Size in kilobytes (bytes divided by 1000), rounded to two decimals.
        /// </summary>
        public double size { get; set; }
    }

    /// <summary>
    /// Логика взаимодействия для CreateRequestPage.xaml
    /// </summary>
    public partial class CreateRequestPage : Page
    {
        /// <summary>
        /// The organization collection is read first so ReloadList has data. ReloadList and
        /// LoadTaskCollection run after InitializeComponent because they set properties on named
        /// controls that exist only after it.
        /// </summary>
        public CreateRequestPage()
        {
            Classes.Organizations.ReadCollection();
            InitializeComponent();
            ReloadList();
            LoadTaskCollection();
        }

        /// <summary>
        /// Rows bound to OrganizationsListView, one per organization; ReloadList rebuilds them only
        /// when the organization count changes.
        /// </summary>
        private ObservableCollection<RequestOrganizationsClass> OrganizationRequestCollection;
        /// <summary>
        /// List row wrapping one organization. Value is the tick that selects it for a request, and
        /// Catalog holds the keys set by FillCatalogForSelectedOrganizationButton_Click. Both
        /// setters raise PropertyChanged only on a real change, which updates the bound views.
        /// </summary>
        public class RequestOrganizationsClass : INotifyPropertyChanged
        {
            public OrganizationClass Key { get; set; }

            private bool _Value;
            public bool Value
            {
                get { return _Value; }
                set { if (value != _Value) { _Value = value; NotifyPropertyChanged(); } }
            }

            /// <summary>
            /// Starts as an empty catalog rather than null, so the send code can read Catalog
            /// fields of ticked rows without a null check; ClearFields resets it the same way.
            /// </summary>
            private NSD_Catalog _Catalog = new();
            public NSD_Catalog Catalog
            {
                get { return _Catalog; }
                set { if (value != _Catalog) { _Catalog = value; NotifyPropertyChanged(); } }
            }

            public event PropertyChangedEventHandler? PropertyChanged;
            private void NotifyPropertyChanged([CallerMemberName] string? propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Queue of submitted requests shown in CollectionTaskItems; rows stay until they are
        /// deleted, or cleared after success.
        /// </summary>
        private ObservableCollection<TaskCollectionClass> TaskCollection;
        /// <summary>
        /// One submitted request: its payload, the running Task and status flags. Name shows
        /// "Создание запроса" while running, then the key returned by NSD or "Ошибка!". IsCompleted
        /// becomes true in both outcomes and IsFault tells them apart, so a success is IsCompleted
        /// true with IsFault false.
        /// </summary>
        public class TaskCollectionClass : INotifyPropertyChanged
        {
            /// <summary>
            /// Time the row was created in AddToCollectionTask; a restart keeps it.
            /// </summary>
            public DateTime Dt { get; set; }
            public CreateRequestClass content { get; set; }
            /// <summary>
            /// ReStartTaskFromCollection replaces this with a new run, and the earlier Task object
            /// is dropped.
            /// </summary>
            public Task Task { get; set; }

            private string _Name { get; set; }
            public string Name
            {
                get { return _Name; }
                set { if (value != _Name) { _Name = value; NotifyPropertyChanged(); } }
            }

            private bool _IsCompleted { get; set; }
            public bool IsCompleted
            {
                get { return _IsCompleted; }
                set { if (value != _IsCompleted) { _IsCompleted = value; NotifyPropertyChanged(); } }
            }

            private bool _IsFault { get; set; }
            public bool IsFault
            {
                get { return _IsFault; }
                set { if (value != _IsFault) { _IsFault = value; NotifyPropertyChanged(); } }
            }

            public event PropertyChangedEventHandler? PropertyChanged;
            private void NotifyPropertyChanged([CallerMemberName] string? propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Created once per page instance and bound before any request is queued, since
        /// AddToCollectionTask adds to it directly.
        /// </summary>
        private void LoadTaskCollection()
        {
            TaskCollection = new();
            CollectionTaskItems.ItemsSource = TaskCollection;
        }


        /// <summary>
        /// Builds one unticked row per organization. If rows already exist and their count matches
        /// the organization count, it returns and keeps the current ticks and catalogs; a different
        /// count discards them all. Example: 10 rows and 10 organizations keep their state, while
        /// 11 organizations rebuild 11 fresh rows.
        /// </summary>
        private void ReloadList()
        {
            // Without loaded organizations the list is left as it is, possibly unbound.
            if (Organizations.OrganizationsCollection == null) return;
            if (OrganizationRequestCollection != null && Organizations.OrganizationsCollection.Count() == OrganizationRequestCollection.Count())
                return;

            OrganizationRequestCollection = new();

            bool isChecked = false;
            foreach (var item in Organizations.OrganizationsCollection)
            {
                OrganizationRequestCollection.Add(new() { Key = item, Value = false });
                if (isChecked == false && item.IsFavorite) isChecked = true;
            }

            // The favorites checkbox is only ever ticked here, when at least one organization is a
            // favorite; unticking it when there are none is done by ShowNotFavoritedIfNull.
            if (isChecked) ShowOnlyFavoriteCheckBox.IsChecked = true;

            OrganizationsListView.ItemsSource = OrganizationRequestCollection;
        }

        /// <summary>
        /// Если в организациях нет ни одного Избранного - отображаем все организации (результат ShowOnlyFavoriteCheckBox_Loaded)
        /// </summary>
        private void ShowOnlyFavoriteCheckBox_Loaded(object sender, RoutedEventArgs e) => ShowNotFavoritedIfNull(sender);

        /// <summary>
        /// Если в организациях нет ни одного Избранного - отображаем все организации
        /// </summary>
        private void ShowNotFavoritedIfNull(object sender)
        {
            // Does nothing when organizations are not loaded, and only ever unticks the sender,
            // never ticks it.
            if (Organizations.OrganizationsCollection != null)
            {
                if (Organizations.OrganizationsCollection.Where(x => x.IsFavorite).Count() == 0)
                {
                    ((CheckBox)sender).IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Runs ReloadList each time the page loads, so a change in the number of organizations
        /// since construction rebuilds the list.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) => ReloadList();

        /// <summary>
        /// Колекция вложений
        /// </summary>
        private ObservableCollection<AttachmentsClass> AttachmentsCollection;
        /// <summary>
        /// Добавить вложение в колекцию AttachmentsCollection
        /// </summary>
        private void AddAttachmentsToCollectionButton_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter picks the source: "manager" opens a multi-select file dialog and
            // "buffer" saves a clipboard image; any other value adds nothing.
            string? arg = (sender as Button).CommandParameter as string;
            string[] attachments = null;
            switch (arg)
            {
                case "manager"://Открыть окно с выбором файлов
                    var openFileDialog = new OpenFileDialog();
                    openFileDialog.Multiselect = true;
                    bool? result = openFileDialog.ShowDialog();
                    if (result == true) attachments = openFileDialog.FileNames;
                    break;
                case "buffer":
                    // The clipboard image is written as a PNG to a new temp file because
                    // attachments are kept as paths.
                    var grabbedImage = Clipboard.GetImage();
                    if (grabbedImage != null)
                    {
                        string screenFilePath;
                        // Draws new GUID names until one does not yet exist in the temp folder.
                        do
                        {
                            screenFilePath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".png";
                        } while (File.Exists(screenFilePath));
                        using (var fileStream = new FileStream(screenFilePath, FileMode.Create))
                        {
                            BitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(grabbedImage));
                            encoder.Save(fileStream);
                            attachments = new string[] { screenFilePath };
                        }
                        // The clipboard is cleared after the file is saved, so pressing the button
                        // again without a new image adds nothing.
                        Clipboard.Clear();
                    }
                    break;
                default:
                    break;
            }

            if (attachments != null)
            {
                // Created and bound on the first successful add; until then it stays null, which
                // the send and clear code checks for.
                if (AttachmentsCollection == null)
                {
                    AttachmentsCollection = new ObservableCollection<AttachmentsClass>();
                    AttachmentsListView.ItemsSource = AttachmentsCollection;
                }
                foreach (var item in attachments)
                {
                    // A path already in the list is skipped, and so is a zero-length file.
                    if (AttachmentsCollection.Where(x => x.path == item).Count() == 0)
                    {
                        string name = Path.GetFileName(item);
                        FileInfo fileInfo = new(item);
                        if (fileInfo.Length != 0)
                        {
                            // Bytes to kilobytes with a 1000 divisor: 123456 bytes give 123.46.
                            double size = Math.Round(fileInfo.Length / 1000.0, 2);
                            AttachmentsCollection.Add(new() { name = name, path = item, size = size });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Кнопка удалить вложение из колекции AttachmentsCollection
        /// </summary>
        private void RemoveItemAttachmentsCollectionButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Only the "remove" parameter acts; the row's DataContext is the attachment to drop.
            string? arg = button.CommandParameter as string;
            AttachmentsClass? context = button.DataContext as AttachmentsClass;
            switch (arg)
            {
                case "remove":
                    AttachmentsCollection.Remove(context);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Открыть файл вложения с помощью компьютера по-умолчанию
        /// </summary>
        private void AttachmentsListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the selected attachment from its path; any failure is written to the console
            // and the CreateRequest log, and shown in a dialog.
            ListView listview = sender as ListView;
            object selectedItem = listview.SelectedItem;
            if (selectedItem != null)
            {
                AttachmentsClass selectedAttachments = selectedItem as AttachmentsClass;
                try
                {
                    Process.Start(selectedAttachments.path);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Classes.Logger.Write(Classes.Logger.TypeLogs.CreateRequest, ex.ToString());
                    DispatcherControls.ShowMyDialog("Ошибка\n" + ex.Message, MyDialogWindow.TypeMyDialog.OK);
                }
            }
        }
        /// <summary>
        /// | Добавить в коллекцию OrganizationRequestCollection выбранные организации для создания запросов
        /// </summary>
        private async void SendRequestButton_Click(object sender, RoutedEventArgs e)
        {
            // Stays null when the organization list was never built, and is empty when nothing is
            // ticked; the later code treats both as no organization.
            List<RequestOrganizationsClass> selected_organizations = null;
            if (OrganizationRequestCollection != null)
                selected_organizations = OrganizationRequestCollection.Where(x => x.Value == true).ToList();

            // Each checked radio button sets area in turn. IsSpecialist chooses between the OneC
            // and MRF28 variants for БГУ, ЗКГУ and Другое, while ТСУ and ИС have one value each.
            // If none is checked, area stays null and the send stops below.
            AreaTypeRequest? area = null;
            if (BGURadioButton.IsChecked == true)//БГУ
            {
                if (MySettings.Settings.IsSpecialist) area = AreaTypeRequest.OneC_BGU;
                else area = AreaTypeRequest.MRF28_PPO_BGU;
            }
            if (ZKGURadioButton.IsChecked == true)//ЗКГУ
            {
                if (MySettings.Settings.IsSpecialist) area = AreaTypeRequest.OneC_ZKGU;
                else area = AreaTypeRequest.MRF28_PPO_ZKGU;
            }
            if (OtherRadioButton.IsChecked == true)//Другое
            {
                if (MySettings.Settings.IsSpecialist)
                {
                    area = AreaTypeRequest.Other;
                    // Specialist requests under Другое need a catalog: any ticked organization
                    // whose four catalog fields are all null stops the send, with a notice shown
                    // for 3.5 seconds.
                    if (selected_organizations != null && selected_organizations.Where(x => x.Catalog.catalog == null && x.Catalog.component == null && x.Catalog.route == null && x.Catalog.service == null).Count() > 0)
                    {
                        NotifyTextBlock.Text = "В некоторых отмеченных организациях не заполнен \"Сервис\".";
                        await Task.Delay(3500);
                        NotifyTextBlock.Text = "";
                        return;
                    }
                    // With no organization ticked, the user can send one request without an
                    // organization. It uses the four combo box selections directly as its catalog,
                    // and all four must be chosen.
                    if (selected_organizations == null || selected_organizations.Count() == 0)
                    {
                        if (DispatcherControls.ShowMyDialog($"Ни одна организация не была отмечена для создания запроса.\nПродолжить без указания организации?", MyDialogWindow.TypeMyDialog.YESNO) == MyDialogWindow.TypeAnswerMyDialog.NO) return;
                        // Keys are read from ServiceNSDComboBox, ComponentNSDComboBox,
                        // RouteNSDComboBox and CatalogNSDComboBox into service, route, catalog and
                        // component, the same mapping
                        // FillCatalogForSelectedOrganizationButton_Click uses.
                        var service = ServiceNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                        var route = ComponentNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                        var catalog = RouteNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                        var component = CatalogNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                        if (service == null || route == null || catalog == null || component == null)
                        {
                            NotifyTextBlock.Text = "Выберите все сервисы.\nНекоторые списки не заполнены.";
                            await Task.Delay(3500);
                            NotifyTextBlock.Text = "";
                            return;
                        }
                        // Replaces the empty selection with one row that has no Key and only the
                        // chosen catalog, so the loop below creates exactly one request.
                        selected_organizations = new();
                        selected_organizations.Add(new()
                        {
                            Catalog = new()
                            {
                                service = service.Value.Key,
                                route = route.Value.Key,
                                catalog = catalog.Value.Key,
                                component = component.Value.Key
                            }
                        });
                    }
                }
                else
                {
                    // Non-specialists sending under Другое skip both catalog checks.
                    area = AreaTypeRequest.MRF28_Other;
                }
            }
            if (TSURadioButton.IsChecked == true)//ТСУ
            {
                area = AreaTypeRequest.MRF28_TSU;
            }
            if (ISRadioButton.IsChecked == true)//ИС
            {
                area = AreaTypeRequest.MRF28_IS;
            }

            // A description of only spaces counts as empty; the trim runs after the check.
            string description = DescriptionTextBox.Text;
            if (string.IsNullOrWhiteSpace(description))
            {
                NotifyTextBlock.Text = "Необходимо заполнить описание!";
                await Task.Delay(3500);
                NotifyTextBlock.Text = "";
                return;
            }
            description = description.Trim();

            // Checked after the description, so a missing description is reported first.
            if (area == null)
            {
                NotifyTextBlock.Text = "Необходимо указать область!";
                await Task.Delay(3500);
                NotifyTextBlock.Text = "";
                return;
            }
            // Nothing happens unless the user confirms; declining leaves every field as entered.
            if (DispatcherControls.ShowMyDialog($"После подтверждения будут созданы запросы.\nПродолжить?", MyDialogWindow.TypeMyDialog.YESNO) == MyDialogWindow.TypeAnswerMyDialog.YES)
            {
                // No organizations means one request with a null organization. This path is
                // reached outside the specialist Другое branch, since that branch has already
                // added a row or returned.
                if (selected_organizations == null || selected_organizations.Count() == 0)
                {
                    TurnFields(false);
                    // AddToCollectionTask returns an already completed task, so this await does
                    // not wait for the request; the request runs in the row's own Task.
                    await AddToCollectionTask(area.Value,
                        AttachmentsCollection == null ? null : AttachmentsCollection.ToList(),
                        description, null);
                    NotifyTextBlock.Text = $"Задача отправлена в очередь на создание запроса!";
                    await Task.Delay(2000);
                    TurnFields(true);
                }
                else
                {
                    TurnFields(false);
                    // One request per ticked organization. Each gets its own copy of the
                    // attachment list, but they share the same attachment objects and description.
                    foreach (var org in selected_organizations)
                    {
                        await AddToCollectionTask(area.Value,
                            AttachmentsCollection == null ? null : AttachmentsCollection.ToList(),
                            description, org);
                    }
                    // The panel stays disabled for 5 seconds here and 2 seconds in the
                    // single-request case, before ClearFields resets the form.
                    NotifyTextBlock.Text = $"{selected_organizations.Count()} задач(и) добавлено на создание запроса!";
                    await Task.Delay(5000);
                    TurnFields(true);
                }

                ClearFields();
                return;
            }
        }

        /// <summary>
        /// Заблокировать/Разлочить панель
        /// </summary>
        private void TurnFields(bool state)
        {
            RightMenuGrid.IsEnabled = state;
            OrganizationsListView.IsEnabled = state;
        }

        /// <summary>
        /// Очистить поля после выполнения запроса.
        /// </summary>
        private void ClearFields()
        {
            // Unticks every row and gives each a new empty catalog; the Catalog setter raises
            // PropertyChanged so the bound views refresh.
            if (OrganizationRequestCollection != null)
            {
                foreach (var item in OrganizationRequestCollection)
                {
                    item.Value = false;
                    item.Catalog = new();
                }
            }

            DescriptionTextBox.Text = "";
            BGURadioButton.IsChecked = null;
            ZKGURadioButton.IsChecked = null;
            NotifyTextBlock.Text = "";
            // Clears the attachment list in place, so AttachmentsListView stays bound to the same
            // collection.
            if (AttachmentsCollection != null) AttachmentsCollection.Clear();
            // Resets the ticked count shown by IsSelectedCheckBox_Click.
            CountWillBeRequestTextBlock.Text = null;
        }

        /// <summary>
        /// Создать задачу и добавить в коллекцию TaskCollection
        /// </summary>
        private Task AddToCollectionTask(AreaTypeRequest? area, List<AttachmentsClass>? attachments, string? description, RequestOrganizationsClass? org)
        {
            // area.Value throws if area is null; both callers pass a value already checked for
            // null.
            CreateRequestClass contnent = new()
            {
                area = area.Value,
                Attachments = attachments,
                Description = description,
                Organization = org
            };

            TaskCollectionClass task = new()
            {
                Dt = DateTime.Now,
                content = contnent
            };

            // Starts the request before the row is added. The code before its first await runs now
            // and sets Name, so the row enters the list already labelled.
            task.Task = Method_RequestTask(task);

            TaskCollection.Add(task);
            // The request is not awaited here; callers get a finished task at once.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Удалить из коллекции TaskCollection
        /// </summary>
        private void DeleteTaskFromCollection(TaskCollectionClass _task)
        {
            // The removal is queued on the page's dispatcher, and the lock on sync is held only
            // while it is queued. A request still running keeps going and updates a row that is no
            // longer listed.
            lock (sync) Dispatcher.BeginInvoke(new Action(() => { TaskCollection.Remove(_task); }));
        }
        /// <summary>
        /// Перезапустить из коллекции TaskCollection
        /// </summary>
        private void ReStartTaskFromCollection(TaskCollectionClass _task)
        {
            // Queued on the dispatcher: it clears both flags, then starts a new run with the same
            // content, which replaces Task and relabels the row. The method does not check the
            // row's state first.
            lock (sync) Dispatcher.BeginInvoke(new Action(() =>
            {
                _task.IsFault = false;
                _task.IsCompleted = false;
                _task.Task = Method_RequestTask(_task);
            }));
        }

        /// <summary>
        /// Each run creates its own NSD client and authorizes before sending. A failed
        /// authorization and a null result from CreateRequest both end with Name "Ошибка!" and
        /// IsFault true. A result puts its Key into Name, which CopySDCompletedTask_Click later
        /// collects.
        /// </summary>
        private async Task Method_RequestTask(TaskCollectionClass _task)
        {
            _task.Name = $"Создание запроса";

            KeyValuePair<string, CreateRequestClass>? result = null;

            NSD nsd = new();
            if (await nsd.Authorization() == true)
            {
                result = await nsd.CreateRequest(_task.content);
            }
            if (result != null)
            {
                _task.Name = $"{result.Value.Key}";
                _task.IsCompleted = true;
                _task.IsFault = false;
            }
            else
            {
                _task.Name = $"{"Ошибка!"}";
                _task.IsCompleted = true;
                _task.IsFault = true;
            }
        }

        /// <summary>
        /// Перезапустить или Удалить задачу из коллекции TaskCollection
        /// </summary>
        private void ControlTaskRequest_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the task row; "delete" and "restart" act on it,
            // and other parameters do nothing.
            Button button = sender as Button;
            string? arg = button.CommandParameter as string;
            TaskCollectionClass? context = button.DataContext as TaskCollectionClass;
            switch (arg)
            {
                case "delete"://Удалить
                    DeleteTaskFromCollection(context);
                    break;
                case "restart"://Перезапустить
                    ReStartTaskFromCollection(context);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Очистить все завершенные без ошибок задачи из колекции TaskCollection
        /// </summary>
        private async void ClearTaskCollection_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;

            // Iterates over a snapshot because removing from TaskCollection while enumerating it
            // would throw. Only rows that finished without a fault are removed; running and failed
            // rows stay.
            var List = TaskCollection.ToList();
            foreach (var item in List)
            {
                if (item.IsCompleted && !item.IsFault)
                {
                    TaskCollection.Remove(item);
                }
            }

            // Keeps the button disabled for one second after clearing.
            await Task.Delay(1000);
            (sender as Button).IsEnabled = true;
        }

        /// <summary>
        /// Скопировать все успешные задачи(результат)
        /// </summary>
        private async void CopySDCompletedTask_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;

            // Collects each successful row's Name on its own line, so rows named A and B give
            // "A\nB\n"; with none, an empty string is copied.
            string result = "";
            foreach (var item in TaskCollection)
            {
                if (item.IsCompleted && !item.IsFault)
                {
                    result += $"{item.Name}\n";
                }
            }
            try
            {
                // Clipboard errors are logged and otherwise ignored; the button is re-enabled
                // either way.
                Clipboard.SetText(result);
            }
            catch (Exception ex)
            {
                Logger.Write(TypeLogs.CreateRequest, ex.ToString());
            }

            await Task.Delay(1000);
            (sender as Button).IsEnabled = true;
        }

        /// <summary>
        /// Развернуть/Свернуть всплывающий блок
        /// </summary>
        private void StackPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Finds the popup by name from the clicked panel and opens it; this handler never
            // closes it.
            var content = (sender as StackPanel).FindName("ContentPopupRequest") as System.Windows.Controls.Primitives.Popup;
            content.IsOpen = true;
        }

        /// <summary>
        /// Обновить информацию о том какое количество будет запрошено
        /// </summary>
        private void IsSelectedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Shows how many rows are ticked, such as "(3)"; nothing changes while the
            // organization list is unbuilt.
            if (OrganizationRequestCollection != null)
            {
                int count = OrganizationRequestCollection.Where(x => x.Value == true).Count();
                CountWillBeRequestTextBlock.Text = $"({count})";
            }
        }


        /// <summary>
        /// Selection the combo box had when the handler below last opened its list; the closing
        /// handler compares against it to tell whether the choice changed.
        /// </summary>
        private object PreviousSelectedCatalogCombobox = null;
        /// <summary>
        /// Lock object used when task removals and restarts are queued.
        /// </summary>
        private object sync = new();

        /// <summary>
        /// Открытие catalog - ->DropDownClosed
        /// </summary>
        bool IsOpenWithLoadCatalog = true;
        /// <summary>
        /// Shared by the four catalog combo boxes, which are told apart by Tag. When a user opens
        /// one, it closes the drop-down, disables the box, shows the loader, fetches the list from
        /// NSD if the box has none, and then reopens it. IsOpenWithLoadCatalog is false only while
        /// the box is reopened from code, so if that raises this handler again, loading is skipped.
        /// </summary>
        private async void CatalogNSDComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var combobox = (ComboBox)sender;
            if (IsOpenWithLoadCatalog)
            {
                combobox.IsDropDownOpen = false;
                combobox.IsEnabled = false;
                CatalogLoaderImage.Visibility = Visibility.Visible;
                string tag = combobox.Tag.ToString();
                // Parent keys for the dependent lists, read from ServiceNSDComboBox,
                // ComponentNSDComboBox and RouteNSDComboBox in that order.
                var selecteditem_service = ServiceNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                var selecteditem_route = ComponentNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                var selecteditem_catalog = RouteNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                switch (tag)
                {
                    case "Service":
                        // A list is loaded only while the box has none, and is reused until
                        // ServiceNSDComboBox_DropDownClosed resets it. If authorization fails, the
                        // list stays null and the box opens empty, so the next opening tries
                        // again.
                        if (combobox.ItemsSource == null)
                        {
                            NSD nsd = new();
                            if (await nsd.Authorization() == true)
                            {
                                combobox.ItemsSource = await nsd.GetCatalogsComponent(tag);
                            }
                        }
                        break;
                    case "Route":
                        if (combobox.ItemsSource == null && selecteditem_service != null)
                        {
                            NSD nsd = new();
                            if (await nsd.Authorization() == true)
                            {
                                // A list loads only once the earlier lists in the chain have a
                                // selection; before that it opens empty.
                                combobox.ItemsSource = await nsd.GetCatalogsComponent(tag, selecteditem_service.Value.Key);
                            }
                        }
                        break;
                    case "Catalog":
                        if (combobox.ItemsSource == null && selecteditem_service != null && selecteditem_route != null)
                        {
                            NSD nsd = new();
                            if (await nsd.Authorization() == true)
                            {
                                combobox.ItemsSource = await nsd.GetCatalogsComponent(tag, selecteditem_service.Value.Key, selecteditem_route.Value.Key);
                            }
                        }
                        break;
                    case "Component":
                        if (combobox.ItemsSource == null && selecteditem_service != null && selecteditem_route != null && selecteditem_catalog != null)
                        {
                            NSD nsd = new();
                            if (await nsd.Authorization() == true)
                            {
                                combobox.ItemsSource = await nsd.GetCatalogsComponent(tag, selecteditem_service.Value.Key, selecteditem_route.Value.Key, selecteditem_catalog.Value.Key);
                            }
                        }
                        break;
                }
                combobox.IsEnabled = true;

                IsOpenWithLoadCatalog = false;
                combobox.IsDropDownOpen = true;
                IsOpenWithLoadCatalog = true;
                CatalogLoaderImage.Visibility = Visibility.Collapsed;
                // Remembers the selection as the list opens so the closing handler can see whether
                // it changed.
                PreviousSelectedCatalogCombobox = combobox.SelectedItem;
            }
        }
        /// <summary>
        /// Реализация сброса catalog после закрытия
        /// </summary>
        private void ServiceNSDComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // An unchanged selection resets nothing. Otherwise, a Service change clears the
            // selection and list of the ComponentNSD, RouteNSD and CatalogNSD boxes. A Route
            // change clears the RouteNSD and CatalogNSD boxes, a Catalog change clears CatalogNSD,
            // and Component clears nothing. Cleared lists reload on their next opening with the
            // new parent keys.
            if (PreviousSelectedCatalogCombobox == (sender as ComboBox).SelectedItem) return;
            string tag = (sender as ComboBox).Tag.ToString();
            switch (tag)
            {
                case "Service":
                    ComponentNSDComboBox.SelectedItem = null;
                    RouteNSDComboBox.SelectedItem = null;
                    CatalogNSDComboBox.SelectedItem = null;
                    ComponentNSDComboBox.ItemsSource = null;
                    RouteNSDComboBox.ItemsSource = null;
                    CatalogNSDComboBox.ItemsSource = null;
                    break;
                case "Route":
                    RouteNSDComboBox.SelectedItem = null;
                    CatalogNSDComboBox.SelectedItem = null;
                    RouteNSDComboBox.ItemsSource = null;
                    CatalogNSDComboBox.ItemsSource = null;
                    break;
                case "Catalog":
                    CatalogNSDComboBox.SelectedItem = null;
                    CatalogNSDComboBox.ItemsSource = null;
                    break;
                case "Component":
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Заполнить для полученных организаций сервис ответственных
        /// </summary>
        private async void FillCatalogForSelectedOrganizationButton_Click(object sender, RoutedEventArgs e)
        {
            // Works on the highlighted rows of OrganizationsListView, not the ticked ones, so a
            // catalog can be set on rows that are not sent.
            var selected = OrganizationsListView.SelectedItems;
            if (selected != null && selected.Count > 0)
            {
                var selected_collection = selected.Cast<RequestOrganizationsClass>();
                if (selected_collection != null && selected_collection.Count() > 0)
                {
                    var service = ServiceNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                    var route = ComponentNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                    var catalog = RouteNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                    var component = CatalogNSDComboBox.SelectedItem as KeyValuePair<string, string>?;
                    // All four choices are needed; otherwise a notice shows for 1.5 seconds and no
                    // row changes.
                    if (service != null && route != null && catalog != null && component != null)
                    {
                        foreach (var item in selected_collection)
                        {
                            // The keys are written into each row's existing Catalog object rather
                            // than a new one.
                            item.Catalog.service = service.Value.Key;
                            item.Catalog.route = route.Value.Key;
                            item.Catalog.catalog = catalog.Value.Key;
                            item.Catalog.component = component.Value.Key;
                            // Display text built from the four names: A, B, C and D give
                            // "A\n->B\n->C\n->D".
                            item.Catalog.title =$"{service.Value.Value}\n->{route.Value.Value}\n->{catalog.Value.Value}\n->{component.Value.Value}";
                        }
                    }
                    else
                    {
                        NotifyTextBlock.Text = "Выберите все сервисы.\nНекоторые списки не заполнены.";
                        await Task.Delay(1500);
                        NotifyTextBlock.Text = "";
                    }
                }
            }
            else 
            {
                NotifyTextBlock.Text = "Не выбрана ни одна организация!";
                await Task.Delay(1500);
                NotifyTextBlock.Text = "";
            }
        }
    }
}
