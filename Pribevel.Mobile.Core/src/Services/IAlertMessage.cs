/*
 * Contract for showing a text alert in a long or short variant.
 */
namespace Pribevel.Mobile.Core.Services
{
    public interface IAlertMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
