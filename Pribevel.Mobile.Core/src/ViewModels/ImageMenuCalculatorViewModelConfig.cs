namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// Navigation parameter of the ImageMenuCalculatorViewModel; it carries no values.
    /// </summary>
    public class ImageMenuCalculatorViewModelConfig
    {
    }
}
