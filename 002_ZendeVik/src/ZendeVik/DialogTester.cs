/*
 * Opens the assigned dialog tree, anchored to this object's transform, when the player interacts,
 * then returns the base result.
 */
using UnityEngine;

namespace ZendeVik
{
    public class DialogTester : Interactable
    {
        public Dialog dialog;

        public override bool OnInteract(PlayerControlModule player)
        {
            player.DialogModule.OpenTree(transform, dialog);

            return base.OnInteract(player);
        }
    }
}
