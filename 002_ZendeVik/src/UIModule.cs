/*
 * Runs the player's HUD, pause menu, settings controls and dialog box, alongside the
 * PlayerControlModule on the same object. Awake copies the starting sensitivity, quality level and
 * music volume into the menu widgets. Update toggles the pause menu from the control scheme.
 * SetDialog opens the box and starts a coroutine that fills in placeholders, then types the line
 * out one character at a time while reading inline delay and pitch tags. CloseDialogMenu stops
 * that coroutine and clears the open flag, so the next line waits for the box again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIModule : MonoBehaviour
{
    public Image crosshair;
    public Image playerBat;
    public Image playerLimbLeg;
    [Space]
    public GameObject pauseMenu;
    [SerializeField] private Slider _musicSlider;
    [SerializeField] private Slider _sensitivitySlider;
    [SerializeField] private TMP_Dropdown _qualityLevel;

    [Space]
    public TextMeshProUGUI questName;
    public Transform objectiveAnchor;
    public GameObject objectivePrefab;

    [Space]
    public AudioSource voiceSource;
    public Animator dialogBox;
    public TextMeshProUGUI dialogText;
    public TextMeshProUGUI dialogActorText;

    [Space]
    public TextMeshProUGUI dialogSkipText;
    /// <summary>
    /// Passed through GameManager.GetControlKeys and shown in dialogSkipText each time the box
    /// opens.
    /// </summary>
    public string dialogSkipString = "({skip} to skip)";

    public TextMeshProUGUI crosshairText;
    public string crosshairString = "[{interact}]";

    /// <summary>
    /// Set once typing has started, so later lines skip the wait for the box; CloseDialogMenu
    /// resets it.
    /// </summary>
    private bool hasOpenedDialog = false;

    public PlayerControlModule PlayerControlModule { get; private set; }

    private void Awake()
    {
        PlayerControlModule = GetComponent<PlayerControlModule>();
        // WebGL starts at sensitivity 1 and other platforms at 5; the slider is then synced to
        // that value.
        PlayerControlModule.sensitivity = Application.platform == RuntimePlatform.WebGLPlayer ? 1 : 5;
        _qualityLevel.value = QualitySettings.GetQualityLevel();
        _musicSlider.value = GameManager.GetMixerValue("MusicVolume");
        _sensitivitySlider.value = PlayerControlModule.sensitivity;
    }

    private void Start()
    {
        CloseDialogMenu();
    }

    private void Update()
    {
        // The pause key is ignored during the ritual end sequence and while a dialog is running.
        if (Input.GetKeyDown(PlayerControlModule.controlScheme.pauseMenu) && !RitualCircle.isEndSequence && PlayerControlModule.DialogModule.currentDialog == null)
        {
            if (!pauseMenu.activeInHierarchy)
            {
                OpenPauseMenu();
            }
            else
            {
                ClosePauseMenu();
            }
        }
    }

    public void OpenPauseMenu()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.Confined;
        pauseMenu.SetActive(true);
    }

    public void ClosePauseMenu()
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        pauseMenu.SetActive(false);
    }

    public void CloseDialogMenu()
    {
        hasOpenedDialog = false;
        // Stops the typing coroutine mid-line, so no further characters or voice clips follow the
        // close.
        StopAllCoroutines();
        dialogBox.SetBool("IsOpen", false);
        PlayerControlModule.SetLookAtTarget(null, null);
    }

    public void OpenDialogMenu()
    {
        dialogBox.SetBool("IsOpen", true);
    }

    public void SetDialog(Dialog.DialogOption option)
    {
        if (option == null)
        {
            return;
        }

        // The skip hint is refreshed only when the box goes from closed to open.
        if (!dialogBox.GetBool("IsOpen"))
        {
            dialogSkipText.text = GameManager.GetControlKeys(dialogSkipString);
            OpenDialogMenu();
        }
        dialogActorText.text = option.actor;
        dialogText.text = string.Empty;
        // Any line still being typed is dropped, so only the newest option is shown.
        StopAllCoroutines();
        StartCoroutine(Process());

        IEnumerator Process()
        {
            RectTransform rect = (dialogBox.transform as RectTransform);
            // The first line waits until the box's position is below -100 on y; after that,
            // hasOpenedDialog lets later lines start at once.
            yield return new WaitUntil(() => rect.position.y < -100f || hasOpenedDialog);
            hasOpenedDialog = true;

            string processedText = option.text.Replace("{LastKilled}", GameManager.lastKilled != null ? $"{GameManager.lastKilled.type}" : string.Empty);
            processedText = processedText.Replace("{AllKilled}", GameManager.allKilled.Count > 0 ? string.Join(',', GameManager.allKilled.Select(n => n.type.ToString())) : "");
            // {RandomAlive} becomes the first living entry whose type differs from the speaker,
            // and stays empty unless more than one is alive.
            string text = processedText.Replace("{RandomAlive}", GameManager.allAlive.Count > 1 ? GameManager.allAlive.FirstOrDefault(n => n.type.ToString() != option.actor).type.ToString() : string.Empty);

            dialogText.text = string.Empty;
            int tagStart = -1;
            float delay = 0.05f;

            voiceSource.pitch = option.pitch;
            for (int i = 0; i < text.Length; i++)
            {
                // A random voice clip is played again for every character, tag characters
                // included.
                if (PlayerControlModule.DialogModule.currentDialog.voice.Length > 0)
                {
                    voiceSource.clip = PlayerControlModule.DialogModule.currentDialog.voice[Random.Range(0, PlayerControlModule.DialogModule.currentDialog.voice.Length)];
                    voiceSource.Play();
                }

                if (text[i] == '<')
                {
                    tagStart = i;
                }
                else if (text[i] == '>' && tagStart != -1)
                {
                    // Takes the tag text between the brackets and lowercases it: "<D:0.2>" becomes
                    // "d:0.2", which sets a 0.2 s delay per character.
                    string tagKey = text.Substring(tagStart, i - tagStart).ToLowerInvariant().Replace("<", string.Empty).Replace(">", string.Empty);
                    if (tagKey.StartsWith("d:"))
                    {
                        delay = float.Parse(tagKey.Replace("d:", string.Empty), CultureInfo.InvariantCulture);
                    }
                    else if(tagKey.StartsWith("rd"))
                    {
                        // rd restores the default 0.05 s delay and the option's own pitch.
                        delay = 0.05f;
                        voiceSource.pitch = option.pitch;
                    }
                    else if(tagKey.StartsWith("p:"))
                    {
                        voiceSource.pitch = float.Parse(tagKey.Replace("p:", string.Empty), CultureInfo.InvariantCulture);
                    }
                    // Any other tag is consumed without being displayed or having an effect.
                    tagStart = -1;
                }
                else if (tagStart == -1)
                {
                    dialogText.text += text[i];
                    yield return new WaitForSeconds(delay);
                }
            }
            voiceSource.Stop();
        }
    }

    public void ReturnToMenu()
    {
        // Does nothing while GameManager reports a fade in progress; otherwise it fades and then
        // loads level 0.
        if (!GameManager.IsFading)
        {
            GameManager.Fade(3f, 2f, 0.5f, null, false, () =>
            {
                GameManager.LoadLevel(0, null);
            });
        }
    }

    public void SetSensitivity(float level)
    {
        PlayerControlModule.sensitivity = level;
    }

    public void SetQualityLevel(int level)
    {
        QualitySettings.SetQualityLevel(level);
    }

    public void ToggleHeadbob(bool value)
    {
        PlayerControlModule.allowHeadbob = value;
    }

    /// <summary>
    /// These setters pass menu values straight to the named mixer parameters through GameManager.
    /// </summary>
    public void SetMasterVolume(float value)
    {
        GameManager.SetMixerValue("MasterVolume", value);
    }

    public void SetSFXVolume(float value)
    {
        GameManager.SetMixerValue("SFXVolume", value);
    }

    public void SetMusicVolume(float value)
    {
        GameManager.SetMixerValue("MusicVolume", value);
    }

    public void SetVoicesVolume(float value)
    {
        GameManager.SetMixerValue("VoiceVolume", value);
    }
}
