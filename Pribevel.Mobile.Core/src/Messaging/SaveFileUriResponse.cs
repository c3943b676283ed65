/*
 * Immutable reply that carries the URI of a saved file as a string.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public sealed class SaveFileUriResponse
    {
        public string UriString { get; }
        public SaveFileUriResponse(string uriString)
        {
            UriString = uriString;
        }
    }
}
