namespace Pribevel.Utils.Services
{
	using System;
	using System.IO;
	using System.Security.Cryptography;

	/// <summary>
	/// MD5 of a file's bytes as Base64 text, the form the cloud reports as an image checksum.
	/// </summary>
	public class Base64Service : IBase64Service
	{
		public string GetMD5Base64HashFromFile(string fileName)
		{
			using (var md5 = MD5.Create())
			using (var stream = File.OpenRead(fileName))
			{
				return Convert.ToBase64String(md5.ComputeHash(stream));
			}
		}
	}
}
