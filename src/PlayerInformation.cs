using UnityEngine;

/// <summary>
/// All player variables to be stored in this file. Save and look them up here. Ok cool.
/// </summary>
public class PlayerInformation : MonoBehaviour, IDataPersistance
{
    public static float MeleeDamage => _meleeDamage;
    
    private static float _meleeDamage = 2;

    /// <summary>
    /// Static, filled by LoadData and written back by SaveData; Deaths reads this same field.
    /// </summary>
    public static int numPlayerDeaths = 0;

    public static int Deaths => numPlayerDeaths;

    public void LoadData(GameData data)
    {
        numPlayerDeaths = data.deathCount;
    }

    public void SaveData(GameData data)
    {
        data.deathCount = Deaths;
    }
}
