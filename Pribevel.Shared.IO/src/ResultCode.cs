namespace Pribevel.Shared.IO
{
    /// <summary>
    /// Success, OK and Ok are one value under the names the callers use.
    /// </summary>
    public enum ResultCode
    {
        Success = 0,
        OK = Success,
        Ok = Success,

        /// <summary>
        /// The server answered with an error; Result.Error tells which.
        /// </summary>
        Failed,

        /// <summary>
        /// Wrong user name or password, or no valid session.
        /// </summary>
        Unauthorized,

        Offline,

        ServerUnreachable
    }
}
