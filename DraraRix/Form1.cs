/*
 * Runs as an invisible window whose Load handler installs or removes a web service. It reads a
 * target directory from the default value of a registry key under the .NET AssemblyFolders path
 * and checks for MOSSUpload.dll in its BIN subfolder. If the library is there, it offers to delete
 * the four service files; otherwise it offers to write them out of the assembly's embedded
 * resources via RessourceController.GetRessource. Outcomes are reported in message boxes, and the
 * process ends through Environment.Exit(0) rather than by closing the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DraraRix
{
    public class Form1 : System.Windows.Forms.Form
    {
        private System.ComponentModel.Container components;
        /// <summary>
        /// Set in Form1_Load from the registry, then used as the base of every file path built
        /// there by appending "\\" or "\\BIN\\" and a file name.
        /// </summary>
        private string webSvcDir = string.Empty;

        public Form1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Opacity 0 and ShowInTaskbar false keep the form itself out of sight, so the message
        /// boxes raised from Form1_Load are all the user sees.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(160, 77);
            this.Name = "Form1";
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
        }
        #endregion

        [STAThread]
        static void Main()
        {
            // Showing the form raises Load, which does all of the work and then ends the process.
            Application.Run(new Form1());
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The icon lookup sits outside the try below, so any error here does not reach that
            // try's catch.
            this.Icon = new System.Drawing.Icon(RessourceController.GetRessource("App.ico"));
            bool installed = false;
            try
            {
                // OpenSubKey returns null when the key does not exist, which the next check turns
                // into an exception for the outer catch.
                Microsoft.Win32.RegistryKey regSubKey =
                            Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders\SharePoint");
                if (regSubKey == null)
                {
                    throw new Exception("Registrykey not found. SharePoint services seems not to be installed on this machine!");
                }
                // The empty name reads the key's default value, and "NOTFOUND" is returned when
                // that value is absent. A value that is not a string makes the cast throw into the
                // outer catch.
                webSvcDir = (string)regSubKey.GetValue("", "NOTFOUND");
                if (webSvcDir == "NOTFOUND")
                {
                    throw new Exception("Registrykey not found. SharePoint services seems to be not installed on this machine!");
                }

                // The presence of this one library decides between the uninstall branch and the
                // install branch.
                installed = System.IO.File.Exists(webSvcDir + "\\BIN\\MOSSUpload.dll");

                if (installed)
                {
                    DialogResult result = MessageBox.Show(this, "WebService is already installed. Do you want to uninstall the WebService? Documents Core Pack documents will not be saved on SharePoint when you uninstall this WebService." + Environment.NewLine + Environment.NewLine + "Do you want to uninstall the WebService?", "Uninstall?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        // Lists the same four files as the install branch, so both lists must
                        // change together.
                        string[] fileNames = new string[] { "UploadFile.asmx", "UploadFiledisco.aspx", "UploadFilewsdl.aspx", "MOSSUpload.dll" };
                        bool uninstalled = true;
                        foreach (string fileName in fileNames)
                        {
                            // The library is deleted from bin and the other files from the root.
                            // Each delete has its own try so one failure does not stop the rest,
                            // and the success message below is shown only when every delete worked.
                            if (fileName.ToLower() == "mossupload.dll")
                            {
                                try
                                {
                                    // Windows paths ignore case, so "bin" here names the same
                                    // folder as "BIN" used elsewhere. File.Delete does not throw
                                    // for a file that is already gone, so a missing file still
                                    // counts as removed.
                                    System.IO.File.Delete(webSvcDir + "\\bin\\" + "MOSSUpload.dll");

                                }
                                catch (Exception err)
                                {
                                    MessageBox.Show(this, err.Message, "Error deleting file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    uninstalled = false;
                                }
                                // Skips the root-folder delete below, which would otherwise also
                                // run for the library's name.
                                continue;

                            }
                            try
                            {
                                System.IO.File.Delete(webSvcDir + "\\" + fileName);

                            }
                            catch (Exception err)
                            {
                                MessageBox.Show(this, err.Message, "Error deleting file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                uninstalled = false;
                            }
                        }
                        if (uninstalled) MessageBox.Show(this, "WebService uninstalled successfully", "WebService Install", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Exits whether or not every delete succeeded, after the error boxes have
                        // been shown.
                        Environment.Exit(0);
                    }
                    else if (result == DialogResult.No)
                    {
                        Environment.Exit(0);
                    }
                }
                else
                {
                    DialogResult result = MessageBox.Show(this, "This program will install the UploadFile-WebService on your SharePoint server. This is requiered if you want to store your merged documents created by Documents Core Pack on your SharePoint server." + Environment.NewLine + Environment.NewLine + "Do you want to install this service?", "WebService Installer", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No)
                    {
                        Environment.Exit(0);
                    }
                    else
                    {
                        //-----------------------------------------
                        //  Now the install starts
                        //-----------------------------------------

                        try
                        {
                            //get ressources
                            //--------------
                            string[] fileNames = new string[] { "UploadFile.asmx", "UploadFiledisco.aspx", "UploadFilewsdl.aspx", "MOSSUpload.dll" };
                            // FileMode.Create makes each target file new or truncates an existing
                            // one before it is written.
                            foreach (string fileName in fileNames)
                            {
                                System.IO.FileStream fs = null;

                                if (fileName.ToLower() == "mossupload.dll")
                                {
                                    // The library goes into the BIN subfolder and the other three
                                    // files go into the directory root.
                                    fs = new System.IO.FileStream(webSvcDir + "\\BIN\\" + "MOSSUpload.dll", System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                                }
                                else
                                {
                                    fs = new System.IO.FileStream(webSvcDir + "\\" + fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                                }
                                // This looks up "DraraRix.ressources.UploadFile.asmx" and the
                                // like, so the embedded names must follow that pattern.
                                System.IO.BinaryReader br = new System.IO.BinaryReader(RessourceController.GetRessource("ressources." + fileName));
                                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
                                // The buffer is sized to the whole resource. For example, a
                                // 4,096-byte resource gets a 4,096-byte buffer, one Read fills it,
                                // and Write copies all of it. A resource that is not found gives a
                                // null stream, which makes the BinaryReader constructor throw into
                                // the catch below after any earlier files were already written.
                                int numBytes = (int)br.BaseStream.Length;
                                byte[] buffer = new byte[numBytes];
                                while (br.PeekChar() != -1)
                                {
                                    br.Read(buffer, 0, numBytes);
                                    bw.Write(buffer);
                                }

                                // Flushing and closing here releases each file before the next one
                                // is opened, since FileShare.None locks it while it is open.
                                fs.Flush();
                                fs.Close();
                                br.Close();
                                bw.Close();
                            }
                            // Reached only after all four files have been written without an
                            // exception.
                            MessageBox.Show(this, "WebService installed successfully", "WebService Install", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            Environment.Exit(0);

                        }
                        catch (Exception err)
                        {


                            // Unlike the outer catch, this one adds the stack trace, and it covers
                            // only failures while the files are being written.
                            MessageBox.Show(this, "Following error occured while installing:" + Environment.NewLine + err.Message + Environment.NewLine + Environment.NewLine + "Please contact you Systemadministrator or support@vendor.example" + Environment.NewLine + Environment.NewLine + err.StackTrace, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Environment.Exit(0);
                        }
                    }
                }
            }

            catch (Exception err)
            {

                // Catches the registry failures thrown above, including the two explicit
                // "Registrykey not found" exceptions.
                MessageBox.Show(this, "Following error occured while installing" + Environment.NewLine + err.Message + Environment.NewLine + Environment.NewLine + "Please contact you Systemadministrator or support@vendor.example", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
            }
        }
    }
}
