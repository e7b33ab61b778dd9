using UnityEngine;

public class PlayerOxeygenManager : MonoBehaviour
{

    private float _oxygenLevel = 100;
    private float _timeToDeath;
    private bool _fireStarted;

    /// <summary>
    /// At zero oxygen, deals far more damage than the starting maximum of 1.
    /// </summary>
    private void HandleOxygenDecrease()
    {
        if(_oxygenLevel <= 0) {
            PlayerHealthManager.HandleDamage(30000);
        }
    }
}
