/*
 * Holds one lazily created, lock-guarded shared instance that owns the managed CRM connection for
 * the DocumentsCorePackServer product. The first read of Instance builds the object. When
 * IsDebugEnabled is set, it also turns on debug logging into the installation directory. It then
 * opens the connection, with or without an InstanceName. InstallationDirectory is read once from a
 * registry path under LocalMachine and falls back to the folder of the running assembly. Reset
 * clears the settings and the connection and drops the instance, so the next Instance read
 * rebuilds both.
 */
using System;
using System.Reflection;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Discovery;
using System.ServiceModel;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Controller;
using System.Windows.Forms;

namespace DocumentsCorePackServerConfig
{
	internal partial class AppContext : Object
	{
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern int GetWindowsDirectoryA(string dirName,int size); 
		// SINGLETON
		// Schutz vor false Instanziierung
		private AppContext()  
		{

		}
		/// <summary>
		/// Assigned only inside Instance while lockObject is held; set back to null by Reset or by
		/// a failed connection setup.
		/// </summary>
		private static AppContext instance = null;
				
		
		private ManagedConnection managedConnection;
		private ALVORIA.CrmDataProvider.Titan.Settings.SettingsEntity settingsEntity;
		/// <summary>
		/// Empty means not yet resolved; InstallationDirectory fills it on first read and caches it
		/// with a trailing backslash.
		/// </summary>
		private string installationDirectory = string.Empty;
		
		protected internal static string Password = "PASSWORD_PLACEHOLDER";

		private LineItemCountTreeStore primaryLineItemCounts = new LineItemCountTreeStore();
		private LineItemCountTreeStore secondaryLineItemCounts = new LineItemCountTreeStore();
		
		private bool initialized = false;
		private static bool settingsLoaded;
		private static bool settingsChanged = false;

		public static object DefaultValue = "";
		private static string storedText = string.Empty;
		private static string additionalText;

		public string InstallationDirectory
		{
			get
			{
				if (string.IsNullOrEmpty(installationDirectory))
				{
					ALVORIA.CrmDataProvider.ManagedConnection.GetManagedConnection(ALVORIA.CrmDataProvider.Titan.Settings.eProduct.DocumentsCorePackServer, ALVORIA.CrmDataProvider.Titan.Settings.eProductType.Professional);
					string keyPath = ServiceProviderFactory.GetRegistryKeyPath();
					try
					{
						// A missing key throws and is caught below, so a missing key, a missing
						// path value and an empty value all end in the assembly folder.
						Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
                        if (Key == null)
                        {
                            throw new Exception("Registrykey " + keyPath + " could not be opened!");
                        }
						installationDirectory = Key.GetValue("path", "").ToString();
						Key.Close();
						if (string.IsNullOrEmpty(installationDirectory))
							installationDirectory = System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name, "");
					}
					catch (Exception ex)
					{
						// Removing the manifest module file name from the assembly location leaves
						// its folder, e.g. dir\App.exe becomes dir\.
						installationDirectory = System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name, "");
					}
					// Callers can append file names directly because the cached path always ends
					// in a backslash.
					if (!installationDirectory.EndsWith(@"\"))
						installationDirectory += @"\";
				}
				return installationDirectory;
			}
		}

		public ManagedConnection ManagedConnection
		{
			get { return managedConnection; }
		}

		static object lockObject = new object();
		/// <summary>
		/// The Singleton Instance
		/// </summary>
		public static AppContext Instance
		{
			get
			{
                // The lock makes the null check and construction one step, so concurrent first
                // reads create just one instance.
                lock (lockObject)
				{
					if (instance == null)
					{
						instance = new AppContext();

						try
						{
							if (IsDebugEnabled)
							{
								DebugFlags.SetEnabled(true);
								// The log file config.log is written into the directory resolved
								// through the new instance, which needs no connection yet.
								DebugFlags.SetLogDirectory(instance.InstallationDirectory);
								DebugFlags.GetSettings().DebugFileName = "config.log";
							}
							if (IsDebugEnabled)
								DebugFlags.GetLogger().Information("globalcontroller instance: " + InstanceName);
							// With no instance name the default connection is opened; otherwise
							// the name is passed along with three trailing false flags.
							if (string.IsNullOrEmpty(InstanceName))
								instance.managedConnection = ALVORIA.CrmDataProvider.ManagedConnection.GetManagedConnectionForConfig(ALVORIA.CrmDataProvider.Titan.Settings.eProduct.DocumentsCorePackServer, ALVORIA.CrmDataProvider.Titan.Settings.eProductType.Professional, IsDebugEnabled, true);
							else
								instance.managedConnection = ALVORIA.CrmDataProvider.ManagedConnection.GetManagedConnectionForConfig(ALVORIA.CrmDataProvider.Titan.Settings.eProduct.DocumentsCorePackServer, ALVORIA.CrmDataProvider.Titan.Settings.eProductType.Professional, IsDebugEnabled, true, InstanceName, false, false, false);
						}
						catch (Exception ex)
						{
							// No instance is left without its connection; the next call tries again.
							instance = null;
							throw;
						}


					}
					
				}

				return instance;
			}
		}

		public static void Reset()
		{
			// Does nothing when no instance exists; afterwards the next Instance read creates a
			// new instance and connection.
			if (instance != null)
			{
				SettingsController.Reset();
                instance.managedConnection.ResetConnection();
				instance = null;
			}
		}

		/// <summary>
		/// Unlike Reset, keeps the instance and settings and only resets the connection after
		/// raising its timeout.
		/// </summary>
		public void ResetConnection()
		{
            instance.managedConnection.InitParameters.TimeOut = 600000; // 10 min. 

            instance.managedConnection.ResetConnection();
		}
	}
}
