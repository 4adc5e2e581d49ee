/*
 * Runs a single-instance tray application that, once started, drives three background timers: one
 * checks for due equipment reminders every minute, one rotates a promotional image and raises an
 * event, and one periodically backs up company and equipment details to a web service. Startup
 * reads the database path from configuration, shares it with the rest of the app through
 * Current.Properties along with the promo image name and the busy and window-open flags, and
 * creates the tray icon. Reminder checks are marshalled onto the UI thread, open at most one
 * NotifyWindow at a time, and trigger email notifications only for equipment that has been backed
 * up first.
 */
using EquipmentManager.Data;
using EquipmentManager.Data.Models;
using EquipmentManager.Data.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using H.NotifyIcon;

namespace EquipmentManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        public delegate void OnPromoImageShouldChangeHandler();

        /// <summary>
        /// Raised from TimerCallback_ChangePromoImage on a System.Threading.Timer pool thread, so
        /// handlers that touch UI elements have to dispatch to the UI thread themselves.
        /// </summary>
        public event OnPromoImageShouldChangeHandler OnPromoImageShouldChange;

        private string _dbPath;

        private EMDataContext _dbConnection;

        private WebServiceConnector _webServiceConnector;

        private string _apiKey;

        /// <summary>
        /// The three timers are held in fields so they stay referenced for the application's
        /// lifetime; ChangeNotificationTimer reschedules this one.
        /// </summary>
        private Timer reminderTimer;

        private Timer webServiceTimer;

        private Timer promoImageChangeTimer;

        private TaskbarIcon notifyIcon;

        private NotifyWindow notifyWindow;

        /// <summary>
        /// File names without extensions from the BGE folder, matched against the names
        /// SetCurrentPromoImagePath builds; remains null when the folder does not exist.
        /// </summary>
        private List<string> _availablePromoImages;

        /// <summary>
        /// Initialize application
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Check for an existing instance of the application in the task tray
            Process currentProcess = Process.GetCurrentProcess();

            var isExistingInstance = false;

            try
            {
                // Any other process with the same name counts as an already running copy, so this
                // one shuts down before any timer or window is created.
                foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
                {
                    if (process.Id != currentProcess.Id)
                    {
                        isExistingInstance = true;
                        MessageBox.Show("Equipment Manager is already running in the task tray");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0}: Stack trace: {1}", ex.Message, ex.StackTrace));
                Current.Shutdown();
                return;
            }

            if (isExistingInstance)
            {
                Current.Shutdown();
                return;
            }
            
            // Set here rather than in XAML, so a duplicate instance that has just shut down never
            // opens the main window.
            this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);

            _dbPath = ConfigurationManager.AppSettings["DatabasePath"];

            if (string.IsNullOrEmpty(_dbPath))
            {
                // With no DatabasePath setting, the database is Data\em_db.sqlite under the
                // application's base directory.
                _dbPath = string.Format(@"{0}\Data\em_db.sqlite", AppDomain.CurrentDomain.BaseDirectory);
            }

            var promoImageFolderPath = string.Format(@"{0}\BGE", AppDomain.CurrentDomain.BaseDirectory);

            if (Directory.Exists(promoImageFolderPath))
            {
                _availablePromoImages = Directory.EnumerateFiles(promoImageFolderPath).Select(str => {
                    return Path.GetFileNameWithoutExtension(str);
                }).ToList();

                // Picks the next image immediately at startup, before the first timer tick.
                SetCurrentPromoImagePath();

                var promoImageTimerString = ConfigurationManager.AppSettings["PromoImageTimer"];
                int promoImageInterval;

                if (string.IsNullOrEmpty(promoImageTimerString) || !int.TryParse(promoImageTimerString, out promoImageInterval))
                {
                    // A missing or non-numeric PromoImageTimer setting falls back to 86400000 ms,
                    // i.e. 24 hours between image changes.
                    promoImageInterval = 86400000;
                }

                promoImageChangeTimer = new Timer(TimerCallback_ChangePromoImage, null, promoImageInterval, promoImageInterval);
            }
            
            // This connector is built from the database path alone; the web service callback may
            // later replace it with one that carries the company API key and GUID.
            _webServiceConnector = new WebServiceConnector(_dbPath);

            // Database path and global flag available to whole application
            Current.Properties["DatabasePath"] = _dbPath;
            // These flags are shared across threads through Current.Properties;
            // NotificationWindowOpen stops a second reminder window from opening.
            Current.Properties["WebServiceConnectorBusy"] = false;
            Current.Properties["NotificationWindowOpen"] = false;

            // Create timer to check for notification reminders
            reminderTimer = new Timer(TimerCallBack_CheckReminders, null, 0, 60000);

            // Create timer to post equipment details to Webservice
            webServiceTimer = new Timer(TimerCallBack_ConnectToWebService, null, 900000, 1800000);

            notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            // The tray icon is defined as an application resource rather than inside a window, so
            // it is created explicitly here.
            notifyIcon.ForceCreate(false);

            // Set locale to UK
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-GB");

            // Makes WPF elements format bindings (dates, numbers) with en-GB instead of the
            // default en-US language; it runs once at startup, before any window exists.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            base.OnStartup(e);
        }

        /// <summary>
        /// Both values are milliseconds passed straight to Timer.Change, so a caller can delay or
        /// change the frequency of reminder checks.
        /// </summary>
        public void ChangeNotificationTimer(int startDelay, int timerDuration)
        {
            reminderTimer.Change(startDelay, timerDuration);
        }

        private void TimerCallback_ChangePromoImage(object state)
        {
            // Update promo image and fire off an event.
            SetCurrentPromoImagePath();

            // The null check prevents a NullReferenceException when nothing has subscribed.
            if (OnPromoImageShouldChange != null)
            {
                OnPromoImageShouldChange();
            }
        }

        public void SetCurrentPromoImagePath()
        {
            using (var dbContext = new EMDataContext(_dbPath))
            {
                var currentPromoImagePath = dbContext.GetSettingValue("PROMO_IMAGE_CURRENT_V2");

                // With no stored value, rotation starts at "_BPRIAEM", the image for letter A.
                if (string.IsNullOrEmpty(currentPromoImagePath))
                {
                    currentPromoImagePath = "_BPRIAEM";
                }
                else
                {
                    var alphabet = new List<string> { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
                    // Index 5 is the letter that follows the five-character prefix "_BPRI".
                    var currentCharPosition = 5;

                    var nextLetter = "A";
                    var indexOfCurrentLetter = alphabet.IndexOf((currentPromoImagePath[currentCharPosition].ToString()));
                    // Example: stored "_BPRICEM" gives index 2 for "C", so the next name is
                    // "_BPRIDEM"; after "Z" (index 25) or an unrecognised character (index -1 + 1
                    // = 0) the result is A.
                    if (indexOfCurrentLetter + 1 < alphabet.Count)
                    {
                        nextLetter = alphabet[indexOfCurrentLetter + 1];
                    }

                    currentPromoImagePath = string.Format("_BPRI{0}EM", nextLetter);

                    // When no file matches the next letter, rotation wraps back to A; a folder
                    // holding A, B and C images therefore cycles A, B, C, A.
                    if (!_availablePromoImages.Contains(currentPromoImagePath))
                    {
                        currentPromoImagePath = "_BPRIAEM";
                    }
                }

                // Persisting the choice lets the sequence continue across restarts; the Properties
                // entry is what other code reads to show the image.
                dbContext.UpdateSetting("PROMO_IMAGE_CURRENT_V2", currentPromoImagePath);
                Current.Properties["PromoImagePath"] = currentPromoImagePath;
            }
        }

        /// <summary>
        /// Check for due notifications and show either a single or multiple notify window
        /// </summary>
        public void CheckAndShowNotifyWindow()
        {
            // Check that a notification window isn't already open and that the database file exists
            if ((bool)Current.Properties["NotificationWindowOpen"] == false && File.Exists(_dbPath))
            {
                // The empty collection is replaced by the query result inside the using block.
                var equipment = new ObservableCollection<Equipment>();

                // A context of its own, as the web service timer's thread uses the field
                using (var dbConnection = new EMDataContext(_dbPath))
                {
                    // Get all the equipment due for notification
                    equipment = dbConnection.GetEquipmentForNotification();
                }

                // If we got any equipment back, show the window
                if (equipment.Count > 0)
                {
                    // NotifyWindowClosed clears notifyWindow, so a window that has been closed is
                    // never reused.
                    if (notifyWindow == null)
                    {
                        notifyWindow = new NotifyWindow();
                        notifyWindow.Closed += NotifyWindowClosed;
                    }
                    
                    // Receives the due equipment together with the database path so the window can
                    // work with the same records.
                    notifyWindow.ShowDialog(equipment, _dbPath);

                    // A notification window is now open, set the global flag
                    Current.Properties["NotificationWindowOpen"] = true;
                    // Email notifications are sent for the same equipment list that was just shown
                    // in the window.
                    CheckAndSendEmailNotifications(equipment.ToList());
                }
            }
        }

        private void CheckAndSendEmailNotifications(List<Equipment> equipment)
        {
            foreach (Equipment o in equipment)
            {
                // Equipment already emailed at or after midnight today is skipped, so each item
                // gets at most one successful email per day; one emailed at 17:00 yesterday is
                // still sent.
                if (o.EmailedAt != null)
                {
                    if (o.EmailedAt.Value >= DateTime.Today)
                    {
                        continue;
                    }
                }

                // Without at least one reminder address there is nothing to send.
                if (string.IsNullOrEmpty(o.EmailReminderAddress1) && string.IsNullOrEmpty(o.EmailReminderAddress2))
                {
                    continue;
                }

                var isEquipmentBackedUp = false;

                var backedUpTime = o.BackedUpAt;
                var updatedTime = o.UpdatedAt;

                // The web service must hold current details before a notification is posted: never
                // backed up means POST, changed since the last backup means PUT, otherwise the
                // existing backup counts.
                if (backedUpTime == null)
                {
                    isEquipmentBackedUp = _webServiceConnector.PostEquipmentDetails(o);
                }
                else if(updatedTime != null && backedUpTime < updatedTime)
                {
                    isEquipmentBackedUp = _webServiceConnector.PutEquipmentDetails(o);
                }
                else
                {
                    isEquipmentBackedUp = true;
                }

                // EmailedAt is stamped and saved in a fresh context only when both the backup and
                // the notification post succeed, so a failure is retried on a later reminder tick.
                if (isEquipmentBackedUp && _webServiceConnector.PostEquipmentNotification(o))
                {
                    o.EmailedAt = DateTime.Now;
                    using (var dbConnection = new EMDataContext(_dbPath))
                    {
                        dbConnection.UpdateRecord(o);
                    }
                }
            }
        }

        /// <summary>
        /// Cleanup tasks on exit
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            if (notifyIcon != null)
            {
                // Disposing the icon removes it from the task tray when the application exits.
                notifyIcon.Dispose();
            }
            
            base.OnExit(e);
        }

        /// <summary>
        /// Check for reminders at specified interval
        /// </summary>
        /// <param name="state"></param>
        private void TimerCallBack_CheckReminders(object state)
        {
            // Need to get UI thread access, so use Dispatcher
            Dispatcher.Invoke(() => CheckAndShowNotifyWindow());
        }

        /// <summary>
        /// Callback for when the NotifyWindow is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void NotifyWindowClosed(object sender, EventArgs e)
        {
            // Clearing the flag and the reference lets the next reminder tick open a new window.
            Current.Properties["NotificationWindowOpen"] = false;

            notifyWindow = null;
        }

        /// <summary>
        /// Close the notification window if it is open
        /// </summary>
        public void CloseNotifyWindow()
        {
            if (notifyWindow != null)
            {
                // Close raises Closed, which runs NotifyWindowClosed to reset the flag and the
                // field.
                notifyWindow.Close();
            }
        }

        /// <summary>
        /// Connect to the webservice
        /// </summary>
        private void TimerCallBack_ConnectToWebService(object state)
        {
            Current.Properties["WebServiceConnectorBusy"] = true;

            // Check to see if there is already an API key for the company, if there is, don't post it to the webservice again
            // This is to fix a bug where multiple posts of company details can be issued
            var postCompanyDetails = false;

            using (_dbConnection = new EMDataContext(_dbPath))
            {
                using (var compRepo = new CompanyRepository(_dbConnection))
                {
                    var currentCompanyDetails = compRepo.GetCompanyDetails();

                    var backedUpTime = currentCompanyDetails.LastBackedUp;
                    var updatedTime = currentCompanyDetails.UpdatedAt;

                    // && binds tighter than ||, so details are posted when never backed up, or
                    // when UpdatedAt is set and later than the last backup.
                    if (backedUpTime == null || updatedTime != null && backedUpTime < updatedTime)
                    {
                        // On success the returned API key is stored and the backup time recorded,
                        // which sends later runs down the else branch unless the company details
                        // change again.
                        if (_webServiceConnector.PostCompanyDetails(currentCompanyDetails, out _apiKey))
                        {
                            _dbConnection.UpdateSetting("COMPANY_API_KEY", _apiKey);

                            _dbConnection.UpdateSetting("COMPANY_LAST_BACKUP_AT", DateTime.Now.ToString());

                            postCompanyDetails = true;
                        }
                    }
                    else
                    {
                        _apiKey = currentCompanyDetails.GetAPIKey();
                        // The connector is rebuilt with the stored API key and company GUID, so
                        // the equipment calls below and later reminder emails use it.
                        _webServiceConnector = new WebServiceConnector(_apiKey, currentCompanyDetails.CompanyGuid, _dbPath);

                        postCompanyDetails = true;
                    }
                }

                // Equipment is only synchronised when the company is known to the web service,
                // either already backed up or just posted successfully.
                if (postCompanyDetails == true)
                {
                    // Post any new equipment
                    var newEquipment = _dbConnection.GetEquipment().Where(o => o.BackedUpAt == null);

                    foreach (var o in newEquipment)
                    {
                        _webServiceConnector.PostEquipmentDetails(o);
                    }

                    // Put any updated equipment
                    var updatedEquipment = _dbConnection.GetEquipment().Where(o => o.UpdatedAt > o.BackedUpAt);

                    foreach (var o in updatedEquipment)
                    {
                        _webServiceConnector.PutEquipmentDetails(o);
                    }
                }
            }
        }

        private void Thread_ConnectToWebService()
        {
        }
    }
}
