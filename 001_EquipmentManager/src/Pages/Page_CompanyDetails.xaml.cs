/*
 * Lets the user edit the registered company's details, matching each public property of the parent
 * window's company object to a TextBox named "tb" plus the property name. On load the boxes are
 * filled from that object and the window title is set. The first text edit after loading is
 * reported to the parent. F1 copies the boxes back, validates, and saves on a worker thread. That
 * thread updates the local repository, raises the save event (which returns to the main menu on
 * the UI thread), then posts or puts the details to the web service and records the API key and
 * backup time.
 */
using EquipmentManager.Data;
using EquipmentManager.Data.ViewModels;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EquipmentManager.Pages
{
    /// <summary>
    /// Interaction logic for Page_CompanyDetails.xaml
    /// </summary>
    public partial class Page_CompanyDetails : Page
    {
        public delegate void OnSaveCompanySucceededHandler();
        public event OnUploadCompanySucceededHandler OnUploadCompanySucceeded;
        /// <summary>
        /// Handlers run on whatever thread calls this method.
        /// </summary>
        public void RaiseEvent_OnUploadCompanySucceeded()
        {
            if (this.OnUploadCompanySucceeded != null)
            {
                this.OnUploadCompanySucceeded();
            }
        }

        public delegate void OnUploadCompanySucceededHandler();
        public event OnSaveCompanySucceededHandler OnSaveCompanySucceeded;
        /// <summary>
        /// Called from the worker thread in Thread_SaveCompanyDetails, so subscribers run off the
        /// UI thread.
        /// </summary>
        public void RaiseEvent_OnSaveCompanySucceeded()
        {
            if (this.OnSaveCompanySucceeded != null)
            {
                this.OnSaveCompanySucceeded();
            }
        }

        private MainWindow _parent;
        /// <summary>
        /// Kept only to attach TextChanged. Loading and saving find boxes by name instead.
        /// </summary>
        private List<TextBox> _textBoxes;
        /// <summary>
        /// Stays false until the first Loaded finishes filling the boxes, so that filling does not
        /// count as a user edit.
        /// </summary>
        private bool _pageLoaded = false;
        /// <summary>
        /// Ensures the parent is told about changes at most once until the next Loaded resets it.
        /// </summary>
        private bool _detailsChanged = false;
        
        public Page_CompanyDetails(MainWindow parent)
        {
            this.InitializeComponent();
            
            _parent = parent;

            this.Loaded += Page_CompanyDetails_Loaded;
            // The page subscribes to its own save event so that a successful save navigates back
            // to the main menu.
            this.OnSaveCompanySucceeded += Page_CompanyDetails_OnSaveCompanySucceeded;

            _textBoxes = new List<TextBox>();
            _textBoxes.AddRange(new List<TextBox>()
            {
                this.tbCompanyId,
                this.tbContactName,
                this.tbName,
                this.tbAddressLine1,
                this.tbAddressLine2,
                this.tbAddressLine3,
                this.tbPostcode,
                this.tbTelephone,
                this.tbFax,
                this.tbEmail,
                this.tbWebsiteUrl
            });
            _textBoxes.ForEach(tb =>
            {
                tb.TextChanged += tb_TextChanged;
            });
        }

        void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // After the first change has been reported, later keystrokes do nothing until Loaded
            // clears _detailsChanged.
            if (_pageLoaded && !_detailsChanged)
            {
                _parent.RaiseEvent_OnChildPageDetailsChanged();
                _detailsChanged = true;
            }
        }

        private void Page_CompanyDetails_Loaded(object sender, RoutedEventArgs e)
        {
            this._parent.EnableContextSave(true);

            if (_parent.RegisteredCompany != null)
            {
                // Iterate each property of the registered company
                foreach (PropertyInfo pi in _parent.RegisteredCompany.GetType().GetProperties())
                {
                    // Find a textbox with the same name
                    string tbName = string.Format("tb{0}", pi.Name);
                    // Properties with no matching element are skipped, and so is any element that
                    // is not exactly a TextBox.
                    object tbObject = this.gridCompanyDetailsForm.FindName(tbName);
                    if (tbObject != null && tbObject.GetType() == typeof(TextBox))
                    {
                        object value = pi.GetValue(_parent.RegisteredCompany);
                        // Only string or null values are shown; both null and "" give an empty
                        // box, and non-string properties are left out.
                        if (value == null || value.GetType() == typeof(String))
                        {
                            string strValue = (string)value;
                            ((TextBox)tbObject).Text = (!string.IsNullOrEmpty(strValue)) ? strValue : string.Empty;
                        }
                    }
                }
            }

            // A missing or invalid company means the user is still registering, so the title says
            // so.
            string windowText = (_parent.RegisteredCompany != null && _parent.RegisteredCompany.IsValid)
                ? "COMPANY DETAILS"
                : "REGISTRATION";
            _parent.SetMainApplicationText(windowText);

            _detailsChanged = false;
            _pageLoaded = true;
        }

        private void Page_CompanyDetails_OnSaveCompanySucceeded()
        {
            // When raised from the save thread, CheckAccess is false. The call is queued on the
            // dispatcher through a delegate of the same signature and runs again on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new OnUploadCompanySucceededHandler(this.Page_CompanyDetails_OnSaveCompanySucceeded));
                return;
            }

            // Go back to main menu
            _parent.Navigate(ApplicationStates.MainMenu, null, false);
        }

        public void HandleContextCommand(string command)
        {
            // Commands are matched case-insensitively; any command other than F1 and ESCAPE is
            // ignored.
            switch (command.ToUpper())
            {
                case "F1":
                    // Save company settings
                    this.SaveCompanyDetails();
                    break;

                case "ESCAPE":
                    // If the company details are valid, allow to return to main menu
                    if (_parent.RegisteredCompany != null && _parent.RegisteredCompany.IsValid)
                    {
                        _parent.Navigate(ApplicationStates.MainMenu, null, true);
                    }
                    else
                    {
                        // Leaving without valid details is not allowed, so the user is asked to
                        // quit instead.
                        _parent.PromptAndExitApplication();
                    }
                    break;

                default:
                    break;
            }            
        }

        private void SaveCompanyDetails()
        {
            if (_parent.RegisteredCompany == null)
            {
                // Creating an empty company lets a first registration be filled from the form.
                _parent.RegisteredCompany = new CompanyDetails();
            }

            // Save company details
            foreach (PropertyInfo pi in _parent.RegisteredCompany.GetType().GetProperties())
            {
                // Find a textbox with the same name
                string tbName = string.Format("tb{0}", pi.Name);
                object tbObject = this.gridCompanyDetailsForm.FindName(tbName);
                if (tbObject != null && tbObject.GetType() == typeof(TextBox))
                {
                    TextBox tb = (TextBox)tbObject;
                    // Every property with a matching box takes its text, including an empty
                    // string, before validation runs.
                    pi.SetValue(_parent.RegisteredCompany, tb.Text);
                }
            }

            // Validate
            if (_parent.RegisteredCompany.IsValid)
            {
                // Update company record
                _parent.SetMainNotificationText("SAVING...");
                // The database and web-service calls run off the UI thread so the page stays
                // responsive.
                Thread thread = new Thread(Thread_SaveCompanyDetails);
                thread.Start();
            }
            else
            {
                // Nothing is saved, but RegisteredCompany already holds the typed values.
                _parent.SetMainNotificationText("DATA MISSING", Brushes.Red, 2000);
            }
        }
        private void Thread_SaveCompanyDetails()
        {
            // The repository is disposed as soon as the local update completes.
            using (CompanyRepository repository = new CompanyRepository(_parent.DBConnection))
            {
                repository.UpdateCompanyDetails(_parent.RegisteredCompany);
            }
            // Raised after the local update but before the web call, so navigation happens
            // whatever the web service returns. If UpdateCompanyDetails throws, this line is never
            // reached.
            this.RaiseEvent_OnSaveCompanySucceeded();


            // No LastBackedUp means the company was never registered with the web service. A POST
            // returns its API key, while a known company is updated by PUT.
            if (_parent.RegisteredCompany.LastBackedUp == null)
            {
                // Register company with web service

                string apiKey;
                bool success = _parent.WebServiceConnector.PostCompanyDetails(_parent.RegisteredCompany, out apiKey);
                if (success)
                {
                    // Save API key
                    _parent.DBConnection.UpdateSetting("COMPANY_API_KEY", apiKey);

                    // Set last backed up date (current date and time as newly registered)
                    _parent.DBConnection.UpdateSetting("COMPANY_LAST_BACKUP_AT", DateTime.Now.ToString());

                    // In this branch the parent refreshes only after a successful POST. In the PUT
                    // branch below it refreshes either way.
                    _parent.RefreshCompanyDetails();
                }                
            }
            else
            {
                // Update company details on web service

                bool success = _parent.WebServiceConnector.PutCompanyDetails(_parent.RegisteredCompany);
                if (success)
                {
                    // Update last backed up date 
                    _parent.DBConnection.UpdateSetting("COMPANY_LAST_BACKUP_AT", DateTime.Now.ToString());
                }

                _parent.RefreshCompanyDetails();
            }
        }
    }
}
