/*
 * On Awake, spawns one random prefab from _allowedToSpawn at this object's position, and every
 * entry can be picked.
 */
using UnityEngine;

public class CollectablePileSpawn : MonoBehaviour
{
    [SerializeField] private GameObject[] _allowedToSpawn;
    
    private void Awake()
    {
        GameObject go = Instantiate(_allowedToSpawn[UnityEngine.Random.Range(0, _allowedToSpawn.Length)]);
        go.transform.position = transform.position;
    }
}
