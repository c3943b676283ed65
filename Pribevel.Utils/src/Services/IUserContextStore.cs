namespace Pribevel.Utils.Services
{
	using System.Threading.Tasks;
	using Pribevel.Shared.IO;

	/// <summary>
	/// Loads a stored UserContext and saves one, reporting success as a bool.
	/// </summary>
	public interface IUserContextStore
	{
		Task<UserContext> GetUserContext();

		Task<bool> Save(UserContext context);
	}
}
