/*
 * Lets only one copy run per user: a named mutex built from the assembly's configuration string
 * and the user name is checked at startup, and dispatcher exceptions go to
 * DispatcherControls.UnhandledException.
 */
using Umbar_2.classes;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Umbar_2
{
    public partial class App : Application
    {
        private static string Guid = (Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyConfigurationAttribute)) as AssemblyConfigurationAttribute).Configuration;
        private static string User = Environment.UserName;
        /// <summary>
        /// Static, so it exists before the constructor runs; if another process already holds this
        /// name, this instance does not get ownership.
        /// </summary>
        private static readonly Mutex Mutex = new Mutex(true, "{" + Guid + "} - " + User);

        public App()
        {
            // A zero timeout means no waiting: failure shows a modal notice, then kills this
            // process.
            if (!Mutex.WaitOne(TimeSpan.Zero, true))
            {
                NotifyWindow.ShowNotify(Assembly.GetEntryAssembly().GetName().Name + " уже запущен", "Разрешен запуск только одной копии приложения.", NotifyWindow.ImagesShowDialog.Standart);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            DispatcherControls.UnhandledException(e);
        }
    }
}
