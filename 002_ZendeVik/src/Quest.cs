/*
 * A ScriptableObject describing one quest: a list of objectives, flags applied when the quest
 * starts and a transition run when it ends. Each objective names quest object types joined by AND
 * or OR and looks them up in GameManager.QuestObjects by type. RefreshObjective unlocks those
 * objects in order and HasCompleted checks them; the quest completes when every objective does.
 * StartQuest sets the bat, leg, shake and colour filter, and CompleteQuest may fade and move the
 * player before calling back.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;

[Serializable]
[CreateAssetMenu(fileName = "Quest", menuName = "Ordinary Day/Quest", order = 1)]
public class Quest : ScriptableObject
{
    [Serializable]
    public class Objective
    {
        public enum ObjectiveCondition { AND, OR }
        public enum QuestState { InProgress, Finished }

        public string objectiveName = "New Objective";
        public QuestObjectType[] types = new QuestObjectType[0];
        public ObjectiveCondition condition;
        public bool allowAnyOrder;

        /// <summary>
        /// RefreshObjective uses quest and objectiveIndex to find the previous objective.
        /// </summary>
        [HideInInspector] public Quest quest;
        [HideInInspector] public int objectiveIndex;
        [HideInInspector] public QuestState state;
        [HideInInspector] public TextMeshProUGUI objectiveText;

        public void RefreshObjective()
        {
            for (int i = 0; i < types.Length; i++)
            {
                QuestObject currObj = GameManager.QuestObjects[types[i]];

                // While the previous objective is unfinished, every object of this one is locked.
                if (objectiveIndex != 0 && quest.objectives[objectiveIndex - 1].state != QuestState.Finished)
                {
                    currObj.canInteractWith = false;
                    continue;
                }

                if (i == 0 && !currObj.hasInteractedWith)
                {
                    currObj.canInteractWith = true;
                }
                
                // For an ordered AND objective, an item stays locked and reset until every valid one
                // before it is used; invalid ones, such as dead neighbours, do not block. Otherwise
                // unlocking follows validity.
                if(condition == ObjectiveCondition.AND && !allowAnyOrder && i != 0 && types.Take(i).Any(t => GameManager.QuestObjects[t].isValidQuestObjective && !GameManager.QuestObjects[t].hasInteractedWith))
                {
                    // Resetting hasInteractedWith here undoes a use that was made out of order.
                    currObj.canInteractWith = false;
                    currObj.hasInteractedWith = false;
                }
                else
                {
                    // This can mark an already-used object as usable again; CanInteract still
                    // refuses it because hasInteractedWith is set.
                    currObj.canInteractWith = currObj.isValidQuestObjective;
                }
            }
        }

        /// <summary>
        /// With an empty types list, AND counts as complete and OR never does.
        /// </summary>
        public bool HasCompleted()
        {
            bool value = true;

            switch (condition)
            {
                case ObjectiveCondition.AND:
                    // Invalid objects count as done, so an AND over three neighbours with one dead
                    // needs only the two living ones.
                    for (int i = 0; i < types.Length; i++)
                    {
                        if (GameManager.QuestObjects[types[i]].isValidQuestObjective && 
                            !GameManager.QuestObjects[types[i]].hasInteractedWith)
                        {
                            value = false;
                            break;
                        }
                    }
                    break;
                case ObjectiveCondition.OR:
                    // OR needs one object that has been used and is still marked usable.
                    value = false;

                    for (int i = 0; i < types.Length; i++)
                    {
                        if (GameManager.QuestObjects[types[i]].hasInteractedWith 
                            && GameManager.QuestObjects[types[i]].canInteractWith)
                        {
                            value = true;
                            break;
                        }
                    }
                    break;
            }

            return value;
        }
    }

    public enum QuestFinishEvent
    {
        None,
        Transition_To_Bed,
        Transition_To_Exterior,
        Transition_To_BasementHallway,
        Transition_To_Basement
    }
    public QuestFinishEvent finishEvent;
    public float fadeInDelay;

    public bool fadeTextMessage, skipFadeIn, incrementStageIndex;
    public bool givePlayerBat, givePlayerLeg, incrementRedness;
    public string questName = "New Quest";
    [Space]
    public Objective[] objectives = new Objective[0];

    /// <summary>
    /// Static, so redness adds up across the quests of a level (GameManager clears it when a level
    /// starts): after three increments the filter is 30% of the way from white to red.
    /// </summary>
    internal static float redness;

    /// <summary>
    /// Every objective must report done; an empty list counts as complete.
    /// </summary>
    public bool HasCompleted()
    {
        bool value = true;

        for (int i = 0; i < objectives.Length; i++)
        {
            if (!objectives[i].HasCompleted())
            {
                value = false;
                break;
            }
        }

        return value;
    }

    public void StartQuest(PlayerControlModule player)
    {
        if (incrementRedness)
        {
            redness += 0.1f;
        }

        player.UIModule.playerBat.enabled = givePlayerBat;
        // The bat quest starts a slight camera shake with no end time; other quests stop the
        // shake.
        player.SetShake(givePlayerBat, 0.06f);

        // With the bat the filter is pure red; otherwise a redness of 0.2 tints it 20% of the way
        // from white to red.
        player.ppVolume.profile.TryGet(out ColorAdjustments color);
        color.colorFilter.Override(givePlayerBat ? Color.red : Color.Lerp(Color.white, Color.red, redness));

        player.UIModule.playerLimbLeg.enabled = givePlayerLeg;
    }

    public void CompleteQuest(PlayerControlModule player, Action onNextQuestReady = null)
    {
        Transform transitionTarget = null;

        switch (finishEvent)
        {
            case QuestFinishEvent.Transition_To_Bed:
                transitionTarget = GameManager.instance.playerBedSpawn;
                break;
            case QuestFinishEvent.Transition_To_Exterior:
                transitionTarget = GameManager.instance.playerExteriorSpawn;
                break;
            case QuestFinishEvent.Transition_To_Basement:
                transitionTarget = GameManager.instance.playerBasementSpawn;
                break;
            case QuestFinishEvent.Transition_To_BasementHallway:
                transitionTarget = GameManager.instance.playerBasementHallwaySpawn;
                break;
            // With no transition the callback runs at once, and both the stage increment and the
            // fade are skipped.
            case QuestFinishEvent.None:
                onNextQuestReady?.Invoke();
                return;
        }

        if (incrementStageIndex)
        {
            GameManager.IncrementStageIndex();
        }

        // The player is moved and the next quest readied only inside the fade callback.
        GameManager.Fade(0.5f, 2f, 0.5f, fadeTextMessage ? null : "", skipFadeIn, () =>
        {
            player.PositionPlayer(transitionTarget.position, transitionTarget.rotation);
            onNextQuestReady?.Invoke();
        }, null, fadeInDelay);
    }
}
