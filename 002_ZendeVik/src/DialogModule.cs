/*
 * Steps the player through a Dialog asset. OpenTree stores the dialog and callback, shows a line
 * and turns the player toward the speaker. Each skip-key press then moves along the line links
 * until a line that terminates the dialog closes the menu and runs the finish callback.
 */
using System;
using UnityEngine;

public class DialogModule : MonoBehaviour
{
    public PlayerControlModule PlayerControlModule { get; private set; }

    public Dialog currentDialog;
    private int currentDialogIndex = 0;

    private Action onDialogFinished;

    private void Awake() { PlayerControlModule = GetComponent<PlayerControlModule>(); }

    private void Update()
    {
        if (currentDialog == null)
            return;

        if (Input.GetKeyDown(PlayerControlModule.controlScheme.skipDialog))
            NextNode();
    }

    public void OpenTree(Transform lookTarget, Dialog dialog, Action onDialogFinished = null)
    {
        this.onDialogFinished = onDialogFinished;
        currentDialog = dialog;

        // Shows the line at currentDialogIndex, which starts at 0 and is reset to 0 whenever a
        // dialog terminates.
        PlayerControlModule.UIModule.SetDialog(dialog.dialog[currentDialogIndex]);

        PlayerControlModule.SetLookAtTarget(lookTarget);
    }

    private void NextNode()
    {
        if (currentDialog.dialog[currentDialogIndex].terminatesDialog)
        {
            PlayerControlModule.UIModule.CloseDialogMenu();
            currentDialog = null;
            currentDialogIndex = 0;

            // The callback is cleared before invoking so a later dialog cannot fire it a second
            // time, and a dialog it opens keeps its own.
            Action finished = onDialogFinished;
            onDialogFinished = null;
            finished?.Invoke();
            return;
        }

        currentDialogIndex = (currentDialog.dialog[currentDialogIndex].nextNodeIndex == -1
            ? currentDialogIndex + 1
            : currentDialog.dialog[currentDialogIndex].nextNodeIndex);
        PlayerControlModule.UIModule.SetDialog(currentDialog.dialog[currentDialogIndex]);
    }
}
