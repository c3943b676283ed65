namespace Pribevel.Utils.Services
{
	using System.Threading.Tasks;
	using Pribevel.Shared.IO;

	/// <summary>
	/// Fetches the user context from the cloud while online and signed in, and keeps it in the
	/// store. Offline, or when the fetch fails, the stored context is returned (null if none).
	/// </summary>
	public class UserContextProvider : IUserContextProvider
	{
		private readonly IPribevelClientProvider _clientProvider;
		private readonly IUserContextStore _userContextStore;

		public UserContextProvider(IPribevelClientProvider clientProvider, IUserContextStore userContextStore)
		{
			_clientProvider = clientProvider;
			_userContextStore = userContextStore;
		}

		public async Task<UserContext> GetUserContext()
		{
			if (await _clientProvider.IsOnlineAndSignedIn(false))
			{
				var result = await _clientProvider.Client.GetUserContext();
				if (result.Code == ResultCode.Success)
				{
					await _userContextStore.Save(result.Value);
					return result.Value;
				}
			}

			return await _userContextStore.GetUserContext();
		}
	}
}
