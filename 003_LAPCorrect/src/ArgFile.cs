/*
 * Captures a file's name, path and byte length when constructed, and exposes the name and size as
 * a two-string row.
 */
using System.IO;

namespace LAP_Correct
{
    public class ArgFile
    {
        public string name;
        public string path;
        public long size;   //dp3専用

        public ArgFile(string path)
        {
            FileInfo fi=new FileInfo(path);
            name = fi.Name;
            this.path = path;
            // Length is read once here and throws if the file does not exist.
            this.size = fi.Length;
        }

        public string[] ToArray()
        {
            return new string[] { name, "" + size };
        }
    }
}
