using System.IO;
using UnityEngine;

/// <summary>
/// Reads and writes one text file under the persistent data path.
/// </summary>
public class FileSerializer
{
    private string path;

    public FileSerializer(string fileName)
    {
        path = Path.Combine(Application.persistentDataPath, fileName);
    }

    /// <summary>
    /// A missing file reads as an empty string.
    /// </summary>
    public string Read()
    {
        return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
    }

    public void Write(string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, content);
    }

    public void Delete()
    {
        File.Delete(path);
    }
}
