using System;
using System.Windows.Forms;
using Launcher.Installation;
using Launcher.Presentation;

namespace Launcher
{
    internal static class Program
    {
        /// <summary>
        /// /setup runs the wizard, /preview shows it without installing and /preview=N opens it on
        /// page N; any other start opens the launcher's news window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string argument = args.Length > 0 ? args[0] : "";
            if (argument == "/setup")
            {
                Application.Run(new SetupForm(false));
                return;
            }
            if (argument == "/preview" || argument.StartsWith("/preview=", StringComparison.Ordinal))
            {
                SetupForm preview = new(true);
                if (int.TryParse(argument.Substring("/preview".Length).TrimStart('='), out int page)) preview.SelectPreviewStep(page);
                Application.Run(preview);
                return;
            }
            // Carries the language chosen in setup into the client's ini; a corrupt preference is
            // reported and the launcher opens all the same.
            try
            {
                PlayerLanguage.ApplyDefaults(AppContext.BaseDirectory);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Sakura Mir3", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Application.Run(new NewsWindow());
        }
    }
}
