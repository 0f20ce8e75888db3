/*
 * Starts the application: the constructor allows one running copy per user name through a named
 * mutex, loads saved settings and runs a local access check, ending the process if either check
 * fails. Startup waits for the update check before it creates and shows the main window. Unhandled
 * dispatcher exceptions are logged and shown in a dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Threading;

namespace Umbar_3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// /Запуск только 1 копии(проверка через MUTEX)
        /// </summary>
        private static string Guid = "{DEE79178-25BB-4C40-82EB-BAF4AD02AA71}";
        private static string User = Environment.UserName;
        /// <summary>
        /// The name joins the fixed identifier with the current user name, so copies started under
        /// different user names do not block each other.
        /// </summary>
        private static readonly Mutex Mutex = new Mutex(true, "{" + Guid + "} - " + User);

        public App()
        {
            // WaitOne with a zero timeout does not wait; it returns false at once when another
            // process already owns the mutex.
            if (!Mutex.WaitOne(TimeSpan.Zero, true))//разрешаем только одну копию
            {
                Classes.DispatcherControls.ShowMyDialog($"{System.Reflection.Assembly.GetEntryAssembly().GetName().Name} уже запущен.\nРазрешен запуск только одной копии приложения.",
                    Umbar_3.Windows.MyDialogWindow.TypeMyDialog.OK);
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                MySettings.Load();
                if (!Classes.Security.VerifyLocal())
                {
                    Classes.DispatcherControls.ShowMyDialog($"Безопастность {System.Reflection.Assembly.GetEntryAssembly().GetName().Name}" +
                        $"\nНет доступа\nЕсли доступ пропал - сообщие, тому кто устанавливал приложение.",
                        Umbar_3.Windows.MyDialogWindow.TypeMyDialog.OK);
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Classes.Logger.Write(Classes.Logger.TypeLogs.Organizations, e.Exception.ToString());

            Classes.DispatcherControls.ShowMyDialog($"Необработанное исключение\n{e.Exception.ToString()}",
                Umbar_3.Windows.MyDialogWindow.TypeMyDialog.OK);

        }
                
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            await Classes.Updater.CheckUpdates();

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
