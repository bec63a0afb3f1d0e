// Stand-in for yasirkula's NativeShare: sharing copies the files, and writes the text, to Shared/ under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class NativeShare
{
    private readonly List<string> files = new List<string>();
    private string text;

    public NativeShare AddFile(string filePath, string mime = null)
    {
        files.Add(filePath);
        return this;
    }

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    /// <summary>
    /// No share sheet opens, unlike NativeShare, and each file's mime type is ignored.
    /// </summary>
    public void Share()
    {
        string folder = Path.Combine(Application.persistentDataPath, "Shared");
        Directory.CreateDirectory(folder);
        foreach (var file in files)
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        if (text != null)
            File.WriteAllText(Path.Combine(folder, "text.txt"), text);
    }
}
