/*
 * Startup page that shows a version label and offers buttons to continue into the application,
 * close or minimise the parent window, or launch an updater. The constructor works out the running
 * assembly's directory so the updater can be looked for beside it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace EquipmentManager.Pages
{
    /// <summary>
    /// Interaction logic for Page_Startup.xaml
    /// </summary>
    public partial class Page_Startup : System.Windows.Controls.Page
    {

        #region Private Fields

        private MainWindow _parent;

        private string _currentAssemblyPath;

        #endregion


        #region Class Constructor

        public Page_Startup(MainWindow parent)
        {
            InitializeComponent();
            _parent = parent;

            // CodeBase is a file URI whose path is escaped. Unescaping turns sequences such as %20
            // back into spaces before the directory is taken.
            var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            _currentAssemblyPath = System.IO.Path.GetDirectoryName(path);

            txtAppVersion.Text = String.Format("ver. {0}", "1.3.10");

            // Gives Continue keyboard focus when the page opens.
            btnContinue.Focus();
        }

        #endregion


        #region Class Methods

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            _parent.NavigateFromStartup();
        }

        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            _parent.Close();
        }

        private void btnMinimizeWindow_Click(object sender, RoutedEventArgs e)
        {
            _parent.WindowState = WindowState.Minimized;
        }

        #endregion

        private void btnCheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            var updaterPath = @"EquipmentManagerUpdater.exe";
            var fullUpdaterPath = String.Format("{0}\\{1}", _currentAssemblyPath,updaterPath);

            // The updater is started with the /checknow argument. If it isn't in the assembly's
            // directory, only a message box is shown.
            if (File.Exists(fullUpdaterPath))
            {
                Process.Start(fullUpdaterPath, "/checknow");
            }
            else
            {
                MessageBox.Show("Couldn't find the Equipment Manager updater");
            }
        }
    }
}
