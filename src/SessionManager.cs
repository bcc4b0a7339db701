namespace RemoteClockingIntegration.Classes
{
    /// <summary>
    /// Holds the session token that SessionTokenAuthenticator adds to each request.
    /// </summary>
    public class SessionManager
    {
        public string ActiveSessionToken { get; set; } = "";
    }
}
