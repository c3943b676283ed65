using System.IO;

namespace Pribevel.Mobile.Core.Services
{
    public interface IMobileFileSystemService
    {
        /// <summary>
        /// Asks the user where to save the file; the chosen uri arrives later as a
        /// SaveFileUriResponse message.
        /// </summary>
        void SaveFileUriRequest(string fileName, string mimeType);
        bool UriExists(string uriString);
        string GetFileNameFromUri(string uriString);
        bool DeleteFileByUri(string uriString);
        Stream RequestUriOutputStream(string uriString);
    }
}
