using RestSharp;
using RestSharp.Authenticators;
using System;

namespace RemoteClockingIntegration.Classes
{
    /// <summary>
    /// Used to manage all session related authenticator management for a REST request
    /// </summary>
    class SessionTokenAuthenticator : IAuthenticator
    {
        public void Authenticate(IRestClient client, IRestRequest request)
        {
            // for initiation of a new session, we don't need to include session token
            if (!(request.Method == Method.POST && request.Resource == "/session"))
            {
                String sessionToken = Program.SessionManager.ActiveSessionToken;
                // An empty token adds no header, so requests made before login go out
                // unauthenticated.
                if (sessionToken.Length > 0)
                {
                    request.AddHeader("authorization", sessionToken);
                }
            }
        }
    }
}
