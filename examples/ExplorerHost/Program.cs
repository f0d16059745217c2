// The program that loads the explorer panel can't be had: this window does the host's part, with the
// host stand-in from stubs/.
using System;
using System.Windows;
using CalsaVel.Vegas;
using CalsaVel.Vegas.UnifiedExplorer;

namespace ExplorerHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            var explorer = new ExplorerUserControl(new Vegas());
            var window = new Window { Title = "Unified Explorer", Width = 1100, Height = 700, Content = explorer };
            window.Closed += (sender, e) => explorer.Dispose();
            application.Run(window);
        }
    }
}
