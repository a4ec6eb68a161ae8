/*
 * Base class for objects that objectives refer to. Awake registers each object in
 * GameManager.QuestObjects under its type, and its flags decide whether the player may use it and
 * whether it counts as done.
 */
using UnityEngine;

public class QuestObject : Interactable
{
    public QuestObjectType type = QuestObjectType.None;
    public bool hasInteractedWith;
    public bool isValidQuestObjective = true;
    public bool canInteractWith;
    public bool disableOnInteract;

    private void Awake()
    {
        if (type != QuestObjectType.None)
        {
            GameManager.QuestObjects.Add(type, this);
        }
    }

	public override bool CanInteract(PlayerControlModule player)
	{
        return canInteractWith && !hasInteractedWith;
	}

	public override bool OnInteract(PlayerControlModule player)
	{
		// A use while locked still runs the base interaction but does not count toward the
		// objective.
		if (canInteractWith)
		{
            hasInteractedWith = true;
            gameObject.SetActive(!disableOnInteract);
		}

		return base.OnInteract(player);
	}

    public virtual void ResetQuestObject(PlayerControlModule player, string nextQuestName = null)
    {
        hasInteractedWith = false;
        canInteractWith = false;
    }
}
