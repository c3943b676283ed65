namespace Pribevel.Imaging.OCR
{
    /// <summary>
    /// One region of an image that OCR classifies; CompletedClassification lists the regions
    /// that succeeded and those that failed.
    /// </summary>
    public class RegionClassifier
    {
    }
}
