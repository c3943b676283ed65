namespace Pribevel.Shared.IO.Client
{
    /// <summary>
    /// What the server holds for an image: its size in bytes and the Base64 MD5 of its bytes.
    /// </summary>
    public class ImageProperties
    {
        public long fileSize { get; set; }

        public string checksum { get; set; }
    }
}
