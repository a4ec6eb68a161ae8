/*
 * Asset of key bindings with keyboard defaults, read by the dialog and interaction modules and by
 * GameManager when writing key names into prompts.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ControlScheme", menuName = "Ordinary Day/ControlScheme", order = 1)]
public class ControlScheme : ScriptableObject
{
    public KeyCode forward = KeyCode.W;
    public KeyCode backward = KeyCode.S;

    public KeyCode left = KeyCode.A;
    public KeyCode right = KeyCode.D;

    public KeyCode interact = KeyCode.E;
    public KeyCode skipDialog = KeyCode.F;

    public KeyCode pauseMenu = KeyCode.Escape;
}
