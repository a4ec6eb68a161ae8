/*
 * Switches the player's reverb preset to this zone's preset when the player enters.
 */
using UnityEngine;

public class ReverbZone : Zone
{
    [SerializeField] private AudioReverbPreset preset;

    protected override void OnZoneEnter(PlayerControlModule player)
    {
        player.reverbZone.reverbPreset = preset;
    }
}
