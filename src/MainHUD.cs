using UnityEngine;

/// <summary>
/// The player's HUD; InitializeInventoryObject hands it the inventory scene's character screen.
/// </summary>
public class MainHUD : MonoBehaviour
{
    public CharacterScreen characterScreen;
}
