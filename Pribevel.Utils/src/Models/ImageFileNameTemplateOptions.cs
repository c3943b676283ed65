namespace Pribevel.Utils.Models
{
    /// <summary>
    /// Chooses which image file-name templates IImageFileNameService returns.
    /// </summary>
    public class ImageFileNameTemplateOptions
    {
    }
}
