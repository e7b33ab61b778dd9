/*
 * Drains oxygen after GameEvents.FireStarted is raised and, when it runs out, sends
 * PlayerHealthManager damage large enough to end the player's health.
 */
using UnityEngine;

public class PlayerOxeygenManager : MonoBehaviour
{

    private float _oxygenLevel = 100;
    [SerializeField] private float _timeToDeath;
    private bool _fireStarted;

    private void OnEnable()
    {
        GameEvents.FireStarted += FireStarted;
    }

    private void OnDisable()
    {
        GameEvents.FireStarted -= FireStarted;
    }

    private void FireStarted()
    {
        _fireStarted = true;
    }

    /// <summary>
    /// Once the fire has started, oxygen falls from 100 to 0 over _timeToDeath seconds.
    /// </summary>
    private void Update()
    {
        if (_fireStarted && _oxygenLevel > 0)
        {
            // The rate is 100 per _timeToDeath seconds; with _timeToDeath 50 it falls 2 per second
            // and reaches 0 after 50 seconds.
            _oxygenLevel -= 100 / _timeToDeath * Time.deltaTime;
            HandleOxygenDecrease();
        }
    }

    private void HandleOxygenDecrease()
    {
        // Update stops draining once the level is at or below zero, so this damage is sent only
        // once.
        if(_oxygenLevel <= 0) {
            PlayerHealthManager.HandleDamage(30000);
        }
    }
}
