using UnityEngine;

/// <summary>
/// Script regarding what happens when player enters the gathering area (trigger zone)
/// Each NPC gathering point will have this script attached to it
/// </summary>
public class TriggerDetection : MonoBehaviour
{
    #region Variables
    private bool inGatherArea;
    /// <summary>
    /// Static, so it holds the last gather point any guard entered.
    /// </summary>
    public static GameObject placeToGather;

    public static event System.Action<GameObject> EnteredGatherArea; 
    public static event System.Action<GameObject> InGatherArea;
    #endregion


    private void Start()
    {
        inGatherArea = false;
    }

    private void Update()
    {

    }

    /// <summary>
    /// OnTriggerEnter method
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Gather Point")
        {
            // Raises the event with no null check, so it throws when nothing is subscribed; the
            // parent is the guard that entered.
            EnteredGatherArea(this.gameObject.transform.parent.gameObject);
            placeToGather = other.gameObject;
        }
    }

    /// <summary>
    /// OnTriggerExit method
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Gather Point")
        {
            // Cleared on exit, but placeToGather keeps the last point.
            inGatherArea = false;
        }
    }
}
