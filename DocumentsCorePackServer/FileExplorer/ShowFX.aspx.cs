using System;
using System.Text;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ___codefort;

namespace DocumentsCorePackServer.FileExplorer
{
    public class ShowFX : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Image Image2;
        protected System.Web.UI.WebControls.Label lblHome;
        protected System.Web.UI.WebControls.Image Image1;
        protected System.Web.UI.WebControls.Label lblOpen;
        protected System.Web.UI.HtmlControls.HtmlTableCell uploadDocumentTd;
        protected System.Web.UI.WebControls.Image Image3;
        protected System.Web.UI.WebControls.Label lblUpload;
        protected System.Web.UI.HtmlControls.HtmlGenericControl fxIFrame;

        /// <summary>
        /// typeName and recordId start empty so SetVars still emits '' when Page_Load returns
        /// before reading typename and id.
        /// </summary>
        private string typeName = string.Empty;
        private string recordId = string.Empty;
        private string serverUrl;
        /// <summary>
        /// False unless the IsPolaris query value parses as a boolean.
        /// </summary>
        private bool isPolarisClient;

        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("ShowFX.Render")]
		protected override void Render(HtmlTextWriter writer)
        {
            // As in Page_Load, logging runs only when this debug object was started.
            __n534fb88963f832f3282eb4c5 debug = null;
            if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0())
            {
                debug = __n78f6b603b4e1acf29ab25904.__ncca449496087084f8b87bc16().StartMemberDebugging("ShowFX.Render");
            }

            try
            {

                // added to add query string orgname as session var
                try
                {
                    Session["ORGNAME"] = Request.QueryString["orgname"];
                    Session["SERVERURL"] = Request.QueryString["crmServerUrl"];
                }
                catch (Exception)
                {
                }

                StringBuilder sb = new StringBuilder();
                StringWriter stringWriter = new StringWriter(sb);
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

                string crmServerUrl = Request.QueryString["crmServerUrl"];
                if (string.IsNullOrEmpty(crmServerUrl))
                {
                    // Redirect with false does not end the request, so the return that follows is
                    // what stops rendering; the response carries only the redirect.
                    Response.Redirect("./../error.aspx?errnum=0&desc=QueryString missing: crmServerName&crmServerUrl=" + crmServerUrl, false);
                    return;
                }

                if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Information("crmservername: " + crmServerUrl);
                }

                // Assigned here too because Page_Load returns before setting serverUrl when
                // orgname is missing, and the rewrite below still needs it.
                serverUrl = crmServerUrl;
                base.Render(htmlWriter);
                string html = sb.ToString();

				if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Information("***********render before replace: " + html);
                }

                // For crmServerUrl S, '/WebResources/alvoria_a.css' becomes
                // 'S/WebResources/alvoria_a.css', in both the plain and the &#47; entity form.
                string encodedServerUrl = HttpUtility.HtmlEncode(serverUrl);
                html = html.Replace("/WebResources/alvoria_", encodedServerUrl + "/WebResources/alvoria_");
                html = html.Replace("&#47;WebResources&#47;alvoria_", encodedServerUrl + "&#47;WebResources&#47;alvoria_");

                if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Information("***********render after replace: " + html);
                }

                writer.Write(html);

				if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Information("finished");
                }
            }
            catch (Exception ex)
            {

                if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Error(ex);
                    for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                        debug.InnerError(innerEx);
                    debug.LastException = ex;
                }
                
				// Rethrown only when __n7cfb134ca6b95344282fea8e returns true; otherwise nothing
				// is written if the failure came before writer.Write.
				if (__n78f6b603b4e1acf29ab25904.__n7cfb134ca6b95344282fea8e())
                    throw;

                if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.StopMemberDebugging();
                }

            }
		}
        /// <summary>
        /// Emits a script statement declaring crmServerUrl from serverUrl, encoded for a
        /// single-quoted literal; its value depends on whether Page_Load or Render has already set
        /// the field.
        /// </summary>
        public string AccessibleCrmServerName()
        {
            return "var crmServerUrl = '" + HttpUtility.JavaScriptStringEncode(serverUrl) + "';";
        }
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("ShowFX.Page_Load")]
        protected void Page_Load(object sender, EventArgs e)
        {
            __n534fb88963f832f3282eb4c5 debug = null;
            if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0())
            {
                debug = __n78f6b603b4e1acf29ab25904.__ncca449496087084f8b87bc16().StartMemberDebugging("ShowFX.Page_Load");
            }

            try
            {
                // added to add query string orgname as session var
                try
                {
                    Session["ORGNAME"] = Request.QueryString["orgname"];
                    Session["SERVERURL"] = Request.QueryString["crmServerUrl"];
                }
                catch (Exception)
                {
                }

                string orgName = Request.QueryString["orgname"];
                // Without orgname the iframe source, labels, upload visibility and DataBind are
                // all skipped, so the page renders with its markup defaults.
                if (string.IsNullOrEmpty(orgName))
                {
                    return;
                }

                if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Information("orgname: " + orgName);
                }

                Session["ORGNAME"] = orgName;
                string crmServerUrl = Request.QueryString["crmServerUrl"];
                serverUrl = crmServerUrl;
                string fromUrl = "file:///" + Request.QueryString["url"];
                typeName = Request.QueryString["typename"];
                recordId = Request.QueryString["id"];

                fxIFrame.Attributes["src"] = fromUrl;

                try
                {
                    string isPolaris = Request.QueryString["IsPolaris"];
                    if (!string.IsNullOrEmpty(isPolaris))
                    {
                        // Convert.ToBoolean accepts only true or false in any case; other text
                        // throws, the empty catch swallows it and isPolarisClient stays false.
                        this.isPolarisClient = Convert.ToBoolean(isPolaris);
                    }
                }
                catch
                {
                }

                // Each label gets the result of f_translateString for a key and an English text.
                lblHome.Text = Controller.Instance.Translation.f_translateString("fxHome", "Open root directory");
                lblOpen.Text = Controller.Instance.Translation.f_translateString("fxOpenInEx", "Open in Explorer");
                lblUpload.Text = Controller.Instance.Translation.f_translateString("ufButtonDsc", "Upload File");

                bool isSolrotra = false;
                try
                {
					if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                    {
                        debug.Information("check IsSolrotra");
                    }

                    // A missing or unparsable IsSolrotra entry lands in the catch, which only
                    // logs, leaving the upload cell visible.
                    isSolrotra = Convert.ToBoolean(Controller.Instance.f_GetWebConfigEntry("IsSolrotra"));

					if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                    {
                        debug.Information("IsSolrotra: " + isSolrotra);
                    }
                }
                catch (Exception ex)
                {
					if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                    {
                        debug.Information("error check IsSolrotra: " + ex.Message);
                    }
                }

                if (isSolrotra)
                {
                    uploadDocumentTd.Style["display"] = "none";
                }                    

                // Data binding runs last, after every field and control it may read has been set.
                this.Page.DataBind();

				if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Information("finished");
                }

            }
            catch (Exception ex)
            {

                if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Error(ex);
                    for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                        debug.InnerError(innerEx);
                    debug.LastException = ex;
                }

				// As in Render, the exception propagates only when __n7cfb134ca6b95344282fea8e
				// returns true.
				if (__n78f6b603b4e1acf29ab25904.__n7cfb134ca6b95344282fea8e())
                    throw;

				if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.Information("ExceptionHandling returning");
                }
            }
            finally
            {
				if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
                {
                    debug.StopMemberDebugging();
                }

            }
        }

        /// <summary>
        /// Returns the iframe source as a script statement; if Page_Load returned early the
        /// attribute was never set.
        /// </summary>
        public string GetIframeSrc()
        {
            string src = HttpUtility.JavaScriptStringEncode(fxIFrame.Attributes["src"]);
            return "var iframeSrc = '" + src + "';";
        }

        public string SetVars()
        {
            // Example: typename 'account', id '42' and IsPolaris 'true' give "_type = 'account';
            // _id = '42'; _orgname = '…'; _isPolaris = true;". _orgname comes from the
            // controller's managed connection rather than the query string, and ToLower turns True
            // or False into JavaScript literals.
            return "_type = '" + HttpUtility.JavaScriptStringEncode(typeName) + "'; _id = '" + HttpUtility.JavaScriptStringEncode(recordId) + "'; _orgname = '" + HttpUtility.JavaScriptStringEncode(Controller.Instance.ManagedConnection.InitParameters.OrganisationName) + "'; _isPolaris = " + this.isPolarisClient.ToString().ToLower() + ";";
        }
    }
}
