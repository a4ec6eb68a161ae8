/*
 * Turns its lights on while the player is inside the zone and off when they leave.
 */
using UnityEngine;

public class LightZone : Zone
{
    [SerializeField] private GameObject[] _lights = new GameObject[0];

    /// <summary>
    /// The lights start off, so only entering the zone shows them.
    /// </summary>
    private void Awake()
    {
        foreach (var light in _lights)
            light.SetActive(false);
    }

    protected override void OnZoneEnter(PlayerControlModule player)
    {
        foreach (var light in _lights)
            light.SetActive(true);
    }

    protected override void OnZoneExit(PlayerControlModule player)
    {
        foreach (var light in _lights)
            light.SetActive(false);
    }
}
