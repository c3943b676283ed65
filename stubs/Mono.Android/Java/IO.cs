// Stand-in for Java.IO.File, Java.Util.Locale and Java.Nio.ByteBuffer (Mono.Android) over System.IO.
using System.Globalization;
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child))
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
            {
                System.IO.File.Delete(Path);
                return true;
            }
            if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
            {
                Directory.Delete(Path);
                return true;
            }
            return false;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        internal Locale(CultureInfo culture)
        {
            Culture = culture;
        }

        internal CultureInfo Culture { get; }

        public static Locale Default => new Locale(CultureInfo.CurrentCulture);

        public override string ToString() => Culture.Name.Replace('-', '_');
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        readonly byte[] data;
        int position;

        internal ByteBuffer(byte[] data)
        {
            this.data = data;
        }

        public int Remaining() => data.Length - position;

        public ByteBuffer Get(byte[] destination)
        {
            // With fewer bytes remaining than the destination holds, Array.Copy throws
            // ArgumentException here, where Java's ByteBuffer.get throws BufferUnderflowException.
            System.Array.Copy(data, position, destination, 0, destination.Length);
            position += destination.Length;
            return this;
        }
    }
}
