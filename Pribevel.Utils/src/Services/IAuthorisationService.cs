namespace Pribevel.Utils.Services
{
	using System.Threading.Tasks;

	/// <summary>
	/// Asynchronously answers whether access to a named workspace is authorised.
	/// </summary>
	public interface IAuthorisationService
	{
		Task<bool> IsAuthorised(string workspaceName);
	}
}
