using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.Sync
{
    /// <summary>
    /// Uploads one file to the given address as a session of the given kind.
    /// </summary>
    public interface IURLSessionHandler
    {
        Task<HttpResponseMessage> UploadFileTaskAsync(Uri requestUri, string filePath, string username, string password, Folders sessionType, int siteId, string text = null);
    }
}
