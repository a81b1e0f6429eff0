// Stand-in for Mono.Android (Java.Lang, Java.IO, Java.Interop): the Java base object and java.io.File over System.IO.
using System.IO;

namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static string Separator => "/";

        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
                System.IO.File.Delete(Path);
            else if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
                Directory.Delete(Path);
            else
                return false;
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool CreateNewFile()
        {
            if (Exists())
                return false;
            System.IO.File.Create(Path).Dispose();
            return true;
        }

        public void DeleteOnExit() => System.AppDomain.CurrentDomain.ProcessExit += (s, e) => Delete();

        /// <summary>
        /// This stub changes no permission and only reports whether the path exists; java.io.File
        /// reports whether the change succeeded.
        /// </summary>
        public bool SetExecutable(bool executable) => Exists();
        public bool SetReadable(bool readable) => Exists();
        public bool SetWritable(bool writable) => Exists();

        public override string ToString() => Path;
    }
}
