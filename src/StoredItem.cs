/*
 * Pairs an item's definition with its inventory visual so both are kept together as one
 * serializable record.
 */
using System;
using UnityEngine;

[Serializable]
public class StoredItem
{
    public ItemDefinition Details;
    public InventoryItemVisual RootVisual;

    public StoredItem(ItemDefinition item, InventoryItemVisual visual)
    {
        Details = item;
        RootVisual = visual;
    }
}
