// Part of the frame host stand-in: the start. FrameHost.exe <project file> [<device tag>]
// [--lang <language file>] [--no-state-view]
using System;
using System.Windows.Forms;

namespace FrameHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string lProjectFile = null;
            string lTag = null;
            string lLanguageFile = null;
            bool lWithStateView = true;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--lang" && i + 1 < args.Length)
                {
                    lLanguageFile = args[++i];
                }
                else if (args[i] == "--no-state-view")
                {
                    lWithStateView = false;
                }
                else if (lProjectFile == null)
                {
                    lProjectFile = args[i];
                }
                else
                {
                    lTag = args[i];
                }
            }
            if (lProjectFile == null)
            {
                Console.Error.WriteLine("Usage: FrameHost.exe <project file> [<device tag>] [--lang <language file>] [--no-state-view]");
                return 1;
            }

            Application.EnableVisualStyles();
            Host lHost = new Host(lProjectFile, lLanguageFile, lWithStateView);
            MainWindow lMainWindow = new MainWindow(lHost);
            lMainWindow.Show();
            lHost.ShowAddinWindow(lTag);
            Application.Run(lMainWindow);
            return 0;
        }
    }
}
