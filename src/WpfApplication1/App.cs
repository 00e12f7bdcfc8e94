/*
 * The entry point runs one window, titled from ApplicationInfo, that hosts a UserControlMainWindow
 * built with true.
 */
using System.Windows;

namespace WpfApplication1
{
    public class App : Application
    {
        public App()
        {
        }

        [System.STAThread]
        public static void Main()
        {
            new App().Run(new Window { Title = StaticNames.ApplicationInfo.TITLE_APP, Content = new fallover.UserControlMainWindow(true) });
        }
    }
}
