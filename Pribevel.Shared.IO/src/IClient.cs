using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Shared.IO.Classes;
using Pribevel.Shared.IO.Client;

namespace Pribevel.Shared.IO
{
    /// <summary>
    /// The cloud API: sign-in, the user context, searches and uploads. Every call returns a
    /// result carrying a code; a host that cannot be reached gives ResultCode.ServerUnreachable.
    /// </summary>
    public interface IClient
    {
        string UserName { get; }

        Guid UserId { get; }

        string ApiToken { get; }

        ResultCode? LastSignInResultCode { get; }

        /// <summary>
        /// Base URL of the server, ending in "/".
        /// </summary>
        string Host { get; }

        /// <summary>
        /// A new HttpClient carrying the session token; the caller owns and disposes it.
        /// </summary>
        HttpClient Direct { get; }

        Task<bool> SignIn(Credentials credentials);

        Task SignOut();

        Task<bool> IsSessionValid();

        Task<Result<UserContext>> GetUserContext();

        Task<Result<List<Collection>>> SearchForCollection(CollectionQueryParameters parameters, CancellationToken cancellationToken, TimeSpan? timeout = null);

        Task<Result<List<Imagery>>> SearchForImagery(ImageryQueryParameters parameters, CancellationToken cancellationToken, TimeSpan? timeout = null);

        Task<Result<List<SurveyStation>>> SearchForSurveyStation(SurveyStationQueryParameters parameters, CancellationToken cancellationToken, TimeSpan? timeout = null);

        Task<Result<Collection>> AddCollection(CollectionUpdateParameters parameters, CancellationToken cancellationToken);

        /// <summary>
        /// onProgress receives the bytes sent so far and the total.
        /// </summary>
        Task<Result<ImageUpdateResult>> UploadImage(ImageUpdateParameters parameters, CancellationToken cancellationToken, Func<long, long, Task> onProgress = null);

        /// <summary>
        /// Stores attributeData under the group name of the image. A string is sent as the JSON it
        /// holds, any other object is serialised.
        /// </summary>
        Task<Result<object>> SetImageAttributes(Guid imageId, string groupName, object attributeData, CancellationToken cancellationToken);

        Task<Result<ImageProperties>> GetImageProperties(Guid imageId, CancellationToken cancellationToken);

        Task<Result<Imagery>> UpdateImagery(ImageryUpdateParameters parameters, CancellationToken cancellationToken);

        /// <summary>
        /// Writes the image to fileNameWithoutExtension plus the extension of its mime type and
        /// returns the full path written.
        /// </summary>
        Task<Result<string>> DownloadImageToFile(ImageQueryParameters parameters, string fileNameWithoutExtension, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the JSON text {"profiles":[{"id","name","definition"}]} of the profiles whose
        /// definition version matches the filter (all when the filter is empty).
        /// </summary>
        Task<Result<string>> GetProfiles(string filter);
    }
}
