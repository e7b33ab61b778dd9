/*
 * Thickens the HDRP fog of a volume profile once GameEvents.FireStarted is raised. Awake sets the
 * fog's mean free path to the maximum. After the event, Update lowers it each frame in a straight
 * line toward the minimum over _smokeBuildUpTimer seconds. OnDisable restores the maximum and
 * unsubscribes.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class FireTimer : MonoBehaviour
{
    [SerializeField] UnityEngine.Rendering.VolumeProfile _fogProfile;
    [SerializeField] bool _fireStarted;
    
    [SerializeField] float _minimumAttenuation = 5.0f;
    [SerializeField] float _maximumAttenuation = 500.0f;
    [SerializeField] float _smokeBuildUpTimer;
    [ColorUsage(true, true)]
    [SerializeField] Color _startColor;


    Fog _fog;
    float _attenuationDifference;

    private void Awake()
    {
        _fogProfile.TryGet<Fog>(out _fog);
        _fog.meanFreePath.value = _maximumAttenuation;
        _attenuationDifference = _maximumAttenuation - _minimumAttenuation;
    }

    private void OnEnable()
    {
        GameEvents.FireStarted += FireStartedToggle;
    }

    private void Update()
    {
        if (_fireStarted == true)
        {
            if (_fog.meanFreePath.value > _minimumAttenuation)
            {
                // The step per second is the range divided by the build-up time: with 500 and 5
                // and a 60 second timer, 495 / 60 = 8.25 units per second.
                _fog.meanFreePath.value -= (_attenuationDifference / _smokeBuildUpTimer) * Time.deltaTime;
            }
        }
    }

    private void FireStartedToggle()
    {
        _fireStarted = true;
    }
    private void OnDisable()
    {
        _fog.meanFreePath.value = _maximumAttenuation;
        GameEvents.FireStarted -= FireStartedToggle;
    }

    
}
