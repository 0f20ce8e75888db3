/*
 * Shows the requests returned by the NSD client's GetMyRequest and lets the user close, reopen or
 * comment on them. Users can also attach local files to a comment and open files downloaded from a
 * request. Every action creates its own NSD instance, calls Authorization first and goes on only
 * when it returns true. Buttons find their popup, grid or list through their Tag, and the
 * operation comes from the CommandParameter string. Attachments are kept as an
 * ObservableCollection of AttachmentsClass in each ListView's ItemsSource. That collection is
 * created on the first add and dropped after a comment is sent successfully.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Umbar_3.Classes;
using static Umbar_3.PassClasses.NSD_Classes.MyRequestComments;
using Umbar_3.Windows;

namespace Umbar_3.Pages
{
    public partial class MyRequestPage : Page
    {
        /// <summary>
        /// Holds the last loaded requests and is also the page's DataContext. Each successful load
        /// replaces it with a new collection.
        /// </summary>
        public ObservableCollection<PassClasses.NSD_Classes.MyRequest.Root> MyReqeustCollection;

        #region -=ПОЛУЧНИЕ ЗАЯВОК=-

        public MyRequestPage()
        {
            InitializeComponent();
        }
        #region -=Функции для работы с заявками=-
        /// <summary>
        /// A failed authorization ends the load without a dialog; only a null result from
        /// GetMyRequest shows the error. The old collection is cleared before the new one replaces
        /// it, so any view still bound to it empties.
        /// </summary>
        private async Task GetMyRequestList()
        {
            NSD nsd = new NSD();
            var authres = await nsd.Authorization();
            if(authres == true)
            {
                var result = await nsd.GetMyRequest(pb);
                if (result != null)
                {
                    if (MyReqeustCollection != null)
                    {
                        MyReqeustCollection.Clear();
                    }
                    MyReqeustCollection = new ObservableCollection<PassClasses.NSD_Classes.MyRequest.Root>(result);
                    this.DataContext = MyReqeustCollection;
                }
                else
                {
                    DispatcherControls.ShowMyDialog("Не удалось получить список запросов");
                }
            }
        }
        #endregion
        #region -=Элементы управления Страницы Мои заявки=-
        private async void GetMyRequestButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            btn.IsEnabled = false;
            // The list is disabled while loading so that no item action runs against a collection
            // that is about to be replaced.
            MyRequestListView.IsEnabled = false;

            DispatcherControls.SetStateProgressBar(pb, true);
            await GetMyRequestList();
            DispatcherControls.SetStateProgressBar(pb, false);

            MyRequestListView.IsEnabled = true;
            btn.IsEnabled = true;
        }

        private void ShowPopupCommentsButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // The button's Tag must reference the Popup that holds the comments.
            Popup popuppanel = btn.Tag as Popup;
            popuppanel.IsOpen = true;
        }
        /// <summary>
        /// The button's DataContext decides which uuid and title are downloaded: a comment File or
        /// a request Contentfile. For any other type the path stays empty and nothing opens. The
        /// button's original content comes back in every case.
        /// </summary>
        private async void OpenAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            btn.IsEnabled = false;
            var oldname = btn.Content;
            btn.Content = "Загрузка...";

            var dc = btn.DataContext;



            NSD nsd = new NSD();
            var authres = await nsd.Authorization();
            if (authres == true)
            {
                string path = "";
                // Comparing GetType() with typeof matches only that exact type, not derived types.
                if (dc.GetType() == typeof(PassClasses.NSD_Classes.MyRequestComments.File))
                {
                    path = await nsd.DownloadFile(((File)dc).uuid, ((File)dc).title);
                }
                else if (dc.GetType() == typeof(PassClasses.NSD_Classes.MyRequest.Contentfile))
                {
                    path = await nsd.DownloadFile(((PassClasses.NSD_Classes.MyRequest.Contentfile)dc).uuid, ((PassClasses.NSD_Classes.MyRequest.Contentfile)dc).title);
                }

                if (!string.IsNullOrEmpty(path))
                {
                    // The downloaded file opens with the shell's default program for its
                    // extension. A failure is logged and shown instead of being thrown.
                    try
                    {
                        Process.Start(path);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(Logger.TypeLogs.CreateRequest, ex.ToString());
                        DispatcherControls.ShowMyDialog("Ошибка\n" + ex.Message);
                    }
                }
            }


            btn.Content = oldname;
            btn.IsEnabled = true;
        }
        /// <summary>
        /// CommandParameter selects the operation. For 5 seconds the button then shows "Успешно" on
        /// success, "Отмена..." only when the user declined the close dialog, and "Ошибка"
        /// otherwise. "Ошибка" covers a failed authorization, an empty text box, a failed call and
        /// an unknown parameter.
        /// </summary>
        private async void OperationsWithRequestButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            btn.IsEnabled = false;
            var oldname = btn.Content;
            btn.Content = "В процессе...";

            var param = btn.CommandParameter;
            var dc = btn.DataContext as PassClasses.NSD_Classes.MyRequest.Root;

            NSD nsd = new NSD();
            bool result = false;
            bool isdialogfalse = false;
            switch (param as string)
            {
                case "close":
                    if(DispatcherControls.ShowMyDialog("Закрыть запрос?", MyDialogWindow.TypeMyDialog.YESNO) == MyDialogWindow.TypeAnswerMyDialog.YES)
                    {
                        var authres = await nsd.Authorization();
                        if (authres == true)
                        {
                            result = await nsd.OperationsWithRequest(dc.uuid, NSD.TypeOperationsWithRequest.close);
                            if (result)
                            {
                                // After success the button is hidden and its parameter becomes
                                // "executed". That value matches no case, so a later click would
                                // fall to default and report "Ошибка".
                                btn.Visibility = Visibility.Collapsed;
                                btn.CommandParameter = "executed";
                            }
                        }
                    }
                    else
                    {
                        isdialogfalse = true;
                    }
                    break;
                case "addcomment":
                    // Tag must be the Grid in which the text box and attachment list are found by
                    // name. An empty comment text skips the server call entirely.
                    var parent = btn.Tag as Grid;
                    var textbox = parent.FindName("DescriptionOperationsWithRequestTextBox") as TextBox;
                    var listview = parent.FindName("AttachmentsListView") as ListView;

                    if (!string.IsNullOrEmpty(textbox.Text))
                    {
                        var authres = await nsd.Authorization();
                        if (authres == true)
                        {
                            // att stays null when no files were attached, and it is passed to
                            // OperationsWithRequest that way.
                            List<AttachmentsClass> att = null;
                            if (listview.ItemsSource != null)
                            {
                                att = (listview.ItemsSource as ObservableCollection<AttachmentsClass>).ToList();
                            }
                            result = await nsd.OperationsWithRequest(dc.uuid, NSD.TypeOperationsWithRequest.addcomments, att, textbox.Text);
                            if (result)
                            {
                                textbox.Text = string.Empty;

                                // Clearing the collection and nulling ItemsSource makes the next
                                // attachment add create a fresh collection.
                                if(listview.ItemsSource != null)
                                {
                                    (listview.ItemsSource as ObservableCollection<AttachmentsClass>).Clear();
                                    listview.ItemsSource = null;
                                }
                            }
                        }
                    }
                    break;
                case "reopen":
                    var parentreopen = btn.Tag as Grid;
                    var textboxreopen = parentreopen.FindName("DescriptionOperationsWithRequestTextBox") as TextBox;

                    if (!string.IsNullOrEmpty(textboxreopen.Text))
                    {
                        var authres = await nsd.Authorization();
                        if (authres == true)
                        {
                            // A reopen sends only the text, with no attachments.
                            result = await nsd.OperationsWithRequest(dc.uuid, NSD.TypeOperationsWithRequest.reopen, null, textboxreopen.Text);
                            if (result)
                            {
                                textboxreopen.Text = string.Empty;
                                btn.Visibility = Visibility.Collapsed;
                                btn.CommandParameter = "executed";
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            if (result)
            {
                btn.Content = "Успешно";
            }
            else
            {
                if (isdialogfalse)
                {
                    btn.Content = "Отмена...";
                }
                else
                {
                    btn.Content = "Ошибка";
                }                
            }
            // The button stays disabled during the delay, so the outcome label stays visible and
            // the button cannot be clicked again in that time.
            await Task.Delay(5000);
            btn.Content = oldname;
            btn.IsEnabled = true;
        }
        /// <summary>
        /// Opens the shared popup and sets it up for the clicked operation. "addcomment" shows the
        /// add-comment button and the attachments area. "reopen" shows only the reopen button. Any
        /// other parameter leaves the visibility as it was.
        /// </summary>
        private void OperationsWithRequestPopupButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            var param = btn.CommandParameter;
            Popup popup = btn.Tag as Popup;

            popup.IsOpen = true;

            Button ReOpenBtn = popup.FindName("ReOpenButtonInPopup") as Button;
            Button AddCommentOpenBtn = popup.FindName("AddCommentButtonInPopup") as Button;
            Grid AttachmentsGrid = popup.FindName("AttachmentsGridInPopup") as Grid;

            switch (param as string)
            {
                case "addcomment":
                    ReOpenBtn.Visibility = Visibility.Collapsed;
                    AddCommentOpenBtn.Visibility = Visibility.Visible;
                    AttachmentsGrid.Visibility = Visibility.Visible;
                    break;
                case "reopen":
                    ReOpenBtn.Visibility = Visibility.Visible;
                    AddCommentOpenBtn.Visibility = Visibility.Collapsed;
                    AttachmentsGrid.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Adds the files picked in a multi-select dialog to the ListView held in the button's Tag.
        /// The backing collection is created when the list has none yet.
        /// </summary>
        private void AddAttachmentsToCollectionButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = true;
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                ObservableCollection<AttachmentsClass> collect;
                var controlatt = (sender as Button).Tag as ListView;
                if (controlatt.ItemsSource == null)
                {
                    collect = new ObservableCollection<AttachmentsClass>();
                    controlatt.ItemsSource = collect;
                }
                else
                {
                    collect = controlatt.ItemsSource as ObservableCollection<AttachmentsClass>;
                }

                foreach (var item in openFileDialog.FileNames)
                {
                    // A path that is already in the list is skipped, so picking a file twice adds
                    // it once; zero-length files are skipped too.
                    if(collect.Where(x => x.path == item).Count() == 0)
                    {
                        string name = System.IO.Path.GetFileName(item);
                        System.IO.FileInfo fileInf = new System.IO.FileInfo(item);
                        if(fileInf.Length != 0)
                        {
                            // Size is in units of 1000 bytes, rounded to two decimals; for
                            // example, 123456 bytes gives 123.456, which rounds to 123.46.
                            double dsize = Math.Round(fileInf.Length / 1000.0, 2);
                            collect.Add(new AttachmentsClass
                            {
                                name = name,
                                path = item,
                                size = dsize
                            });
                        }
                    }                    
                }
            }
        }
        /// <summary>
        /// Only the "remove" parameter acts; it removes the clicked item, its DataContext, from the
        /// list's collection. Nothing happens when ItemsSource is not an ObservableCollection of
        /// AttachmentsClass.
        /// </summary>
        private void RemoveItemAttachmentsCollectionButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            var param = btn.CommandParameter as string;
            var dc = btn.DataContext as AttachmentsClass;
            var list = btn.Tag as ListView;
            switch (param)
            {
                case "remove":
                    ObservableCollection<AttachmentsClass> col = list.ItemsSource as ObservableCollection<AttachmentsClass>;
                    if (col != null)
                    {
                        col.Remove(dc);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Opens the selected attachment's local path with the shell's default program. A failure
        /// is written to the console and the log and shown in a dialog.
        /// </summary>
        private void AttachmentsListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var el = (sender as ListView).SelectedItem;
            if(el != null)
            {
                var elmast = el as AttachmentsClass;

                try
                {
                    Process.Start(elmast.path);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Logger.Write(Logger.TypeLogs.CreateRequest, ex.ToString());
                    DispatcherControls.ShowMyDialog("Ошибка\n" + ex.Message);
                }
            }
            
        }
        private void ClosePopupOperationWithRequestButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // The button's Tag must reference the popup to close.
            Popup popup = btn.Tag as Popup;
            popup.IsOpen = false;
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
        #endregion

        #endregion
    }
}
