namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// Navigation parameter of the ImageMenuAttributesViewModel; it carries no values.
    /// </summary>
    public class ImageMenuAttributesViewModelConfig
    {
    }
}
