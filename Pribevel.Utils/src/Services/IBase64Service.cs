namespace Pribevel.Utils.Services
{
	/// <summary>
	/// Computes the MD5 hash of a file and returns it as Base64 text.
	/// </summary>
	public interface IBase64Service
	{
		string GetMD5Base64HashFromFile(string fileName);
	}
}
