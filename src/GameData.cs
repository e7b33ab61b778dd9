/*
 * Holds the values that FileDataHandler saves and loads through JsonUtility, which writes the
 * public fields. The constructor gives the defaults for a new game: no deaths, maxHealth 1,
 * respawn at the origin, timeOfDay 6 and an empty hasItemsBools.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class GameData
{
    public string lastSceneLoaded;
    public Vector3 playerPos;

    public int deathCount;
    public float maxHealth;
    public Vector3 respawnPoint;

    public Material currentPlayerMat;
    public Material playerToggleMat;

    public float timeOfDay;

    public SerializableDictionary<string, bool> hasItemsBools;

    

    public GameData()
    {
        this.deathCount = 0;

        this.maxHealth = 1;
        this.respawnPoint = Vector3.zero;

        this.timeOfDay = 6;

        hasItemsBools = new SerializableDictionary<string, bool>();
    }
}
