/*
 * An interactable point of interest that opens a dialog chosen by the interior stage, falling back
 * to the latest earlier stage's dialog that is set.
 */
using UnityEngine;

public class POI : Interactable
{
    [SerializeField] private Dialog _dialog;
    [SerializeField] private Dialog _dialogStage2;
    [SerializeField] private Dialog _dialogStage3;
    [SerializeField] private Dialog _dialogStage4;

    private void OnValidate()
    {
        canInteractColour = Color.cyan;
    }

    public override bool OnInteract(PlayerControlModule player)
    {
        Dialog toOpen = null;

        // At stage 2 with only _dialog and _dialogStage2 set, _dialogStage2 opens; a stage outside
        // 0 to 3 leaves toOpen null and no dialog opens.
        switch (GameManager.instance.interiorStageIndex)
        {
            case 0:
                toOpen = _dialog;
                break;
            case 1:
                toOpen = _dialogStage2 ?? _dialog;
                break;
            case 2:
                toOpen = _dialogStage3 ?? _dialogStage2 ?? _dialog;
                break;
            case 3:
                toOpen = _dialogStage4 ?? _dialogStage3 ?? _dialogStage2 ?? _dialog;
                break;
        }

        if (toOpen != null)
        {
            player.DialogModule.OpenTree(null, toOpen);
        }

        return base.OnInteract(player);
    }
}
