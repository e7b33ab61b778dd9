using UnityEngine;

public class ObjectTrajectory : MonoBehaviour
{

    /// <summary>
    /// Fixed flight time in seconds. Every throw lands after this long regardless of distance.
    /// </summary>
    private float t = 2.0f;
    private Rigidbody rb;
    private float x_distance;
    private float y_distance;
    private float z_distance;
    private float xz_distance;
    private float theta;
    private Vector3 v;

    //Event pattern
    //Once start is called, the throw method is invoked when location is given.
    private void OnEnable()
    {
        // Instantiate runs OnEnable at once, so a molotov spawned just before ThrowMolotov fires
        // is subscribed in time to receive it.
        RobberBehaviour.ThrowMolotov += ObjectThrown;
    }

    //Grabs the ridged body component from the game object to make calculations with.
    private void Awake()
    {
        rb = this.gameObject.GetComponent<Rigidbody>();
        rb.velocity = new Vector3(0, 0, 0);
        
    }
    // Update is called once per frame
    void Update()
    {
        
    }


    //Throwing method method for throwing the grenade in a proper trajectory
    public void ObjectThrown(Vector3 endPosition )
    {
        v = rb.velocity;

        x_distance = endPosition.x - rb.position.x;
        y_distance = endPosition.y - rb.position.y;
        z_distance = endPosition.z - rb.position.z;

        xz_distance = Mathf.Sqrt(Mathf.Pow(x_distance, 2) + Mathf.Pow(z_distance, 2));

        // cos(theta) * xz equals x_distance and sin(theta) * xz equals z_distance, so the
        // horizontal velocity is distance / t.
        theta = Mathf.Atan2(z_distance, x_distance);

        v.x = Mathf.Cos(theta) * xz_distance / t;
        if (x_distance >= 0 && v.x <= 0)
        {
            v.x = -1f * v.x;
        }
        v.z = Mathf.Sin(theta) * xz_distance / t;
        if (z_distance >= 0 && v.z <= 0)
        {
            v.z = -1f * v.z;
        }
        // Projectile formula for height y after time t: vy = y/t - g*t/2. For y = 0, t = 2 and
        // gravity -9.81, vy = 9.81 up.
        v.y = (y_distance / t) - (0.5f * Physics.gravity.y * t);

        rb.velocity = v;
        // Unsubscribes and removes this component so each molotov reacts to only one throw. The
        // event is static, so every existing subscriber would otherwise react to it.
        RobberBehaviour.ThrowMolotov -= ObjectThrown;
        Destroy(this);

    }
}
