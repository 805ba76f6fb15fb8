/// <summary>
/// Base of the data kept by SaveSystem; the hooks run around writing and after reading a file.
/// </summary>
[System.Serializable]
public class Save
{
    public virtual void BeforeSaveToStorage()
    {
    }

    public virtual void AfterFromStorage()
    {
    }
}
