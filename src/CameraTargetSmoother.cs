using UnityEngine;

/// <summary>
/// Follows the player exactly on x and z and eases only the height, so camera bobbing is damped.
/// </summary>
public class CameraTargetSmoother : MonoBehaviour
{
    private Transform _playerTransform;

    [SerializeField] private float _smoothSpeed = 1.0f;

    private void Awake()
    {
        // Throws during Awake if no object tagged Player exists, since GetComponent is called on
        // the result.
        _playerTransform = GameObject.FindWithTag("Player").GetComponent<Transform>();
    }

    private void FixedUpdate()
    {
        if (_playerTransform != null)
        {
            // Lerp -> interpolation between two points during a time interval, deltaTime -> taking the interval of time 
            // (time difference between frames)
            // 0.539f was picked to best match the player's head position
            Vector3 nextPos = new Vector3(_playerTransform.position.x, Mathf.Lerp(transform.position.y, _playerTransform.position.y + 0.539f, _smoothSpeed * Time.deltaTime) 
                , _playerTransform.position.z);
            transform.position = nextPos;
        }
    }
}
