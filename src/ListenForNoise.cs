/*
 * Every frame, measures the distance from this object to the object tagged Player and logs a
 * message when the player is within 15 units and moving faster than 4.1 units per second.
 */
using UnityEngine;

public class ListenForNoise : MonoBehaviour
{
    #region Variables
    private Transform _playerTransform;
    private CharacterController _playerCC;
    private float _distanceToPlayer;
    #endregion

    private void Awake()
    {
        // Both player references are looked up once at wake and reused every frame.
        _playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
        _playerCC = GameObject.FindGameObjectWithTag("Player").GetComponent<CharacterController>();
    }

    private void Update()
    {
        _distanceToPlayer = Vector3.Distance(_playerTransform.position, gameObject.transform.position);
        if (_distanceToPlayer <= 15)
        {
            if (_playerCC.velocity.magnitude > 4.1f)
            {
                //Player is moving fast enough to be heard
                Debug.Log("I HEAR YOU WALKING");
            }
        }
    }
}
