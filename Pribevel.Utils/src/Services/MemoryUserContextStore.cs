namespace Pribevel.Utils.Services
{
	using System.Threading.Tasks;
	using Pribevel.Shared.IO;

	/// <summary>
	/// Keeps the last saved user context in memory, for as long as the app runs.
	/// </summary>
	public class MemoryUserContextStore : IUserContextStore
	{
		private UserContext _userContext;

		public Task<UserContext> GetUserContext()
		{
			return Task.FromResult(_userContext);
		}

		public Task<bool> Save(UserContext context)
		{
			_userContext = context;
			return Task.FromResult(true);
		}
	}
}
