namespace Pribevel.Utils.Models
{
    /// <summary>
    /// The values read from, or written into, an image file name by IImageFileNameService.
    /// </summary>
    public class ImageFileNameInfo
    {
    }
}
