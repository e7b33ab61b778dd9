/*
 * Asset type describing an inventory item: its name, category, description, interaction verb, grid
 * icon and slot size, whether it stacks, and the materials for deconstructing or crafting it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New ItemDefinition", menuName = "ScriptableObject_Data/New ItemDefinition", order = 1)]
public class ItemDefinition : ScriptableObject
{
    /// <summary>
    /// The uppercase GUID is generated when the asset is created and then kept by serialization.
    /// </summary>
    public string ID = System.Guid.NewGuid().ToString().ToUpper();
    public string FriendlyName;
    public enum Categories { Weapon, Armor, Tool, Consumable, Material, Collectable, Redeemable, KeyItem}
    public Categories Category;
    public string Description;

    public enum InteractText { Interact, Use, Equip, Unequip, Eat, Drink, Collect, Redeem, Talk, PickUp }
    public InteractText FlavorText;
    public Sprite InvGridIcon;

    public Dimensions SlotDimension;

    public bool Stackable;

    public bool CanDesconstruct;
    public List<DeconstructingMats> DeconstructMaterials;

    public bool CanCraft;
    public List<CraftingMats> CraftMaterials;

    public GameObject Prefab; //for when you want to drop it
}
