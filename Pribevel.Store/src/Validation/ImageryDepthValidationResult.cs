/*
 * Declares an internal result type that has only an empty constructor.
 */
namespace Pribevel.Store.Validation
{
    internal class ImageryDepthValidationResult
    {
        public ImageryDepthValidationResult()
        {
        }
    }
}
