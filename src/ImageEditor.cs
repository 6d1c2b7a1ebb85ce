/*
 * Saves the texture as a PNG under a fresh unique name in the 1000 size folder of custom images,
 * sets that name as the pictogram's image and then calls done.
 */
using System.IO;
using PELVIREX;
using UnityEngine;

public static class ImageEditor
{
    public static void SetImage(Pictogram pictogram, Texture2D texture, VoidMethod done, string sourcePath)
    {
        string name = CommonManager.GetUniqueString();
        string path = Path.Combine(ImageUtility.CustomImagesPath, ImageUtility.GetLocalCustomImagePath(name, ImageUtility.ImageSize._1000));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, texture.EncodeToPNG());
        pictogram.image = name;
        done();
    }
}
