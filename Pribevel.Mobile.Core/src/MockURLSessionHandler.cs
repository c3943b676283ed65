/*
 * Implements the upload handler without touching the network or the file: every upload completes
 * at once with an empty HTTP 200 OK response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Sync;
using Pribevel.Sync;
namespace Pribevel.Mobile.Core
{
    public class MockURLSessionHandler: IURLSessionHandler
    {
        public Task<HttpResponseMessage> UploadFileTaskAsync(Uri requestUri, string filePath, string username, string password, Folders sessionType, int siteId, string text = null)
        {
            // The task is already completed, so awaiting callers continue without delay; every
            // argument, including path and credentials, is ignored.
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
        }
    }
}
