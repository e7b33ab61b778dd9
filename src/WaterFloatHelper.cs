/*
 * Plain data holder. It pairs a Transform and Rigidbody with the drag and angular drag given at
 * construction, two flags starting false and a transition time starting at zero.
 */
using UnityEngine;

public class WaterFloatHelper
{
    public Transform t;
    public Rigidbody rb;
    public bool set_drag, add_force;
    public float transition_time;

    public float original_drag, original_angular_drag;

    public WaterFloatHelper(Transform _t, Rigidbody _rb, float od, float oad)
    {
        rb = _rb;
        t = _t;

        set_drag = false;
        add_force = false;

        transition_time = 0.0f;

        original_drag = od;
        original_angular_drag = oad;

    }
}
