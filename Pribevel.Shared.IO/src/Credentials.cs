namespace Pribevel.Shared.IO
{
    /// <summary>
    /// What a sign-in sends. HostName is the base URL of the server, e.g. http://127.0.0.1:5080.
    /// </summary>
    public class Credentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string Product { get; set; }

        public string HostName { get; set; }

        public string Version { get; set; }

        public string ProxyUri { get; set; }
    }
}
