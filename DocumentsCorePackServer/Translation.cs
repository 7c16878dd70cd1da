/*
 * Passes translation work to the default translator of the shared ManagedConnection instance, both
 * for web control collections and for single string lookups.
 */
using System.Web.UI;
using CrmDataProvider.Translation;
using ALVORIA.CrmDataProvider;
using CrmTranslator;

namespace DocumentsCorePackServer
{
	/// <summary>
	/// Translation that is based on Alvoria Windows Crm Client solution.
	/// </summary>
	public class Translation
	{

		private string m_Language;
		private string m_Text;
		private CrmDataProvider.Translation.DSLanguage m_ds_Language;	

		static Translation()
		{
		}

		/// <summary>
		/// Both arguments are ignored, and no field is assigned.
		/// </summary>
		public Translation(string astrLanguage, string astrPath)
		{

		}

	 
		public void f_TranslateControls(ControlCollection aControls)
		{
			ManagedConnection.Instance.DefaultTranslator.TranslateControls(aControls);
		}

		public string f_translateString(string astrName, string astrDefault)
		{
			// The translator is fetched from the singleton on each call, so lookups follow
			// whichever translator it currently holds.
			return ManagedConnection.Instance.DefaultTranslator.GetString(astrName, astrDefault);
		}

	}

}
