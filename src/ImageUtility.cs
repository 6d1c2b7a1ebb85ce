/*
 * Resolves image folders under persistentDataPath and the per-size subfolders of custom images,
 * searching from a requested size down to smaller ones.
 */
using System.IO;
using UnityEngine;

public static class ImageUtility
{
    public enum ImageSize
    {
        _250,
        _500,
        _1000
    }

    /// <summary>
    /// Indexed by the ImageSize value, so the enum order and this array must stay aligned.
    /// </summary>
    public static string[] ImageSizesPaths = new string[] { "250", "500", "1000" };

    public static string ServerImagesPath
    {
        get
        {
            return Folder("ServerImages");
        }
    }

    public static string CustomImagesPath
    {
        get
        {
            return Folder("CustomImages");
        }
    }

    private static string Folder(string name)
    {
        return Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, name)).FullName;
    }

    public static string GetBestImagePath(string name, ImageSize max, out ImageSize size)
    {
        // Tries max and then each smaller size: with max _1000 it checks 1000, then 500, then 250.
        // If none exists, size is reset to max and null is returned.
        for (size = max; size >= 0; size--)
        {
            string path = Path.Combine(CustomImagesPath, GetLocalCustomImagePath(name, size));
            if (File.Exists(path))
                return path;
        }
        size = max;
        return null;
    }

    public static string GetLocalCustomImagePath(string name, ImageSize size)
    {
        return Path.Combine(ImageSizesPaths[(int)size], name);
    }
}
