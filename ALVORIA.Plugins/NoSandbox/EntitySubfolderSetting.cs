namespace ALVORIA.Plugins.NoSandbox
{
	using System.Collections.Generic;

	/// <summary>
	/// A class object holding the subfolder setting of a certain entity
	/// </summary>
	internal class EntitySubfolderSetting
	{
		#region Private Properties

		private string entityName;

		private List<string> subfolders;

		#endregion Private Properties

		#region Public Properties

		/// <summary>
		/// Name of the Entity
		/// </summary>
		public string EntityName
		{
			get
			{
				return this.entityName;
			}

			set
			{
				this.entityName = value;
			}
		}

		/// <summary>
		/// List of subfolders
		/// </summary>
		public List<string> SubfolderList
		{
			get
			{
				return this.subfolders;
			}

			set
			{
				this.subfolders = value;
			}
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Default Constructor
		/// </summary>
		public EntitySubfolderSetting()
		{
			this.entityName = string.Empty;
			this.subfolders = new List<string>();
		}

		/// <summary>
		/// Constructor with entity name
		/// </summary>
		public EntitySubfolderSetting(string entityName)
			: this()
		{
			this.entityName = entityName;
		}

		/// <summary>
		/// Constructor with entity name and subfolders
		/// </summary>
		public EntitySubfolderSetting(string entityName, List<string> subfolders)
			: this(entityName)
		{
			// The list passed in is stored as it is and may be null. In that case ToString would
			// throw.
			this.subfolders = subfolders;
		}

		/// <summary>
		/// ToString override
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Builds, for example, "account {Subfolders: a / b}". With no subfolders the result is
			// "account {Subfolders: }".
			string s = " {Subfolders: ";
			foreach (string stmp in this.subfolders)
			{
				s += stmp + " / ";
			}

			// last slash is too much, delete it
			if (s.EndsWith(" / "))
			{
				s = s.Substring(0, s.Length - 3);
			}

			s += "}";

			return this.entityName + s;
		}

		#endregion Public Methods
	}
}
