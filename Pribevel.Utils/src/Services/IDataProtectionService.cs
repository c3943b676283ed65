namespace Pribevel.Utils.Services
{
	using System.Security;

	/// <summary>
	/// Converts a SecureString to protected bytes and converts protected bytes back to a
	/// SecureString.
	/// </summary>
	public interface IDataProtectionService
	{
		byte[] Protect(SecureString secureString);

		SecureString Unprotect(byte[] bytes);
	}
}
