using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// To give NPC a field of view
/// </summary>
public class FieldOfView : MonoBehaviour
{
    #region Variables
    //Determine the radius of NPCs vision
    public float viewRadius;

    //Determine the angle in which NPCs can see/FOV
    [Range(0f, 360f)]
    public float viewAngle;

    //Determine the Layer that the NPCs can see
    public LayerMask targetMask;

    //Determine the Layer that blocks the NPCs FOV
    public LayerMask obstacleMask;

    //Determines the resolution of the Field of View
    public float meshResolution;

    //declare a list of targets (to detect which objects are actual targets)
    //List reduces garbage collection (compared to generating array every frame)
    public List<Transform> visibleTargets = new List<Transform>();

    /// <summary>
    /// Static events fire for every guard; the argument is this object's parent, so listeners
    /// compare it with their own guard.
    /// </summary>
    public static event System.Action<GameObject> PlayerFound;
    public static event System.Action<GameObject> PlayerLost;
    #endregion



    private void Start()
    {
        // Checks for targets every 0.2 seconds instead of every frame.
        StartCoroutine("FindTargetsWithDelay", .2f);
    }



    /// <summary>
    /// Set delay in order for program to locate target/player
    /// Ensures it occurs approximately 5 times a second (approx because yield doesn't count as a frame (and will vary for different NPCs))
    /// Do it this way (rather than in Update coroutine for performance reasons)
    /// Trying to raycast and locate target in every frame is unrealistic
    /// Countdown timer is just a sloppy way to delay method (called every 0.2 seconds), could use other methods (eg update)
    /// </summary>
    /// <param name="delay"></param>
    IEnumerator FindTargetsWithDelay (float delay)
    {
        while (true)
        {
            yield return new WaitForSeconds(delay);
            FindVisibleTargets();
        }
    }

    private void Update()
    {
        DrawFieldOfView();
    }

    /// <summary>
    /// Find the player/vision of NPC
    /// FindVisibleTargets method
    /// </summary>
    void FindVisibleTargets ()
    {
        // Reports the player as lost when the previous scan found nothing, so the loss is
        // announced one scan late.
        if (visibleTargets.Count == 0 && PlayerLost != null)
        {
            // Needs a parent transform; the cone object sits under the guard it reports for.
            PlayerLost(this.gameObject.transform.parent.gameObject);
        }

        visibleTargets.Clear();
        //Check if any colliders within the FOV (radius)
        Collider[] targetsInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, targetMask);

        //If target is in visibleTargets then...
        foreach (Collider target in targetsInViewRadius)
        {
            Transform child = target.transform;
            Vector3 dirToChild = (child.position - transform.position).normalized;

            //if angle is less than the angle at which NPC can see...
            if (Vector3.Angle(transform.forward, dirToChild) < viewAngle / 2)
            {
                float dstToChild = Vector3.Distance(transform.position, child.position);

                //if NPC is looking at target without any objects in the way...
                if (!Physics.Raycast(transform.position, dirToChild, dstToChild, obstacleMask))
                {
                    //Add to list of visibleTargets (new addition)
                    visibleTargets.Add(child);
                    //if the target den detected is the player..., then...
                    if (child.gameObject.tag == "Player" && PlayerFound != null)
                    {
                        PlayerFound(this.gameObject.transform.parent.gameObject);
                    }
                    else if (child.gameObject.tag != "Player")
                    {
                        visibleTargets.Remove(child);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draw field of view on the view pane
    /// DrawFieldOfView method
    /// </summary>
    void DrawFieldOfView ()
    {
        // Number of rays across the cone, e.g. 90 degrees at resolution 0.5 gives 45 steps of 2
        // degrees each, 46 rays counting both edges.
        int stepCount = Mathf.RoundToInt(viewAngle * meshResolution);
        // With a stepCount of 0 this divides by zero.
        float stepAngleSize = viewAngle / stepCount;
        for (int i = 0; i <= stepCount; i++)
        {
            float angle = transform.eulerAngles.y - viewAngle / 2 + stepAngleSize * i;
            ViewCast(angle);
        }
    }

    /// <summary>
    /// Find angle at which the target is hit by the raycast
    /// ViewCast method (correction of method show in tutorial)
    /// </summary>
    /// <param name="globalAngle"></param>
    ViewCastInfo ViewCast(float globalAngle)
    {
        Vector3 dir = DirFromAngle(globalAngle, true);
        RaycastHit hit;

        // Only obstacles stop the ray; a miss ends the ray at full viewRadius.
        if (Physics.Raycast(transform.position, dir, out hit, viewRadius, obstacleMask))
        {
            return new ViewCastInfo(true, hit.point, hit.distance, globalAngle);
        }
        else
        {
            return new ViewCastInfo(false, transform.position + dir * viewRadius, viewRadius, globalAngle);
        }
    }

    /// <summary>
    /// Convert polar to cartesian
    /// Determine direction of angle in which output raycast (ray to target) is rendered
    /// DirFromAngle method
    /// </summary>
    /// <param name="angleInDegrees"></param>
    /// <param name="angleIsGlobal"></param>
    public Vector3 DirFromAngle(float angleInDegrees, bool angleIsGlobal)
    {
        // Local angles are turned into world angles by adding the object's yaw.
        if (!angleIsGlobal)
        {
            angleInDegrees += transform.eulerAngles.y;
        }
        // Sin on x and cos on z make 0 degrees point along +z and 90 along +x, the same as Unity's
        // yaw.
        return new Vector3(Mathf.Sin(angleInDegrees * Mathf.Deg2Rad), 0, Mathf.Cos(angleInDegrees * Mathf.Deg2Rad));
    }


    /// <summary>
    /// Declare and assign variables to a Vector with certain parameters
    /// Struct defining these parameters
    /// ViewCastInfo struct
    /// </summary>
    public struct ViewCastInfo
    {
        public bool hit;
        public Vector3 point;
        public float dst;
        public float angle;

        public ViewCastInfo (bool _hit, Vector3 _point, float _dst, float _angle)
        {
            hit = _hit;
            point = _point;
            dst = _dst;
            angle = _angle;
        }
    }
}
