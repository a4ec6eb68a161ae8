/*
 * Logs a debug message on interaction, then returns the base Interactable result.
 */
using UnityEngine;

namespace ZendeVik
{
    public class InterationTest : Interactable
    {
        public override bool OnInteract(PlayerControlModule player)
        {
            Debug.Log("INTERACTED");

            return base.OnInteract(player);
        }
    }
}
