/*
 * Hosts the navigation shell. Each left-menu button carries a page name in CommandParameter, which
 * is parsed into TypePages and used to choose the page shown in the Main frame. Pages are created
 * on first use and kept in fields, so going back to a page shows the same instance with its state.
 * The selected button stays disabled until another page is picked. Closing the window only
 * minimizes it. Mouse events over the menu grid switch a shared singleton that shows or hides the
 * menu.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Umbar_3.Pages;

namespace Umbar_3
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Cached pages, null until their button is first clicked; AboutPage is the exception and
        /// is created in the constructor.
        /// </summary>
        CreateRequestPage CreateRequestPage;
        SettingsPage SettingsPage;
        OrganizationsPage OrganizationsPage;
        EmployeesPage EmployeesPage;
        AboutPage AboutPage;
        MyRequestPage MyRequestPage;
        MyNotesPage MyNotesPage;

        /// <summary>
        /// The button currently disabled as the selected one; it is enabled again on the next
        /// click.
        /// </summary>
        Button PreviousSelectedButton;
        /// <summary>
        /// Set on enter and cleared on leave, so a leave handler that resumes after its delay can
        /// see whether the pointer came back.
        /// </summary>
        bool IsMouseEnter = false;

        public MainWindow()
        {
            InitializeComponent();

            Main.Content = AboutPage = new AboutPage();
            PreviousSelectedButton = AboutButton;

        }

        private void SelectPageButton_Click(object sender, RoutedEventArgs e)
        {
            // This runs before the parameter is checked, so a click whose CommandParameter is not
            // a string or not a page name enables the last button again while
            // PreviousSelectedButton stays unchanged.
            if (PreviousSelectedButton != null)
                PreviousSelectedButton.IsEnabled = true;

            var button = (Button)sender;

            if (button.CommandParameter is string str)
            {
                var typePage = str.ReturnTypeEnumPages();
                if (typePage != null)
                {
                    button.IsEnabled = false;

                    PreviousSelectedButton = button;
                    // A numeric string also parses, because Enum.TryParse accepts numbers. A
                    // number with no case here falls to default, so the clicked button stays
                    // disabled and the shown page does not change.
                    switch (typePage)
                    {
                        case TypePages.Settings:
                            if (SettingsPage == null)
                                SettingsPage = new SettingsPage();
                            Main.Content = SettingsPage;
                            break;
                        case TypePages.MyRequest:
                            if (MyRequestPage == null)
                                MyRequestPage = new MyRequestPage();
                            Main.Content = MyRequestPage;
                            break;
                        case TypePages.CreateRequest:
                            if (CreateRequestPage == null)
                                CreateRequestPage = new CreateRequestPage();
                            Main.Content = CreateRequestPage;
                            break;
                        case TypePages.Organizations:
                            if (OrganizationsPage == null)
                                OrganizationsPage = new OrganizationsPage();
                            Main.Content = OrganizationsPage;
                            break;
                        case TypePages.Employees:
                            if (EmployeesPage == null)
                                EmployeesPage = new EmployeesPage();
                            Main.Content = EmployeesPage;
                            break;
                        case TypePages.About:
                            Main.Content = AboutPage;
                            break;
                        case TypePages.MyNotes:
                            if (MyNotesPage == null)
                                MyNotesPage = new MyNotesPage();
                            Main.Content = MyNotesPage;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling the close keeps the process alive and the window is only minimized; in this
        /// code, ExitButton is how the application ends.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            WindowState = WindowState.Minimized;
        }

        private async void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            if (Classes.DispatcherControls.ShowMyDialog("Выйти из приложения?",
                Windows.MyDialogWindow.TypeMyDialog.YESNO) == Windows.MyDialogWindow.TypeAnswerMyDialog.YES)
            {
                // Environment.Exit ends the process with exit code 0, whatever the cancelled close
                // above does.
                Environment.Exit(0);
            }
        }

        private void Main_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only New navigations go through, which is the kind produced by setting Main.Content.
            // Back, Forward and Refresh are cancelled, so the frame journal cannot change the page
            // apart from the menu buttons.
            if(e.NavigationMode != NavigationMode.New)
            {
                e.Cancel = true;
                return;
            }
            e.Cancel = false;
        }

        private void NavigateButtonsGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseEnter = true;
            if (IsCollapsedLeftMenuClass.Instance.IsCollapsedLeftMenu == Visibility.Collapsed)
                IsCollapsedLeftMenuClass.Instance.IsCollapsedLeftMenu = Visibility.Visible;
        }

        private async void NavigateButtonsGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseEnter = false;
            // The wait happens only when the menu value equals the window's own Visibility, which
            // is normally Visible while the window is shown.
            if (IsCollapsedLeftMenuClass.Instance.IsCollapsedLeftMenu == Visibility)
                await Task.Delay(400);
            // Example: the pointer leaves at 0 ms and comes back at 200 ms. IsMouseEnter is true
            // again when this check runs at 400 ms, so the menu stays open.
            if (IsCollapsedLeftMenuClass.Instance.IsCollapsedLeftMenu != Visibility.Collapsed
                    && !IsMouseEnter)
                IsCollapsedLeftMenuClass.Instance.IsCollapsedLeftMenu = Visibility.Collapsed;
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Расширениие, возвращает статус типа enum TypePages по имени страницы(при необходимости добавить страницу в List, типа enum и в switch)
        /// Разрешенные типы страниц:
        ///    Settings
        ///    MyRequest
        ///    CreateRequest
        ///    Organizations
        ///    Employees
        ///    About
        ///    MyNotes
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static TypePages? ReturnTypeEnumPages(this string field)
        {
            // Parsing is case-sensitive; a null, empty or unknown name gives false and the method
            // returns null.
            if (Enum.TryParse(field, out TypePages status))
            {
                return status;
            }
            else
                return null;
        }
    }

    /// <summary>
    /// Класс синглтон(что-то вроде статического класс, 
    /// только принадлежит инстанции, 
    /// рабтает вообщем как и стат класс, не имеет копий)
    /// В данном случае отвечает за видимость левой навигации
    /// </summary>
    public sealed class IsCollapsedLeftMenuClass : System.ComponentModel.INotifyPropertyChanged
    {
        private IsCollapsedLeftMenuClass() { }
        /// <summary>
        /// Created once when the type is initialized. The private constructor prevents any other
        /// instance, so every binding and handler shares this one.
        /// </summary>
        private static readonly IsCollapsedLeftMenuClass instance = new IsCollapsedLeftMenuClass();
        public static IsCollapsedLeftMenuClass Instance { get { return instance; } }

        Visibility _IsCollapsedLeftMenu = Visibility.Collapsed;
        public Visibility IsCollapsedLeftMenu
        {
            get { return _IsCollapsedLeftMenu; }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value again
                // causes no binding update.
                if (value != _IsCollapsedLeftMenu)
                {
                    _IsCollapsedLeftMenu = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
