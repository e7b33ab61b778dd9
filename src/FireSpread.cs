/*
 * Spreads fire between objects tagged FireSpawn. Each one remembers the others within 20 units.
 * Once any remembered neighbour is burning, it counts down and then spawns a fire prefab at its
 * own position. Setting its own fireStarted then starts its neighbours' timers, so the fire
 * travels outward step by step.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireSpread : MonoBehaviour
{
    /// <summary>
    /// Base delay in seconds, to which Update adds the distance to the first burning neighbour
    /// before counting down.
    /// </summary>
    private float spreadTimer = 5.0f;
    public bool fireStarted;
    [System.NonSerialized] public bool timerStarted;
    GameObject fire;

     List<(FireSpread, float)> nearByFires = new List<(FireSpread, float)>();
    void Start()
    {
        // Neighbours are gathered once at Start, so objects added or moved later are not
        // considered.
        GameObject[] fires = GameObject.FindGameObjectsWithTag("FireSpawn");

        foreach (GameObject obj in fires)
        {
            if (obj != gameObject)
            {
                float dist = Vector3.Distance(obj.transform.position, transform.position);
                if (dist <= 20)
                {
                    Debug.Log(Vector3.Distance(obj.transform.position, transform.position));
                    nearByFires.Add((obj.GetComponent<FireSpread>(), dist));
                }
            }
        }
    }


    void Update()
    {
        if(!timerStarted)
        {
            foreach(var (fs, dist) in nearByFires)
            {
                if(fs.fireStarted)
                {
                    timerStarted = true;
                    // The delay grows with the first burning neighbour's distance: one burning 8
                    // units away gives 5 + 8 = 13 seconds.
                    spreadTimer += dist;
                    break;
                }
            }
        }
        else if (timerStarted && spreadTimer > 0)
        {
            spreadTimer -= Time.deltaTime;
        }
        // The fireStarted check means at most one fire is spawned here, and an object already
        // marked burning never spawns one.
        if(spreadTimer <= 0 && !fireStarted)
        {
            fire = Instantiate(QuestSpawnManager.firePrefab);
            fire.transform.position = transform.position;
            fireStarted = true;
        }
    }
}
