/*
 * Runs the main window's side of the settings workflow. The constructor subscribes to the
 * SettingsController singleton's events, then OnMainFormLoad starts the controller's Load on a
 * background thread. The controller raises its events on that worker thread, so each Instance_
 * handler marshals onto the window's thread with Invoke, except progress, which uses BeginInvoke.
 * The UI-thread handlers report the outcome. After a save attempt they also call UnlockForm to
 * re-enable the controls that SaveAllSettings disabled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.UploadFileSvc;

namespace DocumentsCorePackServerConfig.Forms
{
    /// <summary>
    /// The start of the main window: it follows the SettingsController's events, loads the
    /// settings on a worker thread and fills itself once they are read.
    /// </summary>
    public partial class MainForm
    {
        private bool passedInit;
        private bool isSelectingAll;
        private int _retryCounter;
        private string oldNew;
        private string oldOpen;

        public MainForm()
        {
            InitializeComponent();
            _uploadService = new UploadFile();

            // The subscriptions are made in the constructor, before OnMainFormLoad starts the
            // loading thread, so SettingsLoaded or SettingsNotLoaded always has a handler when the
            // load finishes.
            SettingsController.Instance.SettingsLoaded += Instance_SettingsLoaded;
            SettingsController.Instance.SettingsNotLoaded += Instance_SettingsNotLoaded;
            SettingsController.Instance.SettingsSaved += Instance_SettingsSaved;
            SettingsController.Instance.SettingsNotSaved += Instance_SettingsNotSaved;
            SettingsController.Instance.SaveRequirementsNotFulfilled += Instance_SaveRequirementsNotFulfilled;
            SettingsController.Instance.UpdateProgress += Instance_UpdateProgress;
            SettingsController.Instance.TemplateImportFailed += Instance_TemplateImportFailed;
            // The controller's message requests come to ShowMessageDialog. That method may be
            // called from any thread and switches to the window's thread itself.
            MessageDialogs.AddRequestHandler(ShowMessageDialog);
        }

        /// <summary>
        /// The settings are read once the window exists, so that the load can report back into it.
        /// </summary>
        private void OnMainFormLoad(object sender, EventArgs e)
        {
            // tmrInit runs while the settings load, and SettingsNotLoaded stops it if the load
            // fails.
            tmrInit.Start();
            // IsBackground means a load that is still running does not keep the process alive once
            // the window has closed.
            Thread thread = new Thread(new ThreadStart(SettingsController.Instance.Load))
            {
                Name = "LoadingThread",
                IsBackground = true
            };
            thread.Start();
        }

        private void Instance_SettingsLoaded(object sender, EventArgs e)
        {
            // Invoke blocks the loading thread until LoadForm has finished on the window's thread,
            // so the controller carries on only after the form is filled.
            Invoke(new UpdateFormAfterSettingsReadDelegate(LoadForm));
        }

        private void Instance_SettingsNotLoaded(object sender, ErrorEventArgs e)
        {
            Invoke(new SettingsNotLoadedDelegate(SettingsNotLoaded), e.Message);
        }

        private void Instance_SettingsSaved(object sender, EventArgs e)
        {
            Invoke(new CloseFormAfterSettingsSavedDelegate(SettingsSaved));
        }

        private void Instance_SettingsNotSaved(object sender, ErrorEventArgs e)
        {
            Invoke(new SettingsNotSavedDelegate(SettingsNotSaved), e.Message);
        }

        private void Instance_SaveRequirementsNotFulfilled(object sender, ListErrorEventArgs e)
        {
            Invoke(new RequirementsNotFulfilledDelegate(RequirementsNotFulfilled), e.Message);
        }

        private void Instance_UpdateProgress(object sender, ProgressEventArgs e)
        {
            // BeginInvoke queues the update without waiting, so progress reports never stall the
            // save. Queued updates still run in the order they were posted.
            BeginInvoke(new UpdateProgressDelegate(UpdateProgress), e.Message, e.MoveProgressBar);
        }

        private void Instance_TemplateImportFailed(object sender, FailedTemplatesEventArgs e)
        {
            // The controller's thread waits here until the user closes the modal dialog, because
            // Invoke returns only after ShowDialog does.
            Invoke(new ShowTemplateImportFailedDialogDelegate(ShowTemplateImportFailedDialog), e.FailedTemplates);
        }

        /// <summary>
        /// Shows a message of the controller on this window's thread.
        /// </summary>
        private DialogResult ShowMessageDialog(MessageDialogs.MessageDialogRequest request)
        {
            // On a worker thread the method calls itself again through Invoke on the window's
            // thread. It then unboxes the DialogResult that Invoke returns as object.
            if (InvokeRequired)
            {
                return (DialogResult)Invoke(new MessageDialogs.RequestHandler(ShowMessageDialog), request);
            }
            return MessageBox.Show(this, request.Text, request.Caption, request.Buttons, request.Icon);
        }

        /// <summary>
        /// Without its settings the tool cannot work: it says why and closes.
        /// </summary>
        private void SettingsNotLoaded(string message)
        {
            // The timer is stopped before the error is shown and the window closes.
            tmrInit.Stop();
            MessageBox.Show(this, "The settings could not be loaded:" + Environment.NewLine + message, "DocumentsCorePack Server Config", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Close();
        }

        private void SettingsSaved()
        {
            UnlockForm();
            MessageBox.Show(this, "The settings were saved.", "DocumentsCorePack Server Config", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void SettingsNotSaved(string message)
        {
            UnlockForm();
            MessageBox.Show(this, "The settings could not be saved:" + Environment.NewLine + message, "DocumentsCorePack Server Config", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void RequirementsNotFulfilled(string message)
        {
            UnlockForm();
            MessageBox.Show(this, message, "DocumentsCorePack Server Config", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void UpdateProgress(string message, bool moveProgressBar)
        {
            savingLabel.Text = message;
            // The label always changes, but the bar steps only while below Maximum. For example,
            // with Maximum 10 and Value 10, further step requests leave it at 10.
            if (moveProgressBar && progressBar.Value < progressBar.Maximum)
            {
                progressBar.PerformStep();
            }
        }

        private void ShowTemplateImportFailedDialog(Dictionary<string, string> failedTemplates)
        {
            new TemplateImportFailedDialog(failedTemplates).ShowDialog(this);
        }

        /// <summary>
        /// Gives the form back to the user after a save, as SaveAllSettings locked it.
        /// </summary>
        private void UnlockForm()
        {
            progressBar.Visible = false;
            savingLabel.Visible = false;
            tabStrip.Enabled = true;
            saveButton.Enabled = true;
            cancelButton.Enabled = true;
            ControlBox = true;
            // Null sender and event args are passed because the event handler is reused here as a
            // plain call. It re-applies the per-setting control states now that the tabs are
            // enabled again.
            UpdateSettingsControlStates(null, null);
        }
    }
}
