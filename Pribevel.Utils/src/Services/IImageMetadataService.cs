namespace Pribevel.Utils.Services
{
	using System.IO;
	using Pribevel.Shared.IO.Classes;

	/// <summary>
	/// Reads image metadata either from a file path or from an open stream.
	/// </summary>
	public interface IImageMetadataService
	{
		ImageMetadata ReadMetadata(string filename);

		ImageMetadata ReadMetadata(Stream image);
	}
}
