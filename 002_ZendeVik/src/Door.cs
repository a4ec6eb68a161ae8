/*
 * Quest object that swings open once when interacted with, playing its sound, and closes again
 * whenever a quest completes.
 */
using UnityEngine;

public class Door : QuestObject
{
    [SerializeField] private AudioSource _source;

    private bool _open;

    private void Awake() { GameManager.onQuestComplete += ResetQuestObject; }

    /// <summary>
    /// Eases toward yaw -90 when open or 0 when closed, at most 60 degrees a second, so a full
    /// swing takes 1.5 seconds.
    /// </summary>
    private void Update() { transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(0, (_open ? -90 : 0), 0), 60.0f * Time.deltaTime); }

    public override bool CanInteract(PlayerControlModule player) { return !_open; }

    public override bool OnInteract(PlayerControlModule player)
    {
        _open = true;
        _source.Play();
        return base.OnInteract(player);
    }

    public void ResetQuestObject() { _open = false; }
}
