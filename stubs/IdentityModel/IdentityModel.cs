// Stand-in for the federation library (WIF) that the web app's Global.asax.cs names: only the members it
// calls, written from that file. Nothing here signs anyone in; the web app registers none of the sign-in
// modules, so nothing creates a service configuration and nothing raises these events.
using System;
using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Web.Configuration;

namespace Microsoft.IdentityModel.Tokens
{
    public abstract class SecurityTokenHandler
    {
    }

    /// <summary>
    /// The handler of session tokens, protecting its cookies with the transforms given.
    /// </summary>
    public class SessionSecurityTokenHandler : SecurityTokenHandler
    {
        private readonly ReadOnlyCollection<Microsoft.IdentityModel.Web.CookieTransform> transforms;

        public SessionSecurityTokenHandler(ReadOnlyCollection<Microsoft.IdentityModel.Web.CookieTransform> transforms)
        {
            this.transforms = transforms;
        }
    }

    public class SecurityTokenHandlerCollection : Collection<SecurityTokenHandler>
    {
        /// <summary>
        /// Puts the handler in place of the one of its type, or adds it.
        /// </summary>
        public void AddOrReplace(SecurityTokenHandler handler)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].GetType() == handler.GetType())
                {
                    this[i] = handler;
                    return;
                }
            }
            Add(handler);
        }
    }
}

namespace Microsoft.IdentityModel.Web.Configuration
{
    public class ServiceConfiguration
    {
        public ServiceConfiguration()
        {
            SecurityTokenHandlers = new SecurityTokenHandlerCollection();
        }

        public X509Certificate2 ServiceCertificate { get; set; }

        public SecurityTokenHandlerCollection SecurityTokenHandlers { get; private set; }
    }

    public class ServiceConfigurationCreatedEventArgs : EventArgs
    {
        public ServiceConfiguration ServiceConfiguration { get; private set; }
    }
}

namespace Microsoft.IdentityModel.Web
{
    public static class FederatedAuthentication
    {
        public static event EventHandler<ServiceConfigurationCreatedEventArgs> ServiceConfigurationCreated;
    }

    /// <summary>
    /// A step that encodes and decodes the session cookie.
    /// </summary>
    public abstract class CookieTransform
    {
    }

    public class DeflateCookieTransform : CookieTransform
    {
    }

    public class RsaEncryptionCookieTransform : CookieTransform
    {
        private readonly X509Certificate2 certificate;

        public RsaEncryptionCookieTransform(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }
    }

    public class RsaSignatureCookieTransform : CookieTransform
    {
        private readonly X509Certificate2 certificate;

        public RsaSignatureCookieTransform(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }
    }

    /// <summary>
    /// The sign-in request sent to the identity provider: where to come back to, and how to sign in.
    /// </summary>
    public class SignInRequestMessage
    {
        public string Reply { get; set; }

        public string AuthenticationType { get; set; }
    }

    public class RedirectingToIdentityProviderEventArgs : EventArgs
    {
        public SignInRequestMessage SignInRequestMessage { get; private set; }
    }
}
