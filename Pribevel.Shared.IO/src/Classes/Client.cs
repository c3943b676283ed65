/*
 * Wraps the server's JSON-over-HTTP API behind IClient. SignIn resets the host, proxy and shared
 * HttpClient, posts the credentials and keeps the returned token, user id and name. Every later
 * call goes through the private SendAsync, which adds the bearer token, applies an optional
 * timeout and turns transport failures, error statuses and undecodable JSON into Result codes.
 * Typed calls deserialise the body with JsonConvert, while DownloadImageToFile and GetProfiles
 * pass their own reader to stream the body to a file or return it as raw text. Uploads wrap the
 * image stream in ProgressStreamContent so the caller can follow the bytes sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pribevel.Shared.IO.Client;

namespace Pribevel.Shared.IO.Classes
{
    /// <summary>
    /// Talks JSON over HTTP to the server at Credentials.HostName. Sign-in returns a token that
    /// every later call carries as a bearer token. A failed connection gives
    /// ResultCode.ServerUnreachable, an error answer ResultCode.Failed (or Unauthorized) with the
    /// server's error code.
    /// </summary>
    public class Client : IClient
    {
        /// <summary>
        /// Created by SignIn and shared by every request; while it is null, SendAsync answers
        /// NotSignedIn without sending anything.
        /// </summary>
        private HttpClient _http;
        /// <summary>
        /// Kept from the last sign-in so that clients built by Direct go through the same proxy.
        /// </summary>
        private string _proxyUri;

        public string UserName { get; private set; }

        public Guid UserId { get; private set; }

        public string ApiToken { get; private set; }

        /// <summary>
        /// Null until the first SignIn; after that it holds the code of the last sign-in, including
        /// a failed one.
        /// </summary>
        public ResultCode? LastSignInResultCode { get; private set; }

        /// <summary>
        /// Always ends in "/", so request paths such as "api/signin" are appended to it directly.
        /// </summary>
        public string Host { get; private set; }

        public HttpClient Direct
        {
            get
            {
                // Each read builds a new client with its own handler, never the shared _http; the
                // bearer header is added only while a token is held.
                var client = CreateHttpClient(_proxyUri);
                if (ApiToken != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ApiToken);
                }

                return client;
            }
        }

        public async Task<bool> SignIn(Credentials credentials)
        {
            var hostName = credentials.HostName ?? string.Empty;
            Host = hostName.EndsWith("/") ? hostName : hostName + "/";
            _proxyUri = credentials.ProxyUri;
            // Releases the previous client and its handler before a new one replaces it on a
            // repeated sign-in.
            _http?.Dispose();
            _http = CreateHttpClient(_proxyUri);
            // Clearing the token first means the sign-in request carries no bearer header, because
            // SendAsync adds one only for a non-null token, and a failed sign-in leaves no token
            // behind.
            ApiToken = null;
            UserId = Guid.Empty;
            // Keeps the name that was sent even when sign-in fails; on success the server's name
            // replaces it if the answer has one.
            UserName = credentials.UserName;

            var body = new
            {
                userName = credentials.UserName,
                password = credentials.Password,
                product = credentials.Product,
                version = credentials.Version
            };
            // Sign-in has no timeout and cannot be cancelled by the caller.
            var result = await SendAsync<JObject>(HttpMethod.Post, "api/signin", JsonContent(body), CancellationToken.None, null);
            LastSignInResultCode = result.Code;

            // A body of JSON null is also treated as a failed sign-in.
            if (result.Code != ResultCode.Success || result.Value == null)
            {
                return false;
            }

            ApiToken = (string)result.Value["token"];
            UserId = (Guid)result.Value["userId"];
            // Falls back to the name that was sent when the answer has no userName.
            UserName = (string)result.Value["userName"] ?? credentials.UserName;
            return true;
        }

        public async Task SignOut()
        {
            if (ApiToken != null)
            {
                // The server is told only while a token is held, and the result is ignored, so the
                // local token and user id are cleared even if this call fails.
                await SendAsync<JObject>(HttpMethod.Post, "api/signout", null, CancellationToken.None, null);
            }

            ApiToken = null;
            UserId = Guid.Empty;
        }

        public async Task<bool> IsSessionValid()
        {
            if (ApiToken == null)
            {
                // Without a token no request is made.
                return false;
            }

            var result = await SendAsync<JObject>(HttpMethod.Get, "api/session", null, CancellationToken.None, null);
            // Any other code, ServerUnreachable included, counts as an invalid session.
            return result.Code == ResultCode.Success;
        }

        public Task<Result<UserContext>> GetUserContext()
        {
            return SendAsync<UserContext>(HttpMethod.Get, "api/usercontext", null, CancellationToken.None, null);
        }

        public Task<Result<List<Collection>>> SearchForCollection(CollectionQueryParameters parameters, CancellationToken cancellationToken, TimeSpan? timeout = null)
        {
            // The parameters go as the JSON body. When the optional timeout runs out the result is
            // ServerUnreachable, while a cancelled caller token throws.
            return SendAsync<List<Collection>>(HttpMethod.Post, "api/collections/search", JsonContent(parameters), cancellationToken, timeout);
        }

        public Task<Result<List<Imagery>>> SearchForImagery(ImageryQueryParameters parameters, CancellationToken cancellationToken, TimeSpan? timeout = null)
        {
            return SendAsync<List<Imagery>>(HttpMethod.Post, "api/imagery/search", JsonContent(parameters), cancellationToken, timeout);
        }

        public Task<Result<List<SurveyStation>>> SearchForSurveyStation(SurveyStationQueryParameters parameters, CancellationToken cancellationToken, TimeSpan? timeout = null)
        {
            return SendAsync<List<SurveyStation>>(HttpMethod.Post, "api/surveystations/search", JsonContent(parameters), cancellationToken, timeout);
        }

        public Task<Result<Collection>> AddCollection(CollectionUpdateParameters parameters, CancellationToken cancellationToken)
        {
            return SendAsync<Collection>(HttpMethod.Post, "api/collections", JsonContent(parameters), cancellationToken, null);
        }

        public Task<Result<ImageUpdateResult>> UploadImage(ImageUpdateParameters parameters, CancellationToken cancellationToken, Func<long, long, Task> onProgress = null)
        {
            // The "parameters" part carries the JSON fields, with dataStream left out by its
            // JsonIgnore, and the "file" part streams the bytes.
            var content = new MultipartFormDataContent();
            content.Add(JsonContent(parameters), "parameters");
            var file = new ProgressStreamContent(parameters.dataStream, onProgress);
            file.Headers.ContentType = new MediaTypeHeaderValue(parameters.mimeType ?? "application/octet-stream");
            // Path.GetFileName strips any directories so only the bare name is sent; a null name
            // is sent as "image".
            content.Add(file, "file", Path.GetFileName(parameters.imageFileName ?? "image"));

            return SendAsync<ImageUpdateResult>(HttpMethod.Post, "api/images", content, cancellationToken, null);
        }

        public Task<Result<object>> SetImageAttributes(Guid imageId, string groupName, object attributeData, CancellationToken cancellationToken)
        {
            // A string already holds the JSON to send; anything else is serialised.
            var json = attributeData as string ?? JsonConvert.SerializeObject(attributeData);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // The group name is escaped so spaces or slashes stay within one path segment.
            return SendAsync<object>(HttpMethod.Put, $"api/images/{imageId}/attributes/{Uri.EscapeDataString(groupName)}", content, cancellationToken, null);
        }

        public Task<Result<ImageProperties>> GetImageProperties(Guid imageId, CancellationToken cancellationToken)
        {
            return SendAsync<ImageProperties>(HttpMethod.Get, $"api/images/{imageId}/properties", null, cancellationToken, null);
        }

        public Task<Result<Imagery>> UpdateImagery(ImageryUpdateParameters parameters, CancellationToken cancellationToken)
        {
            return SendAsync<Imagery>(HttpMethod.Post, "api/imagery", JsonContent(parameters), cancellationToken, null);
        }

        public Task<Result<string>> DownloadImageToFile(ImageQueryParameters parameters, string fileNameWithoutExtension, CancellationToken cancellationToken)
        {
            // Reads the response itself instead of deserialising JSON, so the file extension can
            // come from the answer's content type.
            return SendAsync(HttpMethod.Get, $"api/imagery/{parameters.imageryId}/images/{parameters.imageTypeId}", null, cancellationToken, null,
                async response =>
                {
                    // Example: "C:\out\core1" with image/png becomes "C:\out\core1.png"; an
                    // unmapped or missing type adds no extension.
                    var path = fileNameWithoutExtension + ExtensionOf(response.Content.Headers.ContentType?.MediaType);
                    using (var source = await response.Content.ReadAsStreamAsync())
                    using (var target = File.Create(path))
                    {
                        // File.Create overwrites an existing file. The copy runs in 81920-byte
                        // blocks and stops when the caller's token is cancelled.
                        await source.CopyToAsync(target, 81920, cancellationToken);
                    }

                    return path;
                });
        }

        public Task<Result<string>> GetProfiles(string filter)
        {
            // A null filter is sent as an empty one. The body is returned as text without being
            // parsed.
            return SendAsync(HttpMethod.Get, "api/profiles?filter=" + Uri.EscapeDataString(filter ?? string.Empty), null, CancellationToken.None, null,
                response => response.Content.ReadAsStringAsync());
        }

        private Task<Result<T>> SendAsync<T>(HttpMethod method, string path, HttpContent content, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            // The whole body is read as a string and then deserialised; malformed JSON becomes
            // DecodeError in the overload below.
            return SendAsync(method, path, content, cancellationToken, timeout,
                async response => JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync()));
        }

        /// <summary>
        /// Sends one request; a 2xx answer is read by readValue, any other answer gives its error
        /// code and message. Cancellation by the caller's token is thrown, a timeout or a failed
        /// connection gives ServerUnreachable.
        /// </summary>
        private async Task<Result<T>> SendAsync<T>(HttpMethod method, string path, HttpContent content, CancellationToken cancellationToken, TimeSpan? timeout, Func<HttpResponseMessage, Task<T>> readValue)
        {
            // _http is null only before the first SignIn; SignOut leaves it set, so requests after
            // a sign-out are still sent, just without a bearer header.
            if (_http == null)
            {
                return new Result<T> { Code = ResultCode.Unauthorized, Error = ApiErrorCodes.NotSignedIn, Message = "Not signed in." };
            }

            // Disposing the request also disposes its content, such as the multipart upload. The
            // linked source lets either the caller's token or the timeout cancel the send.
            using (var request = new HttpRequestMessage(method, Host + path) { Content = content })
            using (var cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                if (ApiToken != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ApiToken);
                }
                if (timeout.HasValue)
                {
                    // Without a timeout only the caller's token can stop the request, since the
                    // HttpClient timeout is infinite.
                    cancellation.CancelAfter(timeout.Value);
                }

                HttpResponseMessage response;
                try
                {
                    // ResponseHeadersRead returns once the headers arrive so downloads stream
                    // rather than buffer; the timeout therefore covers only the wait for headers,
                    // not the reading of the body.
                    response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellation.Token);
                }
                catch (Exception ex) when (ex is HttpRequestException || (ex is OperationCanceledException && !cancellationToken.IsCancellationRequested))
                {
                    // Reached for connection errors and for cancellation the caller did not ask
                    // for, that is, the timeout; a cancelled caller token rethrows instead.
                    return new Result<T> { Code = ResultCode.ServerUnreachable, Error = ApiErrorCodes.Other, Message = ex.Message };
                }

                using (response)
                {
                    // An error body is read for its code and message; 401 maps to Unauthorized and
                    // every other non-2xx status to Failed.
                    if (!response.IsSuccessStatusCode)
                    {
                        var (error, message) = ReadError(await response.Content.ReadAsStringAsync(), response.StatusCode);
                        return new Result<T>
                        {
                            Code = response.StatusCode == HttpStatusCode.Unauthorized ? ResultCode.Unauthorized : ResultCode.Failed,
                            Error = error,
                            Message = message
                        };
                    }

                    try
                    {
                        // readValue runs inside the using, so the response is disposed only after
                        // it is read. Only JsonException becomes DecodeError; I/O errors from
                        // reading the body or writing a file propagate.
                        return new Result<T> { Code = ResultCode.Success, Value = await readValue(response) };
                    }
                    catch (JsonException ex)
                    {
                        return new Result<T> { Code = ResultCode.Failed, Error = ApiErrorCodes.DecodeError, Message = ex.Message };
                    }
                }
            }
        }

        /// <summary>
        /// Error answers are {"error":"&lt;ApiErrorCodes name&gt;","message":"…"}; an unknown name
        /// or body gives Unknown.
        /// </summary>
        private static (ApiErrorCodes, string) ReadError(string text, HttpStatusCode status)
        {
            try
            {
                var json = JObject.Parse(text);
                // The match ignores case, and a missing or unknown name leaves error at None.
                // Example: "noPermissions" gives NoPermissions, while "Success" parses to None and
                // is reported as Unknown.
                Enum.TryParse((string)json["error"], true, out ApiErrorCodes error);
                return (error == ApiErrorCodes.None ? ApiErrorCodes.Unknown : error, (string)json["message"]);
            }
            catch (JsonException)
            {
                // An empty or non-JSON body, such as an HTML error page, gives a message like "404
                // NotFound".
                return (ApiErrorCodes.Unknown, $"{(int)status} {status}");
            }
        }

        private static string ExtensionOf(string mimeType)
        {
            // Only these three types are mapped; any other type, or null, gives no extension.
            switch (mimeType)
            {
                case "image/jpeg":
                    return ".jpg";
                case "image/tiff":
                    return ".tif";
                case "image/png":
                    return ".png";
                default:
                    return string.Empty;
            }
        }

        private static StringContent JsonContent(object body)
        {
            // Every JSON body is sent as UTF-8 with content type application/json.
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        private static HttpClient CreateHttpClient(string proxyUri)
        {
            var handler = new HttpClientHandler();
            // A proxy is set only for a non-empty URI; otherwise the handler's default proxy
            // settings apply.
            if (!string.IsNullOrEmpty(proxyUri))
            {
                handler.Proxy = new WebProxy(proxyUri);
                handler.UseProxy = true;
            }

            // The infinite timeout replaces HttpClient's 100-second default, so per-call timeouts
            // come only from the linked token in SendAsync.
            return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        }

        /// <summary>
        /// Sends a stream in blocks, reporting the bytes sent so far and the total after each.
        /// </summary>
        private class ProgressStreamContent : HttpContent
        {
            private readonly Stream _stream;
            private readonly Func<long, long, Task> _onProgress;
            /// <summary>
            /// Bytes left from the stream's position at construction, or -1 when the stream cannot
            /// seek.
            /// </summary>
            private readonly long _total;

            public ProgressStreamContent(Stream stream, Func<long, long, Task> onProgress)
            {
                _stream = stream;
                _onProgress = onProgress;
                // Example: a 5000-byte stream at position 1000 gives 4000, since reading starts
                // from the current position.
                _total = stream.CanSeek ? stream.Length - stream.Position : -1;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var buffer = new byte[81920];
                long sent = 0;
                int read;
                while ((read = await _stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read);
                    sent += read;
                    if (_onProgress != null)
                    {
                        // Example: a 200000-byte seekable stream reports (81920, 200000), (163840,
                        // 200000) and (200000, 200000); with an unknown total, the total reported
                        // equals the bytes sent so far.
                        await _onProgress(sent, _total < 0 ? sent : _total);
                    }
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _total;
                // A seekable source gives the content a length; otherwise none is offered.
                return _total >= 0;
            }
        }
    }
}
