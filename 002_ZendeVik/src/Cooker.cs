/*
 * Runs a two-step cooking interaction. The first use shows the pan, locks interaction and plays
 * the cooker clip. Once the clip ends, a second use hides the pan and completes the object through
 * the base class.
 */
using System.Collections;
using UnityEngine;

public class Cooker : QuestObject
{
    [SerializeField] private AudioSource _source;
    [SerializeField] private AudioClip cookerSound;
    [SerializeField] private GameObject _pan;
    private bool hasFinished;

    public override bool CanInteract(PlayerControlModule player)
    {
        return !_source.isPlaying && base.CanInteract(player);
    }

    public override bool OnInteract(PlayerControlModule player)
    {
        if (hasFinished)
        {
            _pan.SetActive(false);
            return base.OnInteract(player);
        }

        _pan.SetActive(true);
        // Stays locked until Scene re-enables it after the sound; returning true without calling
        // base leaves hasInteractedWith unset, so this first use does not count.
        canInteractWith = false;
        StartCoroutine(Scene());
        return true;
    }

    public override void ResetQuestObject(PlayerControlModule player, string nextQuestName = null)
    {
        _pan.SetActive(false);
        hasFinished = false;
        base.ResetQuestObject(player, nextQuestName);
    }

    private IEnumerator Scene()
    {
        _source.clip = cookerSound;
        _source.Play();

        while (_source.isPlaying)
        {
            yield return null;
        }

        hasFinished = true;
        canInteractWith = true;
    }
}
