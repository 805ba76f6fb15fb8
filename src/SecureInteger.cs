/*
 * Keeps an integer beside an XOR-masked copy, so each read can detect if one field changed without
 * the other.
 */
using UnityEngine;

public class SecureInteger
{

    private int coreValue;
    private int siblingValue;

    private const int KEY = 23452347;

    public SecureInteger(int value = 0)
    {
        SetValue(value);
    }

    public void SetValue(int value)
    {
        coreValue = value;
        // Both fields must be written together, because GetValue compares them on every read.
        siblingValue = value ^ KEY;
    }

    public void AddValue(int value)
    {
        SetValue(GetValue() + value);
    }

    public override string ToString()
    {
        return GetValue().ToString();
    }

    public int GetValue()
    {
        if ((siblingValue ^ KEY) != coreValue)
        {
            // Execution continues after Quit, so the caller receives 0.
            Application.Quit();
            return 0;
        }

        return coreValue;
    }
}
