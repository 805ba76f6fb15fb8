using UnityEngine;

/// <summary>
/// Keeps one Save object and its JSON file, named after the save.
/// </summary>
public class SaveSystem<T> where T : Save, new()
{
    private string fileName;
    private T data = new T();

    public SaveSystem(string name)
    {
        fileName = name + ".json";
    }

    public T Data()
    {
        return data;
    }

    /// <summary>
    /// A missing or empty file keeps the data in memory; AfterFromStorage runs only on data read
    /// from the file, so the defaults of a new save are not overwritten with zeros.
    /// </summary>
    public void FromStorage()
    {
        string content = new FileSerializer(fileName).Read();

        if (content.Equals(string.Empty)) return;

        DataFromJson(content);
    }

    public void SaveToStorage()
    {
        data.BeforeSaveToStorage();
        new FileSerializer(fileName).Write(DataAsJson());
    }

    public string DataAsJson()
    {
        return JsonUtility.ToJson(data);
    }

    /// <summary>
    /// Malformed JSON throws and leaves the data as it was; a null result gives a new save.
    /// </summary>
    public void DataFromJson(string json)
    {
        T loaded = JsonUtility.FromJson<T>(json);
        if (loaded == null)
        {
            data = new T();
            return;
        }
        data = loaded;
        data.AfterFromStorage();
    }

    public void ResetSave()
    {
        data = new T();
        new FileSerializer(fileName).Delete();
    }
}
