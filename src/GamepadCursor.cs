using UnityEngine;

/// <summary>
/// The gamepad cursor over the inventory canvas; InitializeInventoryObject hands it its parts.
/// </summary>
public class GamepadCursor : MonoBehaviour
{
    public RectTransform cursorTransform;
    public Canvas canvas;
    public RectTransform canvasRectTransform;
    public CharacterScreen characterScreen;
}
