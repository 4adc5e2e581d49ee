using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using EquipmentManager.Data.Models;

namespace EquipmentManager.Pages
{
    /// <summary>
    /// Interaction logic for Page_Feedback.xaml
    /// </summary>
    public partial class Page_Feedback
    {
        public delegate void OnUploadFeedbackSucceededHandler();
        public delegate void OnUploadFeedbackFailedHandler();

        private MainWindow _parent;
        /// <summary>
        /// Copied from the text box on the UI thread, since the upload thread must not read the
        /// control.
        /// </summary>
        private string _feedback;

        /// <summary>
        /// Event raised when the application successfully uploaded users feedback
        /// </summary>
        public event OnUploadFeedbackSucceededHandler OnUploadFeedbackSucceeded;
        public void RaiseEvent_OnUploadFeedbackSucceeded() { OnUploadFeedbackSucceeded?.Invoke(); }

        /// <summary>
        /// Event raised when the application failed to upload users feedback
        /// </summary>
        public event OnUploadFeedbackFailedHandler OnUploadFeedbackFailed;
        public void RaiseEvent_OnUploadFeedbackFailed() { OnUploadFeedbackFailed?.Invoke(); }

        public Page_Feedback(MainWindow parent)
        {
            InitializeComponent();
            _parent = parent;
            OnUploadFeedbackSucceeded += Page_Feedback_OnUploadFeedbackSucceeded;
            OnUploadFeedbackFailed += Page_Feedback_OnUploadFeedbackFailed;
        }

        // Event handlers for the events defined above
        private void Page_Feedback_OnUploadFeedbackFailed()
        {
            // The upload events are raised on the upload thread; each handler re-posts itself to
            // the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new OnUploadFeedbackFailedHandler(Page_Feedback_OnUploadFeedbackFailed));
                return;
            }

            MessageBox.Show(
                messageBoxText: "There was a problem uploading your feedback. Your feedback is saved, please try again later",
                caption: "Problem Uploading Feedback");

            // Done --> Navigate back
            NavigateBack();
        }
        private void Page_Feedback_OnUploadFeedbackSucceeded()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new OnUploadFeedbackSucceededHandler(Page_Feedback_OnUploadFeedbackSucceeded));
                return;
            }
            // The page is reused, so the text is reset for the next visit. On failure the text is
            // kept.
            NavigateBack();
            tbFeedback.Text = "<enter here>";
        }

        /// <summary>
        /// Found by name through reflection in MainWindow.RouteCommandToCurrentPage; keep it public
        /// with one string parameter.
        /// </summary>
        public void HandleContextCommand(string command)
        {
            // Get keyboard focus to allow the user to use shortcut keys again
            this.Focus();

            if (command == "ESCAPE")
            {
                NavigateBack();
            }
        }

        /// <summary>
        /// Navigates to the main page if the company information is valid. If not, route the user to the company information page
        /// </summary>
        private void NavigateBack()
        {
            if (_parent.RegisteredCompany.IsValid)
                _parent.Navigate(ApplicationStates.MainMenu, value: null);
            else
                _parent.Navigate(ApplicationStates.CompanyDetails, value: null);
        }

        /// <summary>
        /// Uploads users feedback in a thread
        /// </summary>
        private void btnSendFeedback_Click(object sender, RoutedEventArgs e)
        {
            // The placeholder must match the XAML text exactly, or it would be sent as feedback.
            if (!string.IsNullOrEmpty(tbFeedback.Text) &&
                tbFeedback.Text != "<enter here>")
            {
                // Show notification to user that an upload is in progress
                _parent.SetMainNotificationText("SENDING FEEDBACK...");

                // Start a thread to upload data to the server. Thread ends once the upload is finished or failed
                _feedback = tbFeedback.Text;
                Thread thread = new Thread(new ThreadStart(Thread_UploadFeedback));
                thread.Start();
            }
        }

        /// <summary>
        /// Thread method to upload users feedback
        /// </summary>
        private void Thread_UploadFeedback()
        {
            // Runs off the UI thread and reads only _feedback and parent properties, never
            // controls. The record is stored locally either way; an unset DateUploaded marks it as
            // not sent.
            var feedback = new UserFeedback()
            {
                Content = _feedback,
                CompanyGuid = _parent.RegisteredCompany.CompanyGuid
            };

            bool success = _parent.WebServiceConnector.PostUserFeedback(feedback);
            if (success)
            {
                // Upload was successful - update DateUploaded
                feedback.DateUploaded = DateTime.Now;
                _parent.DBConnection.InsertRecord(feedback);

                // Raise event
                this.RaiseEvent_OnUploadFeedbackSucceeded();
            }
            else
            {
                // Upload wasn't successful - store the feedback locally without an upload date
                _parent.DBConnection.InsertRecord(feedback);

                // Raise event
                this.RaiseEvent_OnUploadFeedbackFailed();
            }
        }

        /// <summary>
        /// Removes default placeholder text when user clicks in the textbox
        /// </summary>
        private void tbFeedback_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the exact placeholder is cleared, so clicking never removes user text.
            if (tbFeedback.Text == "<enter here>")
                tbFeedback.Text = string.Empty;
        }

        /// <summary>
        /// Restores placeholder text if user left the textbox empty
        /// </summary>
        private void tbFeedback_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Restored only when empty; this placeholder is what btnSendFeedback_Click refuses to
            // send.
            if (string.IsNullOrEmpty(tbFeedback.Text))
                tbFeedback.Text = "<enter here>";
        }
    }
}
