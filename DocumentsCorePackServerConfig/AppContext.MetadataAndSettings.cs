using System;
using System.IO;
using ALVORIA.CrmDataProvider.MetaData;
using ALVORIA.CrmDataProvider.Titan.Settings;
using DocumentsCorePackServerConfig.Classes;
using Microsoft.Xrm.Sdk;

namespace DocumentsCorePackServerConfig
{
	/// <summary>
	/// The rest of AppContext: the switches Program.Main sets, and the organization's metadata and
	/// settings store, each read once from CRM and known to the callers under several names.
	/// </summary>
	internal partial class AppContext
	{
		internal static bool IsDebugEnabled;
		internal static string InstanceName;
		internal static bool BooIsServer;
		internal static bool IsUninstallSettings;
		internal static bool DEBUG_NO_GUI_MESSAGES;

		private static string certFilePath = string.Empty;
		private MetaDataCollection metadata;

		/// <summary>
		/// The client certificate for SharePoint over https (a .cer file).
		/// </summary>
		internal static string CertFilePath
		{
			get { return certFilePath; }
			set { certFilePath = value; }
		}

		internal static string CertificatePath
		{
			get { return certFilePath; }
		}

		internal static string CLIENT_CERTIFICATE_PATH
		{
			get { return certFilePath; }
		}

		/// <summary>
		/// The entity metadata of the organization, read on first use; that of a server before
		/// update rollup 12 (CRM 2011 build 5.0.9690.3233) knows the version its cache in CRM is for.
		/// </summary>
		public MetaDataCollection CrmMetadata
		{
			get
			{
				if (metadata == null)
				{
					Version version = new Version((string)managedConnection.CrmCommunicator.Execute(new OrganizationRequest("RetrieveVersion")).Results["Version"]);
					metadata = version < new Version(5, 0, 9690, 3233) ? new MetaDataCollectionPreRU12(managedConnection) : new MetaDataCollection(managedConnection);
				}
				return metadata;
			}
		}

		public MetaDataCollection OrgMetadata { get { return CrmMetadata; } }
		public MetaDataCollection MetadataCache { get { return CrmMetadata; } }
		public MetaDataCollection METADATA { get { return CrmMetadata; } }
		public MetaDataCollection CrmMetaData { get { return CrmMetadata; } }
		public MetaDataCollection MetadataLoaded { get { return CrmMetadata; } }
		public MetaDataCollection MetadataDocument { get { return CrmMetadata; } }
		public MetaDataCollection CRMConn { get { return CrmMetadata; } }
		public MetaDataCollection MasterMetaDataCollection { get { return CrmMetadata; } }

		/// <summary>
		/// The product's settings in the organization, read on first use; the config tool makes
		/// the settings record where the organization has none yet.
		/// </summary>
		public SettingsEntity Dalc
		{
			get
			{
				if (settingsEntity == null)
				{
					settingsEntity = SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Professional, managedConnection, false, false);
					if (settingsEntity == null)
					{
						Entity record = new Entity("alvoria_belmetix_settings");
						record["alvoria_name"] = managedConnection.ProductDisplayName;
						record["alvoria_producttype"] = "server";
						managedConnection.CrmCommunicator.Create(record);
						settingsEntity = SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Professional, managedConnection, false, false);
					}
				}
				return settingsEntity;
			}
		}

		public SettingsEntity ORGANIZATIONSETTINGS { get { return Dalc; } }
		public SettingsEntity ConfigurationFileHelpers { get { return Dalc; } }
		public SettingsEntity PropertyServer { get { return Dalc; } }
		public SettingsEntity MscrmConfig { get { return Dalc; } }
		public SettingsEntity ConfigurationReader { get { return Dalc; } }

		private readonly TemplateGroupManager templateGroupManager = new TemplateGroupManager();

		public TemplateGroupManager TemplateGroupManager
		{
			get { return templateGroupManager; }
		}

		/// <summary>
		/// The line item count entities of the form.
		/// </summary>
		public LineItemCountTreeStore Settings
		{
			get { return primaryLineItemCounts; }
		}

		/// <summary>
		/// Without the server's assembly beside the tool, the tool's own version is the server's.
		/// </summary>
		public bool UseExecutingAssemblyVersion
		{
			get { return !File.Exists(Path.Combine(InstallationDirectory, "bin", "DocumentsCorePackServer.dll")); }
		}
	}
}
