using System;

/// <summary>
/// Currency and experience given for a quest, an achievement or a finished level.
/// </summary>
[Serializable]
public class Prize
{
    public int softCurrency;
    public int experience;
    public int hardCurrency;

    public Prize()
    {
    }

    public Prize(int softCurrency, int experience, int hardCurrency)
    {
        this.softCurrency = softCurrency;
        this.experience = experience;
        this.hardCurrency = hardCurrency;
    }
}
