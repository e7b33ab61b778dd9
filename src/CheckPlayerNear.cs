/*
 * Sets playerNear to true while a collider tagged Player is inside this object's trigger, and to
 * false once it leaves.
 */
using UnityEngine;

public class CheckPlayerNear : MonoBehaviour
{
    public bool playerNear;
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            playerNear = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.tag == "Player")
        {
            playerNear = false;
        }
    }
}
