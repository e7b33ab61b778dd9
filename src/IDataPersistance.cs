/// <summary>
/// Implemented by anything that keeps part of its state in the save; DataPersistanceManager hands the
/// GameData to every implementer on load and save.
/// </summary>
public interface IDataPersistance
{
    void LoadData(GameData data);

    void SaveData(GameData data);
}
