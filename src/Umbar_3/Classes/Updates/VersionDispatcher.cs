using System;
using System.IO;
using System.Reflection;

namespace Umbar_3.Classes.Updates
{
    /// <summary>
    /// The text of the About page: name, version and build date of the running program.
    /// </summary>
    public static class VersionDispatcher
    {
        public static string GetVersionApplication()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyName name = assembly.GetName();
            DateTime built = File.GetLastWriteTime(assembly.Location);
            return $"{name.Name} {name.Version}\nСборка от {built:dd.MM.yyyy HH:mm}";
        }
    }
}
