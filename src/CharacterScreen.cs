using UnityEngine;

/// <summary>
/// The inventory's character screen; opened when an item is collected.
/// </summary>
public class CharacterScreen : MonoBehaviour
{
    public void Open()
    {
        gameObject.SetActive(true);
    }
}
