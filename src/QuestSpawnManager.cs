/*
 * Publishes its fire prefab through a static field in Awake. In Update it counts fireTimer down
 * and, on the first frame the timer is at or below zero, starts the fire at the spawn location and
 * raises StartFire.
 */
using Pathfinding.Sample;
using UnityEngine;

public class QuestSpawnManager : MonoBehaviour
{
    [SerializeField] private GameObject smokeyTheTeddyPrefab;
    [SerializeField] private Transform smokeyTheTeddySpawnLocation;
    private GameObject smokeyTheTeddy;

    [SerializeField] private GameObject enemies;
    [SerializeField] private GameObject fuelHole;

    [SerializeField] private GameObject GasCan;

    public static GameObject firePrefab;
    [SerializeField] private GameObject _firePrefab;
    [SerializeField] private Transform fireSpawnLocation;

    private float fireTimer;

    private bool fireStarted;
    void Awake()
    {
        firePrefab = _firePrefab;
    }

    void Update()
    {
        if(fireTimer > 0)
        {
            fireTimer -= Time.deltaTime;
            return;
        }
        else if(fireTimer <=0 && !fireStarted)
        {
            fireSpawnLocation.gameObject.GetComponent<FireSpread>().timerStarted = true;
            // fireStarted keeps the fire from being started again on later frames.
            fireStarted = true;
            GameEvents.StartFire();
        }
    }
}
