namespace Pribevel.Utils.Services
{
	using System.IO;
	using Pribevel.Shared.IO.Classes;

	/// <summary>
	/// Reads the EXIF summary of an image through ImageMetadataExtractor.
	/// </summary>
	public class ImageMetadataService : IImageMetadataService
	{
		public ImageMetadata ReadMetadata(string filename)
		{
			return ImageMetadataExtractor.Read(filename);
		}

		public ImageMetadata ReadMetadata(Stream image)
		{
			return ImageMetadataExtractor.Read(image);
		}
	}
}
