using UnityEngine;

/// <summary>
/// Health manemet of NPC
/// To ensure NPC has health
/// Set NPC's health to its maximum health at the beginning of the game session
/// </summary>
public class NPCHealthManager : MonoBehaviour
{
    #region Variables
    //Current count of NPC health
    private float _health;

    //Maximum amount of NPC health
    [SerializeField] private float _maxHealth;

    public float Health => _health;
    #endregion

    private void Awake()
    {
        // Health starts full on every Awake.
        _health = _maxHealth;
    }


    /// <summary>
    /// When NPCHealth is attacked the NPCHealth is deducted by the damage value
    /// HandleDamage method
    /// Damage is only applied while health is above 0
    /// </summary>
    /// <param name="damage"></param>
    public void HandleDamage(float damage)
    {
        // Damage applies only while health is above 0, so one hit can push it below 0 but later
        // hits change nothing.
        if (_health > 0)
        {
            _health -= damage;
            Debug.Log(_health);
        }
    }
}
