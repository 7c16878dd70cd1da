/*
 * Configures WS-Federation sign-in for the web application. At startup it hooks the federation
 * configuration so that session cookies are compressed, encrypted and signed with the service
 * certificate. Before each redirect to the identity provider, it sets the reply address and, when
 * the query string asks for one, the authentication type. The hook must be subscribed in
 * Application_Start, before the federation configuration is first created; otherwise the
 * replacement session handler is never registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Web;
using Microsoft.IdentityModel.Web.Configuration;

namespace DocumentsCorePackServer
{
 public class Global : System.Web.HttpApplication
 {

        /// <summary>
        /// Replaces the session token handler with one whose cookie transforms run in list order
        /// when a cookie is written (deflate, then RSA-encrypt, then RSA-sign) and in reverse when
        /// it is read. Any instance holding the same service certificate can therefore read the
        /// cookie.
        /// </summary>
        private static void OnServiceConfigurationCreated(object sender, ServiceConfigurationCreatedEventArgs e)
        {
            // Use the <serviceCertificate> to protect the cookies that are sent to the client.
            List<CookieTransform> sessionTransforms =
              new List<CookieTransform>(new CookieTransform[]
    {
      new DeflateCookieTransform(),
      new RsaEncryptionCookieTransform(e.ServiceConfiguration.ServiceCertificate),
      new RsaSignatureCookieTransform(e.ServiceConfiguration.ServiceCertificate) });

            SessionSecurityTokenHandler sessionHandler = new SessionSecurityTokenHandler(sessionTransforms.AsReadOnly());
            e.ServiceConfiguration.SecurityTokenHandlers.AddOrReplace(sessionHandler);
        }

        void WSFederationAuthenticationModule_RedirectingToIdentityProvider(object sender, RedirectingToIdentityProviderEventArgs e)
        {
            var request = HttpContext.Current.Request;

            Uri url = request.Url;

            var realm = new System.Text.StringBuilder();
            realm.Append(url.Scheme);
            realm.Append("://");

            // This is required to stop Azure appending the 80 port to the url
            realm.Append(request.Headers["Host"] ?? url.Authority);

            realm.Append(request.ApplicationPath);
            if (!request.ApplicationPath.EndsWith("/"))
                realm.Append("/");

            e.SignInRequestMessage.Reply = realm.ToString();


            // formsAuth=true, in any letter case, asks for password authentication, and any other
            // value asks for Windows authentication. Without the parameter, the authentication
            // type is left unchanged.
            string formsAuthParam = HttpContext.Current.Request.QueryString["formsAuth"];

            if (formsAuthParam != null)
            {
                if (formsAuthParam.ToLower() == "true")
                {
                    e.SignInRequestMessage.AuthenticationType = @"urn:oasis:names:tc:SAML:1.0:am:password";
                }
                else
                {
                    e.SignInRequestMessage.AuthenticationType = @"urn:federation:authentication:windows";
                }
            }

            
        }


        void Application_Start(object sender, EventArgs e)
        {
            // Code that runs on application startup
            ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive = Controller.Debug;
                // The handler is static, so subscribing it keeps no reference to this
                // HttpApplication instance.
                FederatedAuthentication.ServiceConfigurationCreated += OnServiceConfigurationCreated;
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            // Code that runs when a new session is started

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {
            // Code that runs when an unhandled error occurs

        }

        protected void Session_End(object sender, EventArgs e)
        {
            // Code that runs when a session ends. 
            // Note: The Session_End event is raised only when the sessionstate mode
            // is set to InProc in the Web.config file. If session mode is set to StateServer 
            // or SQLServer, the event is not raised.

        }

        protected void Application_End(object sender, EventArgs e)
        {
            //  Code that runs on application shutdown

        }
    }
}
