namespace Pribevel.Utils.Services
{
	using System.Threading.Tasks;
	using Pribevel.Shared.IO.Classes;
	using Pribevel.Utils.Helpers;

	/// <summary>
	/// A user may upload to a workspace that is in their user context and is not read-only.
	/// Names match ignoring case, as the local category tree does.
	/// </summary>
	public class AuthorisationService : IAuthorisationService
	{
		private readonly IUserContextProvider _userContextProvider;

		public AuthorisationService(IUserContextProvider userContextProvider)
		{
			_userContextProvider = userContextProvider;
		}

		public async Task<bool> IsAuthorised(string workspaceName)
		{
			var userContext = await _userContextProvider.GetUserContext();
			if (userContext == null)
			{
				return false;
			}

			foreach (Workspace workspace in userContext.Workspaces)
			{
				if (workspace.Name.EqualsIgnoreCase(workspaceName))
				{
					return !workspace.Readonly;
				}
			}

			return false;
		}
	}
}
