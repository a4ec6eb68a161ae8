/*
 * A neighbour's door that plays a knock and a door-open sound, then opens a dialog tree. During
 * the quest named "Hunt" the dialog ends in a fade, a death sequence that swaps house objects and
 * texture, and a move from GameManager.allAlive to allKilled. Otherwise each visit opens the next
 * entry of its dialog list. Once killed it is no longer a valid objective, so resets keep it
 * locked.
 */
using System.Collections;
using UnityEngine;

public class Neighbour : QuestObject
{
    [SerializeField] private Animator anim;
    [SerializeField] private AudioSource source;
    [SerializeField] private Transform lookTarget;
    [SerializeField] private MeshRenderer houseRend;
    [Space]
    [SerializeField] private AudioClip batSound;
    [SerializeField] private AudioClip doorKnockSound;
    [SerializeField] private AudioClip doorOpenSound;
    [SerializeField] private AudioClip deathSound;
    [Space]
    [SerializeField] private GameObject[] _disableOnDeath;
    [SerializeField] private GameObject[] _enableOnDeath;
    [SerializeField] private Texture2D _decayedHouse;

    private int dialogIndex;
    /// <summary>
    /// Stored on interact so the coroutine can still reach the current quest and dialog module
    /// after its waits.
    /// </summary>
    private PlayerControlModule player;

    private void Start()
    {
        // Registered in Start. Its death moves it to GameManager.allKilled.
        GameManager.allAlive.Add(this);
    }

    public override bool CanInteract(PlayerControlModule player)
    {
        return isValidQuestObjective && base.CanInteract(player);
    }

    public override bool OnInteract(PlayerControlModule player)
    {
        this.player = player;
        InitiateDialog();

        // In the Hunt quest the base OnInteract is skipped, so hasInteractedWith is only set at
        // the end of DeathScene, after the dialog and fade.
        if (player.ObjectiveHandler.currentQuest.questName == "Hunt")
        {
            return true;
        }

        return base.OnInteract(player);
    }

    public void InitiateDialog()
    {
        StartCoroutine(DialogScene());
    }

    public override void ResetQuestObject(PlayerControlModule player, string nextQuestName = null)
    {
        // A dead neighbour stays marked as used and locked across quest resets instead of being
        // cleared.
        if (!isValidQuestObjective)
        {
            hasInteractedWith = true;
            canInteractWith = false;
        }
        else
        {
            base.ResetQuestObject(player, null);
        }
    }

    private IEnumerator DialogScene()
    {
        source.clip = doorKnockSound;
        source.Play();

        while (source.isPlaying)
            yield return null;

        anim.SetBool("IsOpen", true);
        source.clip = doorOpenSound;
        source.Play();

        while (source.isPlaying)
            yield return null;

        yield return new WaitForSeconds(0.6f);

        if (player.ObjectiveHandler.currentQuest.questName == "Hunt")
        {
            player.DialogModule.OpenTree(lookTarget, GameManager.GetKillDialogTree(type), () =>
            {
                GameManager.Fade(2f, 5f, 0.5f, null, false, () =>
                {
                    StartCoroutine(DeathScene());
                    anim.SetBool("IsOpen", false);
                    GameManager.lastKilled = this;
                    GameManager.allKilled.Add(this);
                    GameManager.allAlive.Remove(this);
                });
            });
        }
        else
        {
            // dialogIndex picks the tree for this visit and rises by one when the dialog closes,
            // so the first visit uses entry 0 and the next uses entry 1.
            player.DialogModule.OpenTree(lookTarget, GameManager.GetDialogTree(type)[dialogIndex], () =>
            {
                //Close door
                anim.SetBool("IsOpen", false);
                dialogIndex++;
            });
        }
    }

    private IEnumerator DeathScene()
    {
        source.clip = deathSound;
        source.Play();

        while (source.isPlaying)
            yield return null;

        //Hit with bat
        source.clip = batSound;
        source.Play();

        while (source.isPlaying)
            yield return null;

        //Change house appearance
        for (int i = 0; i < _disableOnDeath.Length; i++)
        {
            _disableOnDeath[i].SetActive(false);
        }

        for (int i = 0; i < _enableOnDeath.Length; i++)
        {
            _enableOnDeath[i].SetActive(true);
        }

        // Reading material gives this renderer its own material instance, so only this house takes
        // the decayed texture.
        houseRend.material.SetTexture("_Albedo", _decayedHouse);

        //Finish
        hasInteractedWith = true;
        // Clearing validity lets AND objectives count this neighbour as done and stops it from
        // blocking later items.
        isValidQuestObjective = false;
    }
}
