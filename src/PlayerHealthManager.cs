/*
 * Holds player health in static fields, so every instance and static caller shares one value.
 * Awake resets it to the max, HandleDamage lowers it and raises the kill event, and the equipment
 * methods add or remove bonus health.
 */
using UnityEngine;

public class PlayerHealthManager : MonoBehaviour
{
    public static float Health => _health;
    [SerializeField] // retrieve from playerData
    private static float _maxHealth = 1;

    private static float _health;
    private PlayerStateMachine _playerStateMachine;
    
    private void Awake()
    {
        _health = _maxHealth;
        _playerStateMachine = gameObject.GetComponent<PlayerStateMachine>();
    }

    public static void HandleDamage(float damage)
    {
        // Once health is at or below zero, further damage is ignored, so KillPlayer fires only on
        // the hit that crosses zero.
        if (_health <= 0)
        {
            return;
        }

        _health -= damage;
        Debug.Log(_health);

        if (_health <= 0)
        {
            GameEvents.KillPlayer();
        }
    }

    public void AddingEquipment(float healthToAdd)
    {
        _health += healthToAdd;
    }

    public void RemovingEquipment(float healthToSubtract)
    {
        // Example: with health 3, removing 2.5 would leave 0.5, so health is set to 1 instead.
        if (_health - healthToSubtract <= 1) // prohibits death if player wants to take off a buff...
        {
            _health = 1;
        }
        else
        {
            _health -= healthToSubtract;
        }
    }
}
