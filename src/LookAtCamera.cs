/*
 * Each frame, points this object's forward axis along the line from the object named Main Camera,
 * found once in Awake, toward this object.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    private GameObject _mainCamera;

    private void Awake()
    {
        _mainCamera = GameObject.Find("Main Camera");
    }

    void Update()
    {
        //look at camera
        transform.rotation = Quaternion.LookRotation(transform.position - _mainCamera.transform.position);
    }
}
