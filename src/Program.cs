/*
 * Starts the WPF app by hand. It first ends every other process with this process's name, then
 * creates the Application and MainWindow and runs them, showing any escaping exception in a
 * message box.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace WorldClock
{
    public static class Program
    {
        // Terminates any previous instance before starting the window.
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Kill previous instances of this program automatically
                int currentPid = Environment.ProcessId;
                // Processes match by name only; the current one is skipped by its id.
                foreach (var proc in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
                {
                    if (proc.Id != currentPid)
                    {
                        try
                        {
                            proc.Kill();
                            // Waits up to one second for each process to exit. Errors for a single
                            // process are swallowed, so the loop and start-up go on.
                            proc.WaitForExit(1000);
                        }
                        catch { /* Ignore termination errors */ }
                    }
                }
            }
            catch { /* Fallback if processes api fails */ }

            try
            {
                var app = new Application();
                var window = new MainWindow();
                app.Run(window);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "World Clock Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
