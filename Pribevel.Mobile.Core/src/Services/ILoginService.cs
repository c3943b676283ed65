/*
 * Sign-in contract: SignIn takes a NetworkCredential and a remember flag and yields a Guid, while
 * SignOut yields a bool.
 */
namespace Pribevel.Mobile.Core.Services
{
    #region Using Directives

    using System.Net;
    using System.Threading.Tasks;
    using Pribevel.Mobile.Core.Profiles;

    #endregion

    public interface ILoginService
    {
        string PribevelUserName { get; }
        bool ManualSignOut { get; }
        /// <summary>
        /// The username is optional and defaults to null.
        /// </summary>
        LastLoginModel GetLastLogin(string username = null);
        Task<System.Guid> SignIn(NetworkCredential credentials, bool rememberMe);
        Task<bool> SignOut();
    }
}
