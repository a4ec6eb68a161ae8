/*
 * Asset for one conversation: an array of lines, each with speaker, text, pitch and a link to the
 * next line, plus voice clips.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Dialog", menuName = "Ordinary Day/Dialog", order = 1)]
public class Dialog : ScriptableObject
{
    [Serializable]
    public class DialogOption
    {
        public string actor = "Neighbour";
        [TextArea(0, 10)] public string text;
        [Range(-3, 3)] public float pitch = 1.0f;

        public bool terminatesDialog = false;
        /// <summary>
        /// -1 makes DialogModule advance to the next array entry; any other value jumps to that
        /// index.
        /// </summary>
        public int nextNodeIndex = -1;

        public Action onOptionComplete;
    }

    public AudioClip[] voice = new AudioClip[0];
    public DialogOption[] dialog = new DialogOption[0];
}
