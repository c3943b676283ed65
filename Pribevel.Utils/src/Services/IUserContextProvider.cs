namespace Pribevel.Utils.Services
{
	using System.Threading.Tasks;
	using Pribevel.Shared.IO;

	/// <summary>
	/// Asynchronously supplies a UserContext.
	/// </summary>
	public interface IUserContextProvider
	{
		Task<UserContext> GetUserContext();
	}
}
