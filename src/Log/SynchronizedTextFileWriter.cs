/*
 * Appends text plus CRLF to a UTF-8 file, creating its folder if missing. The lock is per
 * instance, so only writes through the same instance are serialized.
 */
using System.IO;
using System.Text;

namespace WelmeTor.Log
{
    public class SynchronizedTextFileWriter
    {
        private const string CRLF = "\r\n";

        private readonly object _syncObject = new object();

        public void Write(string filePath, string text)
        {
            lock (_syncObject)
            {
                if (Directory.Exists(Path.GetDirectoryName(filePath)) == false)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }

                using (var fs = new StreamWriter(filePath, true, Encoding.UTF8))
                {
                    fs.Write(text + CRLF);
                }
            }
        }
    }
}
