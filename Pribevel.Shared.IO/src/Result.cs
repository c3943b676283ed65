namespace Pribevel.Shared.IO
{
    /// <summary>
    /// The outcome of a client call. Error is ApiErrorCodes.None on success.
    /// </summary>
    public class Result<T>
    {
        public ResultCode Code { get; set; }

        public T Value { get; set; }

        public ApiErrorCodes Error { get; set; } = ApiErrorCodes.None;

        public string Message { get; set; }
    }
}
