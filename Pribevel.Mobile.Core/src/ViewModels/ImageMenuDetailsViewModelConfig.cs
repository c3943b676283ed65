namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// Navigation parameter of the ImageMenuDetailsViewModel; it carries no values.
    /// </summary>
    public class ImageMenuDetailsViewModelConfig
    {
    }
}
