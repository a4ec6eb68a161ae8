/*
 * Opens the fridge with an animation and sound on use; on reset it closes the fridge and shows the
 * meat only when the next quest is named "Breakfast".
 */
using UnityEngine;

public class FridgeQuestObject : QuestObject
{
    public Animator anim;
    public GameObject meatObject;
    [SerializeField] private AudioSource _source;

    public override bool OnInteract(PlayerControlModule player)
    {
        // IsOpen stays true until the next reset closes the door.
        anim.SetBool("IsOpen", true);
        _source.Play();
        return base.OnInteract(player);
    }

    public override void ResetQuestObject(PlayerControlModule player, string nextQuestName = null)
    {
        if (nextQuestName == "Breakfast")
        {
            meatObject.SetActive(true);
        }
        else
        {
            meatObject.SetActive(false);
        }

        anim.SetBool("IsOpen", false);
        base.ResetQuestObject(player, null);
    }
}
