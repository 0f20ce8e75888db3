/*
 * Lists each organization from the organizations file with its two 1C database links, and lets the
 * user read or switch the write mode ("Статусная модель") of each database. Every row's button and
 * checkboxes carry the row model as DataContext and the row Grid as Tag, and the handlers find the
 * status label, progress bar and checkboxes in that Grid by name. Each operation opens a new
 * classes.OneC session and calls Auth, then a read or set call, then Logout. The row background is
 * BlanchedAlmond when the statuses are current and Orange after a change, and the analyze button
 * refreshes all rows by raising Click on their buttons.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static System.Net.WebRequestMethods;
using HtmlAgilityPack;

namespace Umbar_2
{
    /// <summary>
    /// Логика взаимодействия для ProcessWithOneCWindow.xaml
    /// </summary>
    public partial class ProcessWithOneCWindow : Window
    {
        public class BaseProcessOrgnanizationWriteModeClass
        {
            public string name { get; set; }
            public string link_bgu { get; set; }
            public string link_zkgu { get; set; }
            public bool? WriteMode_BGU { get; set; }
            public bool? WriteMode_ZKGU { get; set; }
        }

        /// <summary>
        /// Bound as the ItemsSource of BaseOrgListView, so each entry becomes one row.
        /// </summary>
        ObservableCollection<BaseProcessOrgnanizationWriteModeClass> list = new ObservableCollection<BaseProcessOrgnanizationWriteModeClass>();
        Brush UpdatedStatusBrush = Brushes.BlanchedAlmond;
        Brush ChangedStatusBrush = Brushes.Orange;

        /// <summary>
        /// The organization list is loaded from file first, then each entry in Организации is
        /// copied into a row before the list is bound.
        /// </summary>
        public ProcessWithOneCWindow()
        {
            InitializeComponent();
            classes.Organizations.ЗаполнитьСписокИзФайла();

            foreach (var item in classes.Organizations.Организации)
            {
                list.Add(new BaseProcessOrgnanizationWriteModeClass()
                {
                    name = item.Организация,
                    link_bgu = item.Href_bgu,
                    link_zkgu = item.Href_zkgu
                });
            }

            BaseOrgListView.ItemsSource = list;
        }

        private void DoAnalyzeButton_Click(object sender, RoutedEventArgs e)
        {
            Button bTemp = (Button)sender;
            // The Click handlers raised below are async void, so each returns at its first await.
            // This button is therefore re-enabled while the refreshes are still running.
            bTemp.IsEnabled = false;

            ClickAllButton(BaseOrgListView);

            bTemp.IsEnabled = true;
        }

        /// <summary>
        /// Walks the visual tree depth first and raises Click on each Button it meets, without
        /// descending into that Button. CheckBox derives from ToggleButton rather than Button, so
        /// the write-mode checkboxes are not toggled.
        /// </summary>
        private Button ClickAllButton(DependencyObject obj)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject b = VisualTreeHelper.GetChild(obj, i);
                if (b != null && b is Button)
                {
                    (b as Button).RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    continue;
                }
                // The recursive call is what descends into non-button children, such as list items
                // and their templates.
                if (ClickAllButton(b)!= null)
                    (b as Button).RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            return null;
        }

        /// <summary>
        /// Runs after a write-mode checkbox is clicked, so IsChecked already holds the state the
        /// user asked for. CommandParameter "bgu" or "zkgu" picks which link to use.
        /// </summary>
        private async void ChangeStateWriteMode_Click(object sender, RoutedEventArgs e)
        {
            CheckBox aTemp = (CheckBox)sender;

            Grid gridTemp = aTemp.Tag as Grid;
            (gridTemp.FindName("statuslabel") as Label).Content = null;
            CheckBox BGU_CheckBox = gridTemp.FindName("bgucheckbox") as CheckBox;
            CheckBox ZKGU_CheckBox = gridTemp.FindName("zkgucheckbox") as CheckBox;


            // The row stays disabled, blocking further clicks, until the end of the handler,
            // including the three-second status display.
            gridTemp.IsEnabled = false;
            (gridTemp.FindName("pb") as ProgressBar).Visibility = Visibility.Visible;

            BaseProcessOrgnanizationWriteModeClass dc = aTemp.DataContext as BaseProcessOrgnanizationWriteModeClass;
            switch (aTemp.CommandParameter as string)
            {
                case "bgu":
                    {
                        bool? boolTemp = null;
                        // If the chosen database has no link, the case does nothing: the checkbox
                        // keeps its new state and no label appears.
                        if (!string.IsNullOrEmpty(dc.link_bgu))
                        {
                            classes.OneC oneC = new classes.OneC();
                            if (await oneC.Auth(dc.link_bgu))
                            {
                                // The server's answer, not the requested state, is written to the
                                // checkbox; null means the change failed.
                                boolTemp = await oneC.SetStateWriteMode(aTemp.IsChecked.Value);
                                if (boolTemp != null)
                                {
                                    BGU_CheckBox.IsEnabled = true;
                                    BGU_CheckBox.IsChecked = boolTemp;
                                }
                                // Logout runs only after a successful Auth, whether the set call
                                // succeeded or failed.
                                await oneC.Logout();
                            }

                            if (boolTemp != null)
                            {
                                (gridTemp.FindName("statuslabel") as Label).Content = "БГУ: Статусная модель " + (boolTemp.Value ? "ВКЛЮЧЕНА" : "ОТКЛЮЧЕНА");
                                gridTemp.Background = ChangedStatusBrush;
                            }
                            else
                            {
                                // Nothing was changed, so the box goes back to its state before the click.
                                aTemp.IsChecked = !aTemp.IsChecked;
                                (gridTemp.FindName("statuslabel") as Label).Content = "Ошибка!";
                            }

                            // The label is cleared after three seconds, while the row is still
                            // disabled.
                            await Task.Delay(3000);
                            (gridTemp.FindName("statuslabel") as Label).Content = null;
                        }
                    }
                    break;
                case "zkgu":
                    {
                        bool? boolTemp = null;
                        // Follows the same steps as the "bgu" case, using the ZKGU link and
                        // checkbox.
                        if (!string.IsNullOrEmpty(dc.link_zkgu))
                        {
                            classes.OneC oneC = new classes.OneC();
                            if (await oneC.Auth(dc.link_zkgu))
                            {
                                boolTemp = await oneC.SetStateWriteMode(aTemp.IsChecked.Value);
                                if (boolTemp != null)
                                {
                                    ZKGU_CheckBox.IsEnabled = true;
                                    ZKGU_CheckBox.IsChecked = boolTemp;
                                }
                                await oneC.Logout();
                            }

                            if (boolTemp != null)
                            {
                                (gridTemp.FindName("statuslabel") as Label).Content = "ЗКГУ: Статусная модель " + (boolTemp.Value ? "ВКЛЮЧЕНА" : "ОТКЛЮЧЕНА");
                                gridTemp.Background = ChangedStatusBrush;
                            }
                            else
                            {
                                aTemp.IsChecked = !aTemp.IsChecked;
                                (gridTemp.FindName("statuslabel") as Label).Content = "Ошибка!";
                            }

                            await Task.Delay(3000);
                            (gridTemp.FindName("statuslabel") as Label).Content = null;

                        }
                    }
                    break;
                default:
                    break;
            }

            (gridTemp.FindName("pb") as ProgressBar).Visibility = Visibility.Hidden;

            // This overrides the background set in either case, because the row counts as current
            // only when both boxes are checked. For example, BGU on and ZKGU off gives Orange,
            // even right after a successful change.
            if ((BGU_CheckBox.IsChecked == true) && (ZKGU_CheckBox.IsChecked == true))
                gridTemp.Background = UpdatedStatusBrush;
            else
                gridTemp.Background = ChangedStatusBrush;

            gridTemp.IsEnabled = true;
        }

        /// <summary>
        /// Reads both modes in turn. A database with no link is skipped; a failed login or a failed
        /// status read marks an error.
        /// </summary>
        private async void UpdateStateAboutWriteMode_Click(object sender, RoutedEventArgs e)
        {
            Button bTemp = (Button)sender;

            // This is the read-only counterpart of ChangeStateWriteMode_Click: it fetches the
            // current mode of each database without changing it.
            BaseProcessOrgnanizationWriteModeClass dc = bTemp.DataContext as BaseProcessOrgnanizationWriteModeClass;
            Grid gridTemp = bTemp.Tag as Grid;
            (gridTemp.FindName("pb") as ProgressBar).Visibility = Visibility.Visible;
            gridTemp.IsEnabled = false;
            (gridTemp.FindName("statuslabel") as Label).Content = null;

            // Collects failures from both databases, so a BGU failure does not stop the ZKGU read.
            bool iserror = false;

            if (!string.IsNullOrEmpty(dc.link_bgu))
            {
                // Each database gets its own OneC object and session.
                classes.OneC oneC = new classes.OneC();
                if (await oneC.Auth(dc.link_bgu))
                {
                    bool? boolTemp;
                    boolTemp = await oneC.GetWriteModeStatus();
                    if (boolTemp != null)
                    {
                        // The checkbox is enabled and set only from a status the server returned;
                        // on failure it keeps its previous state.
                        CheckBox cb = gridTemp.FindName("bgucheckbox") as CheckBox;
                        cb.IsEnabled = true;
                        cb.IsChecked = boolTemp;
                    }
                    else
                        iserror = true;

                    await oneC.Logout();
                }
                else
                    iserror = true;
            }

            if (!string.IsNullOrEmpty(dc.link_zkgu))
            {
                classes.OneC oneC = new classes.OneC();
                if (await oneC.Auth(dc.link_zkgu))
                {
                    bool? boolTemp;
                    boolTemp = await oneC.GetWriteModeStatus();
                    if (boolTemp != null)
                    {
                        CheckBox cb = gridTemp.FindName("zkgucheckbox") as CheckBox;
                        cb.IsEnabled = true;
                        cb.IsChecked = boolTemp;
                    }
                    else
                        iserror = true;

                    await oneC.Logout();
                }
                else
                    iserror = true;
            }

            (gridTemp.FindName("pb") as ProgressBar).Visibility = Visibility.Hidden;
            gridTemp.IsEnabled = true;

            // If both links are empty, nothing is read and iserror stays false, so the row still
            // reports "Статусы обновлены". On error, the background keeps its previous color.
            if (!iserror)
            {
                (gridTemp.FindName("statuslabel") as Label).Content = "Статусы обновлены";
                gridTemp.Background = UpdatedStatusBrush;
            }
            else
            {
                (gridTemp.FindName("statuslabel") as Label).Content = "Ошибка!";
            }
            // The grid is already enabled at this point, so the user can start another action
            // before the label is cleared.
            await Task.Delay(3000);
            (gridTemp.FindName("statuslabel") as Label).Content = null;

        }
    }
}
