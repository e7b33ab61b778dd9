using UnityEngine;

/// <summary>
/// The inventory of the inventory scene, handed to the player's AddQuestItemToInventory.
/// </summary>
public class Inventory : MonoBehaviour
{
}
