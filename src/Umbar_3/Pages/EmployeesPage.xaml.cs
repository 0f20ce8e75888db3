/*
 * Shows the employee list and marks employees whose IsBirthDay flag is set. The constructor reads
 * the stored collection before binding it, so the grid has data when the page first appears. One
 * button refreshes the list through Employees.UpdateEmployees and rebinds the grid only when that
 * call succeeds. Another button writes the collection back with SaveCollection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Umbar_3.Classes;
using Umbar_3.Windows;

namespace Umbar_3.Pages
{
    public partial class EmployeesPage : Page
    {
        public EmployeesPage()
        {
            InitializeComponent();
            Classes.Employees.ReadCollection();

            EmployeesListViewGrid.DataContext = Employees.EmployeesCollection;
        }
        #region -=ГЛАВНОЕ МЕНЮ=-
        /// <summary>
        /// The button stays disabled and its progress bar runs while the update is in progress, so
        /// a second click cannot start another update. The count label is hidden during the update
        /// and shown again whether or not the update succeeds.
        /// </summary>
        private async void GetEmployeesFromCloudButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            ProgressBar pb = btn.FindName("pb") as ProgressBar;
            Label label = btn.FindName("CountEmployeesLabel") as Label;

            btn.IsEnabled = false;
            DispatcherControls.SetStateProgressBar(pb, true, true);

            label.Visibility = Visibility.Collapsed;            

            if (await Classes.Employees.UpdateEmployees())
            {
                Console.WriteLine("Employees updated completed.");
                // Assigning the DataContext again makes the grid read
                // Employees.EmployeesCollection after the update has finished.
                EmployeesListViewGrid.DataContext = Employees.EmployeesCollection;
            }
            else
            {
                DispatcherControls.ShowMyDialog("Список сотрудников не был обновлен");
                Console.WriteLine("Employees NOT updated.");
            }


            DispatcherControls.SetStateProgressBar(pb, false, true);
            label.Visibility = Visibility.Visible;

            btn.IsEnabled = true;
        }
        private async void SaveCollectionButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            btn.IsEnabled = false;
            // Awaiting the delay yields to the dispatcher, so the disabled button can be drawn
            // before the save runs on the UI thread.
            await System.Threading.Tasks.Task.Delay(100);
            Employees.SaveCollection();
            btn.IsEnabled = true;
        }
        #endregion
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (Employees.EmployeesCollection != null)
            {
                // The birthday grid gets a DataContext only when at least one employee matches.
                // With no match, or with a null collection, the grid keeps whatever it had before.
                var col = Employees.EmployeesCollection.Where(x => x.IsBirthDay == true);
                if (col != null)
                {
                    if (col.Count() > 0)
                    {
                        WhoBirthDayICGrid.DataContext = col;
                    }
                }
            }
        }
    }
}
