/*
 * Runs the quest list in order. SetCurrentQuest clones the next Quest asset, starts it and builds
 * one UI row per objective. Update polls each in-progress objective and strikes through finished
 * ones. Once the whole quest is done, it calls CompleteQuest with a callback that resets every
 * registered quest object, starts the next quest and raises GameManager.onQuestComplete.
 */
using TMPro;
using UnityEngine;

public class ObjectiveHandler : MonoBehaviour
{
    public PlayerControlModule PlayerControlModule { get; private set; }

    public Quest[] quests = new Quest[0];
    public Quest currentQuest;
    /// <summary>
    /// Points at the next quest to start, because SetCurrentQuest increments it right after
    /// starting a quest.
    /// </summary>
    private int currentQuestIndex = 0;

    private bool currentQuestComplete;

    private void Awake() { PlayerControlModule = GetComponent<PlayerControlModule>(); }

    private void Start() { SetCurrentQuest(quests[currentQuestIndex]); }

    private void Update()
    {
        // The completion flag stops polling while CompleteQuest runs and before its callback
        // starts the next quest.
        if (currentQuest == null || currentQuestComplete)
            return;

        foreach (var objective in currentQuest.objectives)
        {
            if (objective.state == Quest.Objective.QuestState.InProgress && objective.HasCompleted())
            {
                objective.state = Quest.Objective.QuestState.Finished;
                objective.objectiveText.text = $"<s>{objective.objectiveText.text}</s>";

                if (currentQuest.HasCompleted())
                {
                    objective.state = Quest.Objective.QuestState.InProgress;

                    currentQuestComplete = true;
                    currentQuest.CompleteQuest(PlayerControlModule, delegate
                    {
                        foreach (var keyPair in GameManager.QuestObjects)
                            keyPair.Value.ResetQuestObject(PlayerControlModule, quests[currentQuestIndex].questName);

                        currentQuest = null;
                        SetCurrentQuest(quests[currentQuestIndex]);

                        GameManager.onQuestComplete?.Invoke();
                    });

                    // Leaves the loop, so the remaining objectives are not refreshed on this
                    // frame.
                    return;
                }
            }

            // Every objective is refreshed each frame, finished or not, until the quest completes.
            objective.RefreshObjective();
        }
    }

    public void SetCurrentQuest(Quest quest)
    {
        // Removes the previous quest's objective rows before new ones are built.
        for (var i = PlayerControlModule.UIModule.objectiveAnchor.childCount - 1; i >= 0; i--)
            Destroy(PlayerControlModule.UIModule.objectiveAnchor.GetChild(i).gameObject);

        // Clones the asset, so objective state and text links change the copy, not the shared
        // asset.
        currentQuest = Instantiate(quest);
        currentQuest.StartQuest(PlayerControlModule);
        currentQuestComplete = false;

        PlayerControlModule.UIModule.questName.text = currentQuest.questName;

        var index = 0;
        foreach (var objective in currentQuest.objectives)
        {
            var obj = Instantiate(PlayerControlModule.UIModule.objectivePrefab).transform;
            obj.SetParent(PlayerControlModule.UIModule.objectiveAnchor);
            obj.localPosition = Vector3.zero;
            obj.localRotation = Quaternion.identity;
            obj.localScale = Vector3.one;

            objective.objectiveText = obj.GetComponentInChildren<TextMeshProUGUI>();
            objective.objectiveText.text = objective.objectiveName;

            objective.quest = currentQuest;
            // Each objective learns its quest and its position in the objective list.
            objective.objectiveIndex = index;
            index++;
        }

        currentQuestIndex++;
    }
}
