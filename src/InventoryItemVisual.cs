using UnityEngine.UIElements;

/// <summary>
/// The visual element that shows a stored item in the inventory grid.
/// </summary>
public class InventoryItemVisual : VisualElement
{
}
