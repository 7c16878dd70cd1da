/*
 * Resets directory security on a document product's storage locations for each organization that
 * CrmOrganisations returns. With "sps" as the first argument, it reads each organization's
 * SharePoint settings and checks that the UploadFile web service answers over HTTP or HTTPS. It
 * then decrypts the stored directory-security account and calls the service's Initiate on the
 * default location and on each configured folder or site library. With no arguments, it reads the
 * file-share settings, impersonates the decrypted account through a Windows logon and calls
 * FXSecurity.InitiateDirectory on the default folder and on either the plain or the business-unit
 * folder list. Both modes handle each organization in the same order: select it, reset the
 * connection, load its settings entity, check the feature flags, then process. A failed check
 * moves on to the next organization, while an exception that reaches a mode's outer handler ends
 * that run.
 */
namespace ResetFxDirectorySecurity
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    using ALVORIA.CrmDataProvider;
    using ALVORIA.CrmDataProvider.Config;
    using ALVORIA.CrmDataProvider.Titan.Settings;

    using ResetFxDirectorySecurity.UploadFileSvc;

    using Crypto = ALVORIA.Plugins.NoSandbox.Common.LicenseCryptography;

    /// <summary>
    /// Console entry point; it has no fields, so all state lives in locals of Main and in the
    /// shared ManagedConnection.Instance.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Decodes a Base64 string; on bad input it throws a plain Exception whose message is the
        /// prefix followed directly by the original message, and the original exception is not kept
        /// as the inner exception.
        /// </summary>
        byte[] StringToByteArray(string str)
        {
            try
            {
                return Convert.FromBase64String(str);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in base64Decode" + ex.Message);
            }
        }

        /// <summary>
        /// Chooses the mode from the first argument and processes each organization in turn;
        /// failures are written to the console and, in debug mode, to the log, and are never
        /// rethrown.
        /// </summary>
        static void Main(string[] args)
        {
            // "sps" in any letter case selects the SharePoint mode, and no arguments select the
            // file-share mode; any other first argument produces no output and no work.
            if (args.Length > 0)
            {
                // This try wraps the whole organization loop, so an exception not caught further
                // in stops the remaining organizations as well.
                try
                {
                    //sharepoint sites
                    if (args[0].ToLower() == "sps")
                    {
                        Console.WriteLine("Resetting DocumentsCorePack SPS Directory Security");

                        // The connection is obtained before the logging settings below are
                        // changed, because those settings are made through the connection's shared
                        // instance.
                        ManagedConnection cn = ManagedConnection.GetManagedConnection(eProduct.DocumentsCorePack, eProductType.EVAL, false);

                        // Enables global logging and sets two log file names, one on the instance
                        // and one on its init parameters; the file-share mode sets only the
                        // latter.
                        ManagedConnection.LogGlobal = true;
                        ManagedConnection.Instance.DebugFileName = "ResetSpsDirectorySecurity_static.log";
                        ManagedConnection.Instance.InitParameters.DebugFileName = "ResetSpsDirectorySecurity.log";

                        if (TitanSettings.Debug)
                        {
                            ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] start");
                        }

                        string Seed = "PASSWORD_PLACEHOLDER";

                        // Each organization reuses the single connection cn, so its name is set
                        // first and the connection is then reset to point at that organization
                        // before anything is read from it.
                        foreach (Microsoft.Xrm.Sdk.Discovery.OrganizationDetail org in ManagedConnection.Instance.CrmCommunicatorVolatile.CrmOrganisations(cn.InitParameters))
                        {
                            cn.InitParameters.OrganisationName = org.UniqueName;
                            cn.ResetConnection();

                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] process organization " + org.UniqueName);
                            }

                            // An organization that cannot be reached is skipped silently on the
                            // console; only debug mode records why.
                            if (!cn.ConnectionSuccess)
                            {
                                if (TitanSettings.Debug)
                                {
                                    ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] !connectionsuccessd. continue.");
                                }

                                continue;
                            }

                            Console.WriteLine("Check organization: " + org.FriendlyName);

                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] retrieve settingsentity");
                            }

                            // Loads the product's settings record for the current organization;
                            // every value used below (flags, server name, certificate, encrypted
                            // account, folders) comes from this entity.
                            SettingsEntity ent = SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePack, eProductType.EVAL, cn, false, false);

                            // With no settings record there is nothing to reset, so the
                            // organization is skipped.
                            if (ent == null)
                            {
                                if (TitanSettings.Debug)
                                {
                                    ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] settingsentity null. continue");
                                }

                                Console.WriteLine("Skipping " + org.FriendlyName);

                                continue;
                            }

                            //webservice-url und passwort ermitteln
                            UploadFile UploadService = new UploadFile();
                            // Declared outside the try below because the base server URL is reused
                            // later to build every directory URL passed to Initiate.
                            string AbsoluteWebServiceUrl = "";

                            // Any exception during URL setup or the availability probe is caught
                            // below and skips only this organization.
                            try
                            {
                                // A missing SPSHTTPS value counts as "false"; a value that is
                                // neither true nor false makes Convert.ToBoolean throw, which also
                                // skips the organization.
                                if (Convert.ToBoolean(ent.GetValue("SPSHTTPS", "false")))
                                {
                                    // Stays empty when no server certificate is stored, and in
                                    // that case the File.Exists check further down throws.
                                    string certFilename = "";
                                    try
                                    {
                                        //Get the data from the Base64 String
                                        string ServerCert = ent.GetValue("SPSServerCer");
                                        byte[] ServerCert_byte = null;

                                        // The certificate is written to disk only when a Base64
                                        // value is present, because CreateFromCertFile loads from
                                        // a file path, not from bytes.
                                        if (ServerCert.Length > 0)
                                        {
                                            try
                                            {
                                                //Convert and Decode
                                                ServerCert_byte = Convert.FromBase64String(ServerCert);
                                            }
                                            catch (Exception ex)
                                            {
                                                // Rethrown into the empty catch below, so a bad
                                                // Base64 value is not reported here; it surfaces
                                                // only through the missing-file check.
                                                throw new Exception("Error in base64Decode" + ex.Message);
                                            }

                                            //Create an .cer-File in a write subdirectory
                                            string sPath = System.Environment.GetEnvironmentVariable("TEMP");
                                            // Uses the TEMP environment variable and a fixed file
                                            // name, so each HTTPS organization overwrites the same
                                            // file.
                                            Console.WriteLine("HTTPS :temp path " + sPath);
                                            // File.Create replaces an existing file; the stream is
                                            // closed before the path is handed to
                                            // CreateFromCertFile.
                                            FileStream ms = File.Create(sPath + "\\wmmclientcert.cer");
                                            ms.Write(ServerCert_byte, 0, ServerCert_byte.Length);
                                            ms.Close();
                                            Console.WriteLine("HTTPS :Cert written");

                                            certFilename = sPath + "\\wmmclientcert.cer";
                                        }

                                        // Attaches the stored certificate to the SOAP client so
                                        // the HTTPS calls to the service present it.
                                        X509Certificate ServerCertificate = X509Certificate.CreateFromCertFile(certFilename);
                                        UploadService.ClientCertificates.Add(ServerCertificate);
                                    }
                                    catch (Exception)
                                    {
                                    }


                                    AbsoluteWebServiceUrl = "https://" + ent.GetValue("SPSserverName");
                                    UploadService.Url = AbsoluteWebServiceUrl + "/_vti_bin/UploadFile.asmx";

                                    // The system proxy is used only when the connection's init
                                    // parameters ask for it; otherwise the client keeps its
                                    // default proxy setting.
                                    if (ManagedConnection.Instance.InitParameters.UseWebProxy)
                                    {
                                        //Provide the system's configured proxy to webservice
                                        UploadService.Proxy = WebRequest.DefaultWebProxy;
                                    }

                                    // Because certificate errors above are swallowed, this check
                                    // is what turns a missing or unwritten certificate file into a
                                    // skip of the organization.
                                    if (!File.Exists(certFilename))
                                    {
                                        throw new FileNotFoundException("File not found", certFilename);
                                    }
                                }
                                else
                                {
                                    // On plain HTTP no certificate is involved; an error while
                                    // building the URL is only printed, and the probe below still
                                    // runs.
                                    try
                                    {
                                        AbsoluteWebServiceUrl = "http://" + ent.GetValue("SPSserverName");
                                        UploadService.Url = AbsoluteWebServiceUrl + "/_vti_bin/UploadFile.asmx";

                                        if (ManagedConnection.Instance.InitParameters.UseWebProxy)
                                        {
                                            //Provide the system's configured proxy to webservice
                                            UploadService.Proxy = WebRequest.DefaultWebProxy;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // This message text matches the one printed by the outer
                                        // catch, so the console output does not show which of the
                                        // two catches fired.
                                        Console.WriteLine("IsUploadFileSvcAvailable exception: " + e.Message);
                                    }
                                }

                                //Check if the uploadService is available without an exception
                                WebRequest request = WebRequest.Create(UploadService.Url);
                                request.Credentials = CredentialCache.DefaultCredentials;
                                // GetResponse throws for unreachable hosts and error status codes,
                                // and the catch below turns that into a skip.
                                WebResponse res = request.GetResponse();
                                // A response from a different URI means the request was
                                // redirected, for example to a login page, so the service is
                                // treated as unavailable for this organization.
                                if (res.ResponseUri.AbsoluteUri != UploadService.Url)
                                {
                                    continue;
                                }
                            }
                            catch (Exception exc)
                            {
                                Console.WriteLine("IsUploadFileSvcAvailable exception: " + exc.Message + Environment.NewLine + exc.StackTrace);
                                continue;
                            }

                            // The check below skips only when the value equals "false" ignoring
                            // case, so "False" skips, while any other text, such as "0", goes on
                            // to process.
                            string usespsfordocs = ent.GetValue("UseSPSforDocuments", "false");

                            if (usespsfordocs.ToLower() == false.ToString().ToLower())
                            {
                                if (TitanSettings.Debug)
                                {
                                    ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] usefxfordocs is false. skip");
                                }

                                Console.WriteLine("Skipping " + org.FriendlyName);

                                continue;
                            }

                            // Defaults to "false", which matches neither "folders" nor "sites"; in
                            // that case docsdefaultdir stays empty and Initiate is called with an
                            // empty path and no extra folders.
                            string method = ent.GetValue("SPSSaveMethod", "false");
                            string usedirsec = ent.GetValue("UseDirSec", "false");

                            if (usedirsec.ToLower() == false.ToString().ToLower())
                            {
                                if (TitanSettings.Debug)
                                {
                                    ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] usedirsec is false. skip");
                                }

                                Console.WriteLine("Skipping " + org.FriendlyName);

                                continue;
                            }

                            Console.WriteLine("Process " + org.FriendlyName);

                            // All three account parts are stored encrypted and are decrypted with
                            // the same Seed; the domain is used in full here and is shortened only
                            // later for the Initiate user name.
                            string dirsecuser = Crypto.Decrypt(ent.GetValue("DirSecUser"), Seed);
                            string dirsecdomain = Crypto.Decrypt(ent.GetValue("DirSecDomain"), Seed);
                            string dirsecpassword = Crypto.Decrypt(ent.GetValue("DirSecPassword"), Seed);

                            // Sets the account that the SOAP calls authenticate with, before the
                            // domain is shortened below, so authentication uses the full domain.
                            UploadService.Credentials = new NetworkCredential(dirsecuser, dirsecpassword, dirsecdomain);

                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] dirsecuser: " + dirsecdomain + @"\" + dirsecuser);
                            }
                            
                            string docsdefaultdir = "";

                            string DefaultList = "";
                            string DefaultSite = "";
                            string DefaultFolder = "";

                            // The "folders" method builds the default path as site/list/folder,
                            // and "sites" builds it as root site/library; both are compared
                            // ignoring case.
                            if (method.ToLower() == "folders")
                            {
                                DefaultList = ent.GetValue("SPSDocumentsDefaultList");
                                DefaultSite = ent.GetValue("SPSDocumentsDefaultSite");
                                DefaultFolder = ent.GetValue("SPSDocumentsDefaultFolder");

                                string atmpdocdefaultdir = "/" + DefaultSite + "/" + DefaultList + "/" + DefaultFolder;
                                // The "//" collapse runs before the server URL is prepended so the
                                // "://" of the scheme is untouched. For example, an empty site,
                                // list "Docs" and empty folder give "//Docs/", which becomes
                                // "/Docs/".
                                atmpdocdefaultdir = atmpdocdefaultdir.Replace("//", "/");

                                docsdefaultdir = AbsoluteWebServiceUrl + atmpdocdefaultdir;

                                if (docsdefaultdir[docsdefaultdir.Length - 1] == '/')
                                {
                                    docsdefaultdir = docsdefaultdir.Remove(docsdefaultdir.Length - 1);
                                }
                            }
                            else if (method.ToLower() == "sites")
                            {
                                docsdefaultdir = "";
                                DefaultSite = ent.GetValue("SPSSitesRootSite");
                                DefaultList = ent.GetValue("SPSSitesDocLibName");

                                string atmpdocdefaultdir = "/" + DefaultSite + "/" + DefaultList;
                                atmpdocdefaultdir = atmpdocdefaultdir.Replace("//", "/");

                                docsdefaultdir = AbsoluteWebServiceUrl + atmpdocdefaultdir;

                                if (docsdefaultdir[docsdefaultdir.Length - 1] == '/')
                                {
                                    docsdefaultdir = docsdefaultdir.Remove(docsdefaultdir.Length - 1);
                                }
                            }

                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] docsdefaultdir: " + docsdefaultdir);
                            }

                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] before impersonate");
                            }

                            // Wildcard reads return every setting whose name starts with the
                            // prefix; folders pair with the default site and list, while sites and
                            // libs are used as parallel lists.
                            List<string> folders = ent.GetValues("SPSFolder*");

                            List<string> sites = ent.GetValues("SPSSitesEntitySpecificSiteUrl*");
                            List<string> libs = ent.GetValues("SPSSitesEntitySpecificDocLibName*");

                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] call initiate directory");
                            }

                            if (dirsecdomain.Contains("."))
                            {
                                dirsecdomain = dirsecdomain.Remove(dirsecdomain.IndexOf("."));
                            }

                            string username = dirsecdomain + @"\" + dirsecuser;

                            // The service answers with a string, and only "true", ignoring case,
                            // counts as success; a failure is reported and processing continues
                            // with the remaining locations.
                            string rslt = UploadService.Initiate(docsdefaultdir, username);

                            if (rslt.ToLower() != "true")
                            {
                                if (TitanSettings.Debug)
                                {
                                    ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] initiate directory failed!!! " + docsdefaultdir);
                                }

                                Console.WriteLine("Initiate Directory " + docsdefaultdir + " failed!!!");
                            }

                            // The same method value chooses the extra locations, so "folders"
                            // processes SPSFolder entries and "sites" processes site and library
                            // pairs.
                            if (method.ToLower() == "folders")
                            {
                                foreach (string folder in folders)
                                {
                                    // Each extra folder reuses the default site and list from
                                    // above, replacing only the last segment, and gets the same
                                    // "//" collapse and trailing-slash trim.
                                    string atmpdocdefaultdir = "/" + DefaultSite + "/" + DefaultList + "/" + folder;
                                    atmpdocdefaultdir = atmpdocdefaultdir.Replace("//", "/");

                                    docsdefaultdir = AbsoluteWebServiceUrl + atmpdocdefaultdir;

                                    if (docsdefaultdir[docsdefaultdir.Length - 1] == '/')
                                    {
                                        docsdefaultdir = docsdefaultdir.Remove(docsdefaultdir.Length - 1);
                                    }

                                    rslt = UploadService.Initiate(docsdefaultdir, dirsecdomain + @"\" + dirsecuser);

                                    if (rslt.ToLower() != "true")
                                    {
                                        if (TitanSettings.Debug)
                                        {
                                            ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] initiate directory failed!!! " + folder);
                                        }

                                        Console.WriteLine("Initiate Directory " + folder + " failed!!!");
                                    }
                                }
                            }
                            else if (method.ToLower() == "sites")
                            {
                                // Indexes libs in step with sites, so libs must hold at least as
                                // many entries as sites; otherwise the indexer throws and the
                                // outer catch ends the whole run.
                                int i = 0;

                                foreach (string site in sites)
                                {
                                    string fulldir = "/" + site + "/" + libs[i++];
                                    fulldir = fulldir.Replace("//", "/");

                                    docsdefaultdir = AbsoluteWebServiceUrl + fulldir;

                                    if (docsdefaultdir[docsdefaultdir.Length - 1] == '/')
                                    {
                                        docsdefaultdir = docsdefaultdir.Remove(docsdefaultdir.Length - 1);
                                    }

                                    rslt = UploadService.Initiate(docsdefaultdir, dirsecdomain + @"\" + dirsecuser);

                                    if (rslt.ToLower() != "true")
                                    {
                                        if (TitanSettings.Debug)
                                        {
                                            ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] initiate directory failed!!! " + site);
                                        }

                                        Console.WriteLine("Initiate Directory " + site + " failed!!!");
                                    }
                                }
                            }

                            // Only a log marker: this mode authenticates through client
                            // credentials and performs no impersonation, so there is nothing to
                            // undo.
                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetSpsDirectorySecurity] undo impersonation");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the message goes to the console, while the stack trace is logged in
                    // debug mode; the log prefix names the file-share mode even for SPS errors.
                    Console.WriteLine("[ERROR] " + e.Message);

                    if (TitanSettings.Debug)
                    {
                        ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] ERROR: " + e.Message + Environment.NewLine + e.StackTrace);
                    }
                }
            }
            else
            {
                // File-share mode runs the same organization loop and settings checks, but works
                // on file-system folders under an impersonated Windows identity.
                try
                {
                    Console.WriteLine("Resetting DocumentsCorePack FX Directory Security");

                    ManagedConnection cn = ManagedConnection.GetManagedConnection(eProduct.DocumentsCorePack, eProductType.EVAL, false);

                    ManagedConnection.Instance.InitParameters.DebugFileName = "ResetFxDirectorySecurity.log";

                    if (TitanSettings.Debug)
                    {
                        ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] start");
                    }

                    string Seed = "PASSWORD_PLACEHOLDER";

                    foreach (Microsoft.Xrm.Sdk.Discovery.OrganizationDetail org in ManagedConnection.Instance.CrmCommunicatorVolatile.CrmOrganisations(cn.InitParameters))
                    {
                        cn.InitParameters.OrganisationName = org.UniqueName;
                        cn.ResetConnection();

                        if (TitanSettings.Debug)
                        {
                            ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] process organization " + org.UniqueName);
                        }

                        if (!cn.ConnectionSuccess)
                        {
                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] !connectionsuccessd. continue.");
                            }

                            continue;
                        }

                        Console.WriteLine("Check organization: " + org.FriendlyName);

                        if (TitanSettings.Debug)
                        {
                            ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] retrieve settingsentity");
                        }

                        SettingsEntity ent = SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePack, eProductType.EVAL, cn, false, false);

                        if (ent == null)
                        {
                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] settingsentity null. continue");
                            }

                            Console.WriteLine("Skipping " + org.FriendlyName);

                            continue;
                        }

                        // As in the SPS mode, only a value equal to "false" ignoring case skips,
                        // and a missing value defaults to "false".
                        string usefxfordocs = ent.GetValue("UseFXforDocuments", "false");

                        if (usefxfordocs.ToLower() == false.ToString().ToLower())
                        {
                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] usefxfordocs is false. skip");
                            }

                            Console.WriteLine("Skipping " + org.FriendlyName);

                            continue;
                        }

                        string usedirsec = ent.GetValue("UseDirSec", "false");

                        if (usedirsec.ToLower() == false.ToString().ToLower())
                        {
                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] usedirsec is false. skip");
                            }

                            Console.WriteLine("Skipping " + org.FriendlyName);

                            continue;
                        }

                        Console.WriteLine("Process " + org.FriendlyName);

                        // Decrypted with the same Seed as in SPS mode; here the domain is never
                        // shortened, so both the logon and the directory user name use it in full.
                        string dirsecuser = Crypto.Decrypt(ent.GetValue("DirSecUser"), Seed);
                        string dirsecdomain = Crypto.Decrypt(ent.GetValue("DirSecDomain"), Seed);
                        string dirsecpassword = Crypto.Decrypt(ent.GetValue("DirSecPassword"), Seed);

                        if (TitanSettings.Debug)
                        {
                            ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] dirsecuser: " + dirsecdomain + @"\" + dirsecuser);
                        }

                        // Used as a path as stored, with none of the URL assembly that the SPS
                        // mode needs.
                        string docsdefaultdir = ent.GetValue("FxDocumentsDefaultFolder");

                        if (TitanSettings.Debug)
                        {
                            ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] docsdefaultdir: " + docsdefaultdir);
                        }

                        if (TitanSettings.Debug)
                        {
                            ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] before impersonate");
                        }

                        // An empty or missing FxSeparateByBu means false; any non-empty value that
                        // is not a boolean string makes Convert.ToBoolean throw into the outer
                        // catch, which ends the run.
                        bool FxSeparateByBu = false;

                        string fxSeparateByBuValue = ent.GetValue("FxSeparateByBu", "");

                        if (fxSeparateByBuValue != string.Empty)
                        {
                            FxSeparateByBu = Convert.ToBoolean(fxSeparateByBuValue);
                        }
                        else
                        {
                            FxSeparateByBu = false;
                        }

                        // Both lists are read, but only one is used below, depending on
                        // FxSeparateByBu.
                        List<string> folders = ent.GetValues("FxFolder*");
                        List<string> BuFolders = ent.GetValues("FxBuFolder*");

                        System.Security.Principal.WindowsImpersonationContext wic;
                        // The batch logon runs the following InitiateDirectory calls as the
                        // decrypted account, so the folder security changes are made with that
                        // account's rights rather than the process account's.
                        wic = ImpersonateUser.Impersonate(dirsecdomain, dirsecuser, dirsecpassword, ImpersonateUser.LogonType.LOGON32_LOGON_BATCH, ImpersonateUser.LogonProvider.LOGON32_PROVIDER_DEFAULT);

                        if (TitanSettings.Debug)
                        {
                            ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] after impersonate");
                        }

                        // A null context means the logon failed, and the organization is skipped
                        // before any directory is touched.
                        if (wic == null)
                        {
                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] impersonation failed!!!");
                            }

                            Console.WriteLine("Error impersonate! Skipping " + org.FriendlyName);

                            continue;
                        }

                        if (TitanSettings.Debug)
                        {
                            ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] call initiate directory");
                        }

                        // The default folder is always processed first, whatever the separation
                        // setting; a false result is reported and does not stop the other folders.
                        bool rslt = FXSecurity.InitiateDirectory(docsdefaultdir, dirsecdomain + @"\" + dirsecuser);

                        if (!rslt)
                        {
                            if (TitanSettings.Debug)
                            {
                                ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] initiate directory failed!!! " + docsdefaultdir);
                            }

                            Console.WriteLine("Initiate Directory " + docsdefaultdir + " failed!!!");
                        }

                        // Without separation by business unit, the plain FxFolder list is
                        // processed; with it, the FxBuFolder list is processed instead.
                        if (!FxSeparateByBu)
                        {
                            foreach (string folder in folders)
                            {
                                rslt = FXSecurity.InitiateDirectory(folder, dirsecdomain + @"\" + dirsecuser);

                                if (!rslt)
                                {
                                    if (TitanSettings.Debug)
                                    {
                                        ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] initiate directory failed!!! " + folder);
                                    }

                                    Console.WriteLine("Initiate Directory " + folder + " failed!!!");
                                }
                            }
                        }
                        else
                        {
                            foreach (string folder in BuFolders)
                            {
                                rslt = FXSecurity.InitiateDirectory(folder, dirsecdomain + @"\" + dirsecuser);

                                if (!rslt)
                                {
                                    if (TitanSettings.Debug)
                                    {
                                        ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] initiate directory failed!!! " + folder);
                                    }

                                    Console.WriteLine("Initiate Directory " + folder + " failed!!!");
                                }
                            }
                        }

                        if (TitanSettings.Debug)
                        {
                            ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] undo impersonation");
                        }

                        // Reverts to the process identity so that the next organization starts
                        // un-impersonated and is impersonated with its own account.
                        wic.Undo();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("[ERROR] " + e.Message);

                    if (TitanSettings.Debug)
                    {
                        ManagedConnection.Instance.DebugMsg("[ResetFxDirectorySecurity] ERROR: " + e.Message + Environment.NewLine + e.StackTrace);
                    }
                }
            }
        }
    }
}
