namespace Pribevel.Utils
{
	using System;
	using System.Threading.Tasks;
	using Pribevel.Shared.IO;

	/// <summary>
	/// Gives access to the API client and the state of the signed-in user.
	/// </summary>
	public interface IPribevelClientProvider
	{
		IClient Client { get; }

		Guid UserId { get; }

		string UserName { get; }

		string HostName { get; }

		[Obsolete("Use Pribevel.Utils.Services.IUserContextProvider")]
		Task<UserContext> GetUserContext();

		ResultCode? LastSignInResultCode { get; }

		/// <summary>
		/// When attemptSignin is true, this may try to sign in before it answers.
		/// </summary>
		Task<bool> IsOnlineAndSignedIn(bool attemptSignin = true);

		/// <summary>
		/// As only getter for UserId fails if SignIn hasn't been called
		/// </summary>
		Task<bool> IsSignedIn();

		/// <summary>
		/// Null credentials are allowed here, since it is the parameter's default.
		/// </summary>
		Task<bool> SignIn(Credentials credentials = null);

		Task<bool> SignOut();
	}
}
