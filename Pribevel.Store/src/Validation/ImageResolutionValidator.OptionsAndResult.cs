/*
 * Defines the options and result of an image resolution check: a file name with two cutoffs
 * defaulting to 2000, and the measured width and height with validity and any exception.
 */
namespace Pribevel.Store.Validation
{
    public class ImageResolutionValidatorOptions
    {    
        public string FileName { get; set; }
        public int LowResCutOff { get; set; } = 2000;
        public int LowSizeCutOff { get; set; } = 2000;
    }

    public class ImageResolutionValidatorResult : IValidatorResult
    {      
        public int ActualWidth { get; set; }
        public int ActualHeight { get; set; }
        public bool IsValid { get; set; }
        public bool HasError => Exception != null;
        public System.Exception Exception { get; set; }
    }
}
