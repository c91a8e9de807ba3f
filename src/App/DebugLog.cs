using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Resources;

namespace App
{
    // Трассировка в файл во временной папке; включается переменной окружения.
    public static class DebugLog
    {
        /// <summary>
        /// Decided once at type initialisation; changing the variable later has no effect.
        /// </summary>
        static readonly string LogPath = Environment.GetEnvironmentVariable(StringTable.aHt()) == StringTable.Oh() ? Path.Combine(Path.GetTempPath(), StringTable.aHU()) : null;
        static readonly DateTime StartTime = Process.GetCurrentProcess().StartTime;

        public static void Log(string message)
        {
            if (LogPath == null) return;
            // Times are milliseconds since process start; write errors are ignored so logging
            // never breaks the caller.
            try { File.AppendAllText(LogPath, (long)(DateTime.Now - StartTime).TotalMilliseconds + StringTable.dZ() + message + StringTable.GetString327()); }
            catch { }
        }

        public static bool IsEnabled { get { return LogPath != null; } }

        // пишет в журнал создание дескриптора каждого элемента дерева
        public static void TraceControls(Control control, string prefix)
        {
            if (LogPath == null || control == null) return;
            // Only controls already in the tree get the handler; children added later are not
            // traced.
            control.HandleCreated += delegate {
                Log(prefix + StringTable.GetString4909() + control.GetType().Name
                    + (control.Name.Length > 0 ? StringTable.GetString323() + control.Name : StringTable.GetString18())
                    + (control is ComboBox ? StringTable.GetString172() + ((ComboBox)control).Items.Count + StringTable.GetString4910() : StringTable.GetString18()));
            };
            foreach (Control child in control.Controls) TraceControls(child, prefix);
        }
    }
}
