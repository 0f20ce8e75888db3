/*
 * Code-behind for a WPF page that lists organisations and acts on them. It loads the shared
 * Organizations.OrganizationsCollection and wraps each entry in an OrganizationProcessClass, so
 * each list row can bind to its own status flags, a waiting flag and error text. Buttons and a
 * context menu open an organisation's BGU or ZKGU base in two ways: through the installed 1C
 * launcher, with or without the login chosen in the credentials combo box, or in a browser. Other
 * buttons reload the list from the cloud, or fetch extra details while a progress bar bound to the
 * RUNBPCompletedClass singleton runs. The remaining commands run one OneC session per
 * organisation: Auth, then a get or set call, then Logout. Most of them check the
 * MySettings.Settings flags first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Umbar_3.Classes;
using Umbar_3.Windows;

namespace Umbar_3.Pages
{
    public partial class OrganizationsPage : Page
    {

        /// <summary>
        /// View model for one list row. It pairs an organisation with the results of the last
        /// remote operations on it. The five nullable flags start as null and are filled only when
        /// OrganizationsProcessCommand stores a value returned by OneC. Every setter raises
        /// PropertyChanged only when the value actually differs, so bindings refresh once per real
        /// change.
        /// </summary>
        public class OrganizationProcessClass : INotifyPropertyChanged
        {

            /// <summary>
            /// Backing fields for the bound properties. A null flag means no result has been stored
            /// for this row yet.
            /// </summary>
            private bool? _SM_BGU = null;
            private bool? _SM_ZKGU = null;
            private bool? _CP = null;
            private bool? _QA = null;
            private bool? _GSMA = null;
            private bool _IsWaiting = false;
            private string _Status = null;
            private Organizations.OrganizationClass _Organization = null;
            /// <summary>
            /// The comparison uses lifted bool? semantics, so null != false is true. The first
            /// stored result notifies even when it is false, while writing false over false raises
            /// nothing.
            /// </summary>
            public bool? SM_BGU
            {
                get { return _SM_BGU; }
                set
                {
                    if (value != _SM_BGU)
                    {
                        _SM_BGU = value;
                        NotifyPropertyChanged("SM_BGU");
                    }
                }
            }
            public bool? SM_ZKGU
            {
                get { return _SM_ZKGU; }
                set
                {
                    if (value != _SM_ZKGU)
                    {
                        _SM_ZKGU = value;
                        NotifyPropertyChanged("SM_ZKGU");
                    }
                }
            }
            public bool? CP
            {
                get { return _CP; }
                set
                {
                    if (value != _CP)
                    {
                        _CP = value;
                        NotifyPropertyChanged("CP");
                    }
                }
            }
            public bool? QA
            {
                get { return _QA; }
                set
                {
                    if (value != _QA)
                    {
                        _QA = value;
                        NotifyPropertyChanged("QA");
                    }
                }
            }
            public bool? GSMA
            {
                get { return _GSMA; }
                set
                {
                    if (value != _GSMA)
                    {
                        _GSMA = value;
                        NotifyPropertyChanged("GSMA");
                    }
                }
            }

            /// <summary>
            /// Set true while a command's switch block is running for this row and reset to false
            /// after it, so the row can show a busy state.
            /// </summary>
            public bool IsWaiting
            {
                get { return _IsWaiting; }
                set
                {
                    if (value != _IsWaiting)
                    {
                        _IsWaiting = value;
                        NotifyPropertyChanged("IsWaiting");
                    }
                }
            }
            /// <summary>
            /// Strings compare by content here, so assigning the same error text again raises no
            /// notification. OrganizationsProcessCommand puts an error message here for ten seconds
            /// and then sets it back to null.
            /// </summary>
            public string Status
            {
                get { return _Status; }
                set
                {
                    if (value != _Status)
                    {
                        _Status = value;
                        NotifyPropertyChanged("Status");
                    }
                }
            }


            public Organizations.OrganizationClass Organization
            {
                get { return _Organization; }
                set
                {
                    // A reference comparison: replacing the organisation with an equal but distinct
                    // instance still notifies the view.
                    if (value != _Organization)
                    {
                        _Organization = value;
                        NotifyPropertyChanged("Organization");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// The setters pass the property name explicitly rather than relying on
            /// CallerMemberName. Each string must match its property's name exactly, or the bound
            /// view will not refresh.
            /// </summary>
            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        /// <summary>
        /// Single shared counter object that the extra-information progress bar uses as its
        /// DataContext. Nothing on this page writes count. The bar only shows whatever value the
        /// binding reads.
        /// </summary>
        public sealed class RUNBPCompletedClass : INotifyPropertyChanged
        {
            /// <summary>
            /// Created eagerly by the static initializer. Together with the private constructor,
            /// this means Instance always returns the same object.
            /// </summary>
            private static readonly RUNBPCompletedClass instance = new RUNBPCompletedClass();
            private RUNBPCompletedClass() { }
            public static RUNBPCompletedClass Instance
            {
                get { return instance; }
            }
            private int _count = 0;
            /// <summary>
            /// Notifies only on a real change, so writing the same number twice does not trigger a
            /// second UI update.
            /// </summary>
            public int count
            {
                get { return _count; }
                set
                {
                    if (value != _count)
                    {
                        _count = value;
                        NotifyPropertyChanged("count");
                    }
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged(String info)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// After a launch, the launch button stays disabled for this long (3 seconds), so a quick
        /// second click does not start the same bases again.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromSeconds(3.0);


        /// <summary>
        /// ReadCollection must run before the loop below, because the loop wraps whatever
        /// Organizations.OrganizationsCollection holds at that moment.
        /// </summary>
        public OrganizationsPage()
        {
            InitializeComponent();

            Organizations.ReadCollection();

            // Each wrapper starts with every flag null and no status. If the shared collection is
            // null, the list view gets an empty collection rather than null.
            ObservableCollection<OrganizationProcessClass> OrganizationsCollection_ = new ObservableCollection<OrganizationProcessClass>();

            if (Organizations.OrganizationsCollection != null)
            {
                foreach (Organizations.OrganizationClass item in Organizations.OrganizationsCollection)
                {
                    OrganizationsCollection_.Add(new OrganizationProcessClass() { Organization = item });
                }
            }

            OrganizationsListView.ItemsSource = OrganizationsCollection_;
        }

        /// <summary>
        /// Получить список баз из облака и обновить список OrganizationsCollection
        /// </summary>
        private async void GetOrganizationsFromCloudButton_Click(object sender, RoutedEventArgs e)
        {
            // The whole page stays disabled while the confirmation dialog is open and during the
            // cloud download. It is re-enabled at the end whether the user answers yes or no.
            this.IsEnabled = false;

            if (DispatcherControls.ShowMyDialog("Текущий список баз будет заменен.\nПродолжить?", MyDialogWindow.TypeMyDialog.YESNO) == MyDialogWindow.TypeAnswerMyDialog.YES)
            {
                // After this completes, the shared collection holds the new list. The wrappers are
                // rebuilt from it below, so earlier row states and error texts are discarded.
                await Organizations.GetAndWriteCollectionBasesOfOrganizationsFromCloud();

                ObservableCollection<OrganizationProcessClass> OrganizationsCollection_ = new ObservableCollection<OrganizationProcessClass>();

                if (Organizations.OrganizationsCollection != null)
                {
                    foreach (Organizations.OrganizationClass item in Organizations.OrganizationsCollection)
                    {
                        OrganizationsCollection_.Add(new OrganizationProcessClass() { Organization = item });
                    }
                }

                // A new ObservableCollection replaces the old ItemsSource instead of changing it
                // in place. The view therefore rebinds to the fresh rows.
                OrganizationsListView.ItemsSource = OrganizationsCollection_;

                // Passing the checkbox clears the favourites-only filter if the newly downloaded
                // list contains no favourites, so the list does not appear empty.
                ShowNotFavoritedIfNull(ShowOnlyFavoriteCheckBox);
            }

            this.IsEnabled = true;
        }

        /// <summary>
        /// Сохранить в файл, когда меняется состояние, "Избранное"
        /// </summary>
        
        private async void IsFavoriteStateChanged(object sender, RoutedEventArgs e)
        {
            // Each change to a favourite checkbox writes the whole collection on a thread-pool
            // task, so the UI thread is not blocked while the file is saved.
            await Task.Factory.StartNew(() =>
            {
                Organizations.SaveCollection();
            });
        }

        /// <summary>
        /// Выставить дефолтное состояние CheckBox, если нет базы с "Избранным"
        /// </summary>

        private void ShowOnlyFavoriteCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            ShowNotFavoritedIfNull(sender);
        }

        /// <summary>
        /// Unchecks the favourites-only filter when a collection exists but no organisation in it
        /// is marked favourite. Example: three organisations, none favourite, gives IsChecked =
        /// false. If the collection is null, nothing changes. The sender must be a CheckBox for the
        /// cast to yield a control.
        /// </summary>
        private void ShowNotFavoritedIfNull(object sender)
        {
            if (Organizations.OrganizationsCollection != null && Organizations.OrganizationsCollection.Where(x => x.IsFavorite).Count() == 0)
            {
                (sender as CheckBox).IsChecked = false;
            }
        }

        /// <summary>
        /// Обновить дополнительную информацию об организациях, при помощи поиска ключевых фраз на основном сайте РУНБП
        /// </summary>
        private async void UpdateAdditionalInformationAboutOrganizationsButton_Click(object sender, RoutedEventArgs e)
        {
            // With no collection loaded, the click does nothing and neither button is disabled.
            if (Organizations.OrganizationsCollection != null)
            {
                Button btn = (Button)sender;
                // FindName looks the progress bar up by name from the button's name scope rather
                // than through a generated field.
                ProgressBar pb = btn.FindName("UpdateAdditionalInformationAboutOrganizationsProgressBar") as ProgressBar;

                // Both buttons that rewrite organisation data stay disabled until the fetch
                // returns, so a reload and an update cannot start on top of each other.
                GetOrganizationsFromCloudButton.IsEnabled = false;
                UpdateAdditionalInformationAboutOrganizationsButton.IsEnabled = false;

                pb.DataContext = RUNBPCompletedClass.Instance;
                // The bar's range is one step per organisation. Example: 40 organisations give a
                // Maximum of 40, against which the bound count is shown.
                pb.Maximum = Organizations.OrganizationsCollection.Count();
                DispatcherControls.SetStateProgressBar(pb, true);
                await Organizations.GetAdditionalInformationAboutOrganizationFromRUNBP();
                DispatcherControls.SetStateProgressBar(pb, false);

                GetOrganizationsFromCloudButton.IsEnabled = true;
                UpdateAdditionalInformationAboutOrganizationsButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Запустить базу(ы) из OrganizationsListView
        /// </summary>
        private async void LaunchSelectedBaseButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            // WithCredentials is true only when Tag holds a boxed bool equal to true. A Tag that
            // is a string, even "True", fails the as bool? cast and gives false.
            bool WithCredentials = (btn.Tag == null) ? false : (btn.Tag as bool?) == true;
            btn.IsEnabled = false;

            // CommandParameter picks the target. "MS" opens one fixed address and ignores the
            // selection. "BGU" and "ZKGU" open the matching link of each selected row. Any other
            // value launches nothing, but the button still waits out the timeout.
            string TypeBase = btn.CommandParameter as string;
            if (TypeBase == "MS")
            {
                // The fixed address goes through LaunchBase like any other link, so the /ru
                // removal and the credential handling apply to it too.
                LaunchBase(@"https://buh2012.budget.gov.ru/buh2012/sm/", WithCredentials);
                await Task.Delay(timeout);
                btn.IsEnabled = true;
                return;
            }
            else
            {
                //Запуск выбранных баз из списка (если выбрана только одна то будет запущена только она)
                if (OrganizationsListView.SelectedItems is System.Collections.IList items)
                {
                    if (items != null)
                    {
                        IEnumerable<OrganizationProcessClass> selecteditems = items.Cast<OrganizationProcessClass>();
                        if (selecteditems != null)
                        {
                            // With the favourites-only filter on, selected rows that are not
                            // favourites are dropped before launching. The filter is read at click
                            // time.
                            if (ShowOnlyFavoriteCheckBox.IsChecked == true)
                            {
                                selecteditems = selecteditems.Where(x => x.Organization.IsFavorite);
                            }
                            switch (TypeBase)
                            {
                                case "BGU":
                                    // Each selected organisation gets its own LaunchBase call.
                                    // Three selected rows start three separate launcher processes.
                                    foreach (OrganizationProcessClass item in selecteditems)
                                    {
                                        LaunchBase(item.Organization.LinkBGUBase, WithCredentials);
                                    }
                                    break;
                                case "ZKGU":
                                    foreach (OrganizationProcessClass item in selecteditems)
                                    {
                                        LaunchBase(item.Organization.LinkZKGUBase, WithCredentials);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            // Same cooldown as the MS branch. The button comes back only after the timeout,
            // whatever was or was not launched.
            await Task.Delay(timeout);
            btn.IsEnabled = true;
        }

        /// <summary>
        /// Запуск базы
        /// </summary>
        private void LaunchBase(string link, bool WithCredentials)
        {
            try
            {
                link = link.Replace("/ru", string.Empty);

                // Without credentials the launcher gets only the link. With credentials it also
                // gets the login and password of the account selected in the combo box.
                string arguments = "";
                
                if (WithCredentials)
                {
                    // The account comes from the combo box's current selection. The IsActive flag
                    // that Page_Loaded uses to build its label plays no part here.
                    Credentials_1C_Class currentusercredentials = Credentials_1C_CollectionComboBox.SelectedItem as Credentials_1C_Class;
                    if (currentusercredentials != null)
                    {
                        string login_1c = currentusercredentials.Login_1C;
                        string password_1c = currentusercredentials.Password_1C;
                        if (!string.IsNullOrEmpty(login_1c) && !string.IsNullOrEmpty(password_1c))
                        {
                            // Each value is wrapped in double quotes: the link after /ws, the
                            // login after /N and the password after /P. A space inside any of them
                            // therefore stays part of one argument.
                            arguments = $"enterprise /ws \"{link}\" /N \"{login_1c}\" /P \"{password_1c}\"";
                        }
                        else
                        {
                            // An empty login or password stops this launch after a dialog, and no
                            // process is started. When several rows are selected, the dialog
                            // appears once per row.
                            DispatcherControls.ShowMyDialog("Логин или пароль не указан в настройках.", MyDialogWindow.TypeMyDialog.OK);
                            return;
                        }
                    }
                    else
                    {
                        // No account is selected in the combo box, so the user is told to pick or
                        // add one and nothing is launched.
                        DispatcherControls.ShowMyDialog("Выберите учетную запись, если ее нет, то добавьте в настройках.", MyDialogWindow.TypeMyDialog.OK);
                        return;
                    }
                }
                else
                {
                    arguments = $"enterprise /ws \"{link}\"";
                }

                // The launcher is started from this fixed install path. If the file is absent,
                // Process.Start throws and the catch below shows the message in a dialog.
                Process.Start(@"C:\Program Files\1cv8\common\1cestart.exe", arguments);
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, not the stack trace, unlike
                // StartBaseInBrowser.
                DispatcherControls.ShowMyDialog("Ошибка\n" + ex.Message, MyDialogWindow.TypeMyDialog.OK);
            }
        }

        /// <summary>
        /// Контекстное меню в OrganizationsListView
        /// </summary>
        private void OrganizationsListView_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The menu is built from scratch on every right-button release. An empty list, or a
            // release with nothing selected, shows no menu.
            ListView lv = (ListView)sender;
            if (lv.Items.Count == 0)
            {
                return;
            }
            // Cast and the later Select calls are deferred over the live SelectedItems list. The
            // click handlers enumerate them when clicked, so they act on the selection as it is at
            // that moment.
            IEnumerable<OrganizationProcessClass> selecteditems = lv.SelectedItems.Cast<OrganizationProcessClass>();
            if (selecteditems == null || selecteditems.Count() == 0)
            {
                return;
            }

            ContextMenu ColumnHeaderContextMenu = new ContextMenu();

            MenuItem copynameofbase = new MenuItem();
            copynameofbase.Header = "Копировать наименование базы";

            // Short names are joined one per line when clicked. A null name contributes an empty
            // line, because string.Join treats null elements as empty strings.
            IEnumerable<string> names = selecteditems.Select(x => x.Organization.ShortName);
            if (names != null && names.Count() > 0)
            {
                copynameofbase.Click += delegate (object Sender, RoutedEventArgs E)
                {
                    try
                    {
                        // Clipboard access can fail, for example when another process holds the
                        // clipboard open. The error is shown in a dialog instead of escaping the
                        // event handler.
                        Clipboard.SetText(string.Join("\n", names));
                    }
                    catch (Exception ex)
                    {
                        DispatcherControls.ShowMyDialog("Ошибка\n" + ex.Message, MyDialogWindow.TypeMyDialog.OK);
                    }
                };
                ColumnHeaderContextMenu.Items.Add(copynameofbase);
            }

            MenuItem copylinkbgu = new MenuItem();
            copylinkbgu.Header = "Копировать ссылку базы БГУ";

            // Same pattern as the names item: the BGU links of all selected rows, one per line.
            IEnumerable<string> linksbgu = selecteditems.Select(x => x.Organization.LinkBGUBase);
            if (linksbgu != null && linksbgu.Count() > 0)
            {
                copylinkbgu.Click += delegate (object Sender, RoutedEventArgs E)
                {
                    try
                    {
                        Clipboard.SetText(string.Join("\n", linksbgu));
                    }
                    catch (Exception ex)
                    {
                        DispatcherControls.ShowMyDialog("Ошибка\n" + ex.Message, MyDialogWindow.TypeMyDialog.OK);
                    }
                };
                ColumnHeaderContextMenu.Items.Add(copylinkbgu);
            }

            MenuItem copylinkzkgu = new MenuItem();
            copylinkzkgu.Header = "Копировать ссылку базы ЗКГУ";

            // Same pattern for the ZKGU links of all selected rows.
            IEnumerable<string> linkszkgu = selecteditems.Select(x => x.Organization.LinkZKGUBase);
            if (linkszkgu != null && linkszkgu.Count() > 0)
            {
                copylinkzkgu.Click += delegate (object Sender, RoutedEventArgs E)
                {
                    try
                    {
                        Clipboard.SetText(string.Join("\n", linkszkgu));
                    }
                    catch (Exception ex)
                    {
                        DispatcherControls.ShowMyDialog("Ошибка\n" + ex.Message, MyDialogWindow.TypeMyDialog.OK);
                    }
                };
                ColumnHeaderContextMenu.Items.Add(copylinkzkgu);
            }

            // Submenu tree: browser choice (Internet Explorer or default), then login mode (with
            // credentials or by certificate), then base (BGU or ZKGU). Each leaf maps to one
            // combination of StartBaseInBrowser's two flags.
            MenuItem LaunchBaseInBrowser = new MenuItem()
            {
                Header = "Запустить базу(ы) в браузере"
            };

            MenuItem InInternetExplorerBrowser = new MenuItem()
            {
                Header = "Internet Explorer"
            };

            MenuItem InInternetExplorerBrowserWithCredentials = new MenuItem()
            {
                Header = "С учетными данными"
            };

            MenuItem InInternetExplorerBGUWithCredentials = new MenuItem()
            {
                Header = "База БГУ"
            };
            // Internet Explorer with credentials, BGU: WithCredentials true and InIE true, applied
            // to every selected row in turn.
            InInternetExplorerBGUWithCredentials.Click += delegate (object Sender, RoutedEventArgs E)
            {
                foreach (OrganizationProcessClass item in selecteditems)
                {
                    StartBaseInBrowser(item.Organization.LinkBGUBase, true, true);
                }
            };
            InInternetExplorerBrowserWithCredentials.Items.Add(InInternetExplorerBGUWithCredentials);

            MenuItem InInternetExplorerZKGUWithCredentials = new MenuItem()
            {
                Header = "База ЗКГУ"
            };
            // Internet Explorer with credentials, ZKGU: the same flags applied to the ZKGU link.
            InInternetExplorerZKGUWithCredentials.Click += delegate (object Sender, RoutedEventArgs E)
            {
                foreach (OrganizationProcessClass item in selecteditems)
                {
                    StartBaseInBrowser(item.Organization.LinkZKGUBase, true, true);
                }
            };
            InInternetExplorerBrowserWithCredentials.Items.Add(InInternetExplorerZKGUWithCredentials);

            InInternetExplorerBrowser.Items.Add(InInternetExplorerBrowserWithCredentials);

            MenuItem InInternetExplorerCertificate = new MenuItem()
            {
                Header = "По сертификату"
            };

            MenuItem InInternetExplorerBGUCertificate = new MenuItem()
            {
                Header = "База БГУ"
            };
            // By certificate means WithCredentials false, so the link opens without the credential
            // suffix, in Internet Explorer.
            InInternetExplorerBGUCertificate.Click += delegate (object Sender, RoutedEventArgs E)
            {
                foreach (OrganizationProcessClass item in selecteditems)
                {
                    StartBaseInBrowser(item.Organization.LinkBGUBase, false, true);
                }
            };
            InInternetExplorerCertificate.Items.Add(InInternetExplorerBGUCertificate);

            MenuItem InInternetExplorerZKGUCertificate = new MenuItem()
            {
                Header = "База ЗКГУ"
            };
            // Certificate mode in Internet Explorer for the ZKGU link.
            InInternetExplorerZKGUCertificate.Click += delegate (object Sender, RoutedEventArgs E)
            {
                foreach (OrganizationProcessClass item in selecteditems)
                {
                    StartBaseInBrowser(item.Organization.LinkZKGUBase, false, true);
                }
            };
            InInternetExplorerCertificate.Items.Add(InInternetExplorerZKGUCertificate);

            InInternetExplorerBrowser.Items.Add(InInternetExplorerCertificate);

            MenuItem DefBrowser = new MenuItem()
            {
                Header = "Браузер используемый по умолчанию"
            };

            MenuItem InDefBrowserWithCredentials = new MenuItem()
            {
                Header = "С учетными данными"
            };

            MenuItem InDefBrowserBGUWithCredentials = new MenuItem()
            {
                Header = "База БГУ"
            };
            // Default browser with credentials: WithCredentials true and InIE false, so the
            // suffixed link goes to Process.Start without naming a browser.
            InDefBrowserBGUWithCredentials.Click += delegate (object Sender, RoutedEventArgs E)
            {
                foreach (OrganizationProcessClass item in selecteditems)
                {
                    StartBaseInBrowser(item.Organization.LinkBGUBase, true, false);
                }
            };
            InDefBrowserWithCredentials.Items.Add(InDefBrowserBGUWithCredentials);

            MenuItem InDefBrowserZKGUWithCredentials = new MenuItem()
            {
                Header = "База ЗКГУ"
            };
            // Default browser with credentials, ZKGU link.
            InDefBrowserZKGUWithCredentials.Click += delegate (object Sender, RoutedEventArgs E)
            {
                foreach (OrganizationProcessClass item in selecteditems)
                {
                    StartBaseInBrowser(item.Organization.LinkZKGUBase, true, false);
                }
            };
            InDefBrowserWithCredentials.Items.Add(InDefBrowserZKGUWithCredentials);

            DefBrowser.Items.Add(InDefBrowserWithCredentials);

            MenuItem InDefBrowserCertificate = new MenuItem()
            {
                Header = "По сертификату"
            };

            MenuItem InDefBrowserBGUCertificate = new MenuItem()
            {
                Header = "База БГУ"
            };
            // Default browser, certificate mode, BGU: neither flag is set, so the bare link is
            // opened.
            InDefBrowserBGUCertificate.Click += delegate (object Sender, RoutedEventArgs E)
            {
                foreach (OrganizationProcessClass item in selecteditems)
                {
                    StartBaseInBrowser(item.Organization.LinkBGUBase, false, false);
                }
            };
            InDefBrowserCertificate.Items.Add(InDefBrowserBGUCertificate);

            MenuItem InDefBrowserZKGUCertificate = new MenuItem()
            {
                Header = "База ЗКГУ"
            };
            // Default browser, certificate mode, ZKGU link.
            InDefBrowserZKGUCertificate.Click += delegate (object Sender, RoutedEventArgs E)
            {
                foreach (OrganizationProcessClass item in selecteditems)
                {
                    StartBaseInBrowser(item.Organization.LinkZKGUBase, false, false);
                }
            };
            InDefBrowserCertificate.Items.Add(InDefBrowserZKGUCertificate);

            DefBrowser.Items.Add(InDefBrowserCertificate);

            LaunchBaseInBrowser.Items.Add(InInternetExplorerBrowser);
            LaunchBaseInBrowser.Items.Add(DefBrowser);

            ColumnHeaderContextMenu.Items.Add(LaunchBaseInBrowser);

            // The menu is not attached to the list view's ContextMenu property. It is only opened
            // here, so a new instance appears on each right click.
            ColumnHeaderContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The button's Tag chooses the scope. "OnlyFavorite" processes every row in the list, then
        /// keeps only favourites. "OnlySelected" processes just the selected rows. Any other Tag
        /// does nothing.
        /// </summary>
        private void GetStatusOfBasesButton_Click(object sender, RoutedEventArgs e)
        {
            string cmd = (sender as Button).Tag as string;
            switch (cmd)
            {
                case "OnlyFavorite":
                    OrganizationsProcessCommand(sender, true);
                    break;
                case "OnlySelected":
                    OrganizationsProcessCommand(sender, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Always works on the selected rows, with no favourites-only scope.
        /// </summary>
        private void OrganizationsProcessCommandButton_Click(object sender, RoutedEventArgs e)
        {
            OrganizationsProcessCommand(sender, false);
        }

        /// <summary>
        /// Builds the list of rows to act on and reads the command from CommandParameter, asking
        /// non-specialists to confirm before turning the status model off. For each row it then
        /// queues the work onto the UI dispatcher. Parallel.ForEach receives the async lambda as an
        /// async void delegate and returns once each body reaches its first await. The final
        /// btn.IsEnabled = true therefore runs before the queued operations finish. Each case
        /// disables and re-enables its own controls.
        /// </summary>
        private void OrganizationsProcessCommand(object sender, bool IsForFavorite)
        {
            Button btn = (Button)sender;
            // The filter state is captured once, so every row in this run is judged against the
            // checkbox value at click time.
            bool? ShowOnlyFavorite = ShowOnlyFavoriteCheckBox.IsChecked;

            btn.IsEnabled = false;

            List<OrganizationProcessClass> SelectedOrganizations = new List<OrganizationProcessClass>();
            if (IsForFavorite)
            {
                // Favourite scope starts from every row in ItemsSource. Rows that are not
                // favourites are skipped one by one inside the loop.
                SelectedOrganizations = OrganizationsListView.ItemsSource.Cast<OrganizationProcessClass>().ToList();
            }
            else
            {
                SelectedOrganizations = OrganizationsListView.SelectedItems.Cast<OrganizationProcessClass>().ToList();
            }
            string cmd = btn.CommandParameter as string;

            // Only non-specialists get this prompt, and only for the two commands that switch the
            // status model off. Any answer other than NO lets the command continue.
            if (!MySettings.Settings.IsSpecialist)
            {
                if (cmd == "BGU_SM_FALSE" || cmd == "ZKGU_SM_FALSE")
                {
                    if (DispatcherControls.ShowMyDialog("Отключение статусной модели.\nПродолжить?", MyDialogWindow.TypeMyDialog.YESNO) == MyDialogWindow.TypeAnswerMyDialog.NO)
                    {
                        btn.IsEnabled = true;
                        return;
                    }
                }
            }
            
            // An empty selection queues nothing, and the button is re-enabled straight away.
            if (SelectedOrganizations != null && SelectedOrganizations.Count > 0)
            {
                Parallel.ForEach(SelectedOrganizations, async (org) =>
                {
                    // Starts as Success and is overwritten only by a failed Auth. In the read-all
                    // case, where two bases are queried, the later failure wins. Example: BGU
                    // fails and ZKGU succeeds, so the status shows the BGU code.
                    OneC.AuthReturnCode result_status = OneC.AuthReturnCode.Success;

                    // In favourite scope, rows not marked favourite are skipped. Returning here
                    // only ends this row's body.
                    if (IsForFavorite && !org.Organization.IsFavorite)
                    {
                        return;
                    }

                    // The favourites-only checkbox adds the same filter to either scope. This lets
                    // selected rows that are not favourites drop out as well.
                    if (ShowOnlyFavorite == true && !org.Organization.IsFavorite)
                    {
                        return;
                    }

                    // All UI writes and OneC calls for this row run on the dispatcher thread, so
                    // controls and bound properties are changed only from the UI thread.
                    await Dispatcher.BeginInvoke(new Action(async () =>
                    { 

                        // IsWaiting brackets the whole switch. It is cleared once the chosen case
                        // finishes, whether or not Auth succeeded.
                        org.IsWaiting = true;

                        switch (cmd)
                        {
                            // Each case uses the same sequence. It disables the related controls,
                            // opens a new OneC session on the row's link, and on successful Auth
                            // stores the value returned by the setter into the row's flag, then
                            // logs out. On failed Auth it keeps the code for the status text. The
                            // controls are re-enabled when this row finishes, even if other rows
                            // are still running.
                            case "BGU_SM_TRUE":
                                {
                                    BGU_SM_TRUE_Button.IsEnabled = false;
                                    BGU_SM_FALSE_Button.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkBGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        org.SM_BGU = await onec.SetStateWriteMode(true); //Включить статусную модель
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    BGU_SM_TRUE_Button.IsEnabled = true;
                                    BGU_SM_FALSE_Button.IsEnabled = true;
                                    break;
                                }
                            case "BGU_SM_FALSE":
                                {
                                    BGU_SM_TRUE_Button.IsEnabled = false;
                                    BGU_SM_FALSE_Button.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkBGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        // Stores what SetStateWriteMode returns, so the row shows
                                        // the state after the change rather than the requested
                                        // value.
                                        org.SM_BGU = await onec.SetStateWriteMode(false); //Выключить статусную модель
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    BGU_SM_TRUE_Button.IsEnabled = true;
                                    BGU_SM_FALSE_Button.IsEnabled = true;
                                    break;
                                }
                            case "ZKGU_SM_TRUE":
                                {
                                    // Without ZKGU access in the settings, the case does nothing.
                                    // result_status stays Success, so the row shows no error.
                                    if (!MySettings.Settings.IsHaveAccesToZKGUBases)
                                    {
                                        break;
                                    }
                                    ZKGU_SM_TRUE_Button.IsEnabled = false;
                                    ZKGU_SM_FALSE_Button.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkZKGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        org.SM_ZKGU = await onec.SetStateWriteMode(true); //Включить статусную модель
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    ZKGU_SM_TRUE_Button.IsEnabled = true;
                                    ZKGU_SM_FALSE_Button.IsEnabled = true;
                                    break;
                                }
                            case "ZKGU_SM_FALSE":
                                {
                                    if (!MySettings.Settings.IsHaveAccesToZKGUBases)
                                    {
                                        break;
                                    }
                                    ZKGU_SM_TRUE_Button.IsEnabled = false;
                                    ZKGU_SM_FALSE_Button.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkZKGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        org.SM_ZKGU = await onec.SetStateWriteMode(false); //Выключить статусную модель
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    ZKGU_SM_TRUE_Button.IsEnabled = true;
                                    ZKGU_SM_FALSE_Button.IsEnabled = true;
                                    break;
                                }
                            case "CP_FALSE":
                                {
                                    // CP, QA and GSMA changes are specialist-only. For anyone else
                                    // the case leaves the row untouched and shows no error.
                                    if (!MySettings.Settings.IsSpecialist)
                                    {
                                        break;
                                    }
                                    CPBorder.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkBGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        org.CP = await onec.SetAccountingParameters(false, OneC.ParameterType.CentralizedPowers); //Выключить учет по CP
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    CPBorder.IsEnabled = true;
                                    break;
                                }
                            case "CP_TRUE":
                                {
                                    if (!MySettings.Settings.IsSpecialist)
                                    {
                                        break;
                                    }
                                    CPBorder.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkBGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        // Enabling CP first switches the BGU status model on and
                                        // records it, then enables CP. CP_FALSE leaves the status
                                        // model as it is.
                                        org.SM_BGU = await onec.SetStateWriteMode(true); //Включить статусную модель
                                        org.CP = await onec.SetAccountingParameters(true, OneC.ParameterType.CentralizedPowers); //Включить учет по CP
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    CPBorder.IsEnabled = true;
                                    break;
                                }
                            case "QA_FALSE":
                                {
                                    if (!MySettings.Settings.IsSpecialist)
                                    {
                                        break;
                                    }
                                    QABorder.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkBGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        // QA and GSMA follow the CP pattern: one parameter set on
                                        // the BGU base, with its returned value kept on the row.
                                        org.QA = await onec.SetAccountingParameters(false, OneC.ParameterType.QuantitativeAccounting); //Выключить внебалансовый учет
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    QABorder.IsEnabled = true;
                                    break;
                                }
                            case "QA_TRUE":
                                {
                                    if (!MySettings.Settings.IsSpecialist)
                                    {
                                        break;
                                    }
                                    QABorder.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkBGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        org.QA = await onec.SetAccountingParameters(true, OneC.ParameterType.QuantitativeAccounting); //Включить внебалансовый учет
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    QABorder.IsEnabled = true;
                                    break;
                                }
                            case "GSMA_FALSE":
                                {
                                    if (!MySettings.Settings.IsSpecialist)
                                    {
                                        break;
                                    }
                                    GSMABorder.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkBGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        org.GSMA = await onec.SetAccountingParameters(false, OneC.ParameterType.GSMAccounting); //Выключить ведение учета ГСМ
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    GSMABorder.IsEnabled = true;
                                    break;
                                }
                            case "GSMA_TRUE":
                                {
                                    if (!MySettings.Settings.IsSpecialist)
                                    {
                                        break;
                                    }
                                    GSMABorder.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkBGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        org.GSMA = await onec.SetAccountingParameters(true, OneC.ParameterType.GSMAccounting); //Включить ведение учета ГСМ
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }
                                    GSMABorder.IsEnabled = true;
                                    break;
                                }
                            // Read-only refresh. It reads the BGU write mode, plus the three
                            // accounting parameters for specialists only. Then, if ZKGU access is
                            // allowed, it opens a second session to read the ZKGU write mode.
                            case "FORFAVORITEORSELECTED":
                                {
                                    btn.IsEnabled = false;
                                    OneC onec = new OneC();
                                    OneC.AuthReturnCode result = await onec.Auth(org.Organization.LinkBGUBase);
                                    if (result == OneC.AuthReturnCode.Success)
                                    {
                                        org.SM_BGU = await onec.GetWriteModeStatus();
                                        if (MySettings.Settings.IsSpecialist)
                                        {
                                            org.CP = await onec.GetAccountingParameters(OneC.ParameterType.CentralizedPowers);
                                            org.QA = await onec.GetAccountingParameters(OneC.ParameterType.QuantitativeAccounting);
                                            org.GSMA = await onec.GetAccountingParameters(OneC.ParameterType.GSMAccounting);
                                        }
                                        await onec.Logout();
                                    }
                                    else
                                    {
                                        result_status = result;
                                    }

                                    // The ZKGU query runs even when the BGU Auth failed. The two
                                    // bases are independent sessions.
                                    if (MySettings.Settings.IsHaveAccesToZKGUBases)
                                    {
                                        onec = new OneC();
                                        result = await onec.Auth(org.Organization.LinkZKGUBase);
                                        if (result == OneC.AuthReturnCode.Success)
                                        {
                                            org.SM_ZKGU = await onec.GetWriteModeStatus();
                                            await onec.Logout();
                                        }
                                        else
                                        {
                                            result_status = result;
                                        }
                                    }
                                    btn.IsEnabled = true;
                                    break;
                                }
                            default:
                                break;
                        }

                        org.IsWaiting = false;

                        // A failed Auth shows the numeric code and the enum name, for example "Код
                        // ошибки: 5 (Name)" for a member whose value is 5. The text is cleared
                        // after 10 seconds. The delay is awaited, so the dispatcher stays free
                        // meanwhile.
                        if (result_status != OneC.AuthReturnCode.Success)
                        {
                            org.Status = string.Format("Код ошибки: {0} ({1})", ((int)result_status).ToString(), result_status.ToString());
                            await Task.Delay(10000);
                            org.Status = null;
                        }

                    }));
                });
            }

            btn.IsEnabled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The label shows the login of the first active account, but only when credential mode
            // is on and at least one account exists. In every other case it falls through to the
            // certificate label.
            if (MySettings.Settings.WorkOn1CWithCredentials && MySettings.Settings.Credentials_1C_Collection != null && MySettings.Settings.Credentials_1C_Collection.Count() > 0)
            {
                var ls = MySettings.Settings.Credentials_1C_Collection.Where(x => x.IsActive);
                if (ls != null && ls.Count() > 0)
                {
                    string LoginOf1C = ls.First().Login_1C;
                    ControlProcessOneCTextBlock.Text = $"({LoginOf1C})";
                    return;
                }
            }
            ControlProcessOneCTextBlock.Text = "(Сертификат)";
        }

        /// <summary>
        /// Запустить базу в выбранном браузере
        /// </summary>
        private void StartBaseInBrowser(string link, bool WithCredentials, bool InIE)
        {
            try
            {
                if (WithCredentials)
                {
                    link += "/ru_RU/?&oida-";
                }
                if (InIE)
                {
                    // Internet Explorer is started by process name with the link as its argument.
                    Process.Start("iexplore", link);
                }
                else
                {
                    // A bare URL is handed to Process.Start, so the system's registered handler
                    // for the address opens it.
                    Process.Start(link);
                }
            }
            catch (Exception ex)
            {
                // Unlike LaunchBase, the dialog shows the full exception text, including the stack
                // trace.
                DispatcherControls.ShowMyDialog(ex.ToString(), MyDialogWindow.TypeMyDialog.OK);
            }
        }

    }
}
