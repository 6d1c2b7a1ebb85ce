// Stand-in for PELVIREX.IO, the maker's file helper.
using System.Collections.Generic;
using System.IO;

namespace PELVIREX
{
    public static class IO
    {
        public static string ReadFromFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void SaveToFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public static void AddRequest(string path, BytesObjMethod done, object argument, bool unused)
        {
            done(File.ReadAllBytes(path), argument);
        }

        public static void Remove(List<string> paths)
        {
            foreach (string path in paths)
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                else if (File.Exists(path))
                    File.Delete(path);
            }
        }
    }
}
