/*
 * Walks a player into a trigger pile by holding a move action, releases it, then presses interact.
 * It checks that the pile raised GameEvents.ItemCollected exactly once, with the item and amount
 * set on its fields.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BuildTests
{
    [Fact]
    public void PlayerWalksIntoPileAndCollectsItsItem()
    {
        StandIn.Reset();
        Host.Ground();
        var move = Host.Action("Move");
        var interact = Host.Action("Interact");
        var player = Host.WalkingPlayer(new Vector3(0, 1, 0), 4f, move);

        var pile = Host.Make("Pile", new Vector3(0, 1, 6));
        Host.Box(pile, new Vector3(2, 2, 2), trigger: true);
        Host.Add<CollectablePile>(pile, ("InteractInput", interact), ("_itemContainedHere", "Wood"), ("_amountIfNotRandom", 2));
        pile.SetActive(true);

        var collected = new List<(string, int)>();
        // The handler is kept in a variable so the finally block can remove it; otherwise the
        // static event would keep collecting in later tests.
        GameEvents.InventoryChange handler = (item, amount) => collected.Add((item, amount));
        GameEvents.ItemCollected += handler;
        try
        {
            move.action.Perform(new Vector2(0, 1));
            StandIn.Run(1.5f);
            move.action.Release();
            StandIn.Run(0.1f);
            // The player starts at z = 0 and the pile stands at z = 6, so the range checks that
            // 1.5 s of walking carried the player up to the pile and no far past it. The extra 0.1
            // s lets the release take effect before the check.
            Assert.InRange(player.transform.position.z, 4.5f, 7f);

            interact.action.Press();
            // The press must reach the pile while the player is inside its trigger, and it must
            // produce exactly one ("Wood", 2) event, with no duplicate.
            Assert.Equal(new[] { ("Wood", 2) }, collected);
        }
        finally
        {
            GameEvents.ItemCollected -= handler;
        }
    }
}
