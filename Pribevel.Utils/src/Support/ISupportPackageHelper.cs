/*
 * Asynchronously writes a support package to a file, with an optional description and optional
 * JPEG bytes.
 */
namespace Pribevel.Utils.Support
{
	using System.Threading.Tasks;

	public interface ISupportPackageHelper
	{
		Task GenerateSupportPackageAsync(string filename, string description = "", byte[] jpegBytes = null);
	}
}
