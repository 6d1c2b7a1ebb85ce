// Stand-in for PELVIREX.Archivizer, the maker's package format: a zip holding a header of string parameters and the files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace PELVIREX
{
    public class ArchiveHeader
    {
        public Dictionary<string, object> parameters;
    }

    public static class Archivizer
    {
        private const string headerName = "header.json";

        public static void PackArchive(Dictionary<string, object> parameters, string basePath, string[] files, string exportPath, StringMethod progress, ObjectMethod done)
        {
            using (ZipArchive archive = ZipFile.Open(exportPath, ZipArchiveMode.Create))
            {
                using (StreamWriter header = new StreamWriter(archive.CreateEntry(headerName).Open()))
                    header.Write(JsonSerializer.Serialize(parameters));
                foreach (string file in files.Where(file => File.Exists(Path.Combine(basePath, file))))
                {
                    archive.CreateEntryFromFile(Path.Combine(basePath, file), file);
                    if (progress != null)
                        progress(file);
                }
            }
            done(exportPath);
        }

        public static void UnpackArchive(string archivePath, string outPath, StringMethod progress, ObjectMethod done)
        {
            ArchiveHeader header = null;
            try
            {
                ZipFile.ExtractToDirectory(archivePath, outPath, true);
                Dictionary<string, string> parameters = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(outPath, headerName)));
                header = new ArchiveHeader { parameters = parameters.ToDictionary(parameter => parameter.Key, parameter => (object)parameter.Value) };
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
            done(header);
        }
    }
}
