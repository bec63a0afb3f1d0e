// Stand-in for yasirkula's NativeGallery: the gallery is a folder under Application.persistentDataPath.
using System;
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2,
    }

    public delegate void MediaSaveCallback(string error);

    public static Permission CheckPermission(bool readPermissionOnly = false)
    {
        return Permission.Granted;
    }

    public static Permission RequestPermission(bool readPermissionOnly = false)
    {
        return Permission.Granted;
    }

    public static void OpenSettings()
    {
    }

    /// <summary>
    /// Writes the image as PNG to Gallery/album/filename; the callback gets null on success.
    /// </summary>
    public static Permission SaveImageToGallery(Texture2D image, string album, string filename, MediaSaveCallback callback = null)
    {
        string error = null;
        try
        {
            string folder = Path.Combine(Application.persistentDataPath, "Gallery", album);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, filename), image.EncodeToPNG());
        }
        catch (Exception e)
        {
            error = e.Message;
        }
        callback?.Invoke(error);
        return Permission.Granted;
    }
}
