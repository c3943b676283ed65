// Stand-in for Xamarin.Essentials.Share: there is no share sheet, so the request is written to the
// trace log for the host to read.
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Trace.WriteLine($"Share: {request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }
}
