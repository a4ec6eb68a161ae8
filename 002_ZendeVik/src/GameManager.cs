/*
 * Scene-wide hub reached through the static instance. It resets the shared static game state on
 * load and runs screen fades and music cross-fades as coroutines on itself. It also plays UI hover
 * and click sounds for elements carrying UIAudio, and maps each neighbour quest type to its dialog
 * trees. Other modules call its static helpers, so a GameManager must exist before they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; every static helper below goes through it.
    /// </summary>
    public static GameManager instance;

    /// <summary>
    /// Quest objects keyed by type; ObjectiveHandler resets each entry when a quest completes.
    /// </summary>
    public static Dictionary<QuestObjectType, QuestObject> QuestObjects { get; } = new Dictionary<QuestObjectType, QuestObject>();

    public ControlScheme defaultScheme;
    [SerializeField] private AudioMixer audioMixer;

    [Space]
    [SerializeField] private AudioSource _utilitySource;
    [SerializeField] private AudioSource _mainSource;
    [SerializeField] private AudioSource _secondarySource;
    
    [SerializeField] private AudioClip _uiClick;
    [SerializeField] private AudioClip _uiHover;

    [Space]
    public Transform playerBedSpawn;
    public Transform playerExteriorSpawn;
    public Transform playerBasementHallwaySpawn;
    public Transform playerBasementSpawn;
    public int interiorStageIndex = 0;
    [Space]
    public GameObject[] interiorStages = new GameObject[4];

    [Space]
    public Dialog[] jimmyDialog = new Dialog[0];
    public Dialog jimmyKillDialog;
    public Dialog[] maryDialog = new Dialog[0];
    public Dialog maryKillDialog;
    public Dialog[] dotDialog = new Dialog[0];
    public Dialog dotKillDialog;
    public Dialog[] johnDialog = new Dialog[0];
    public Dialog johnKillDialog;

    [Space]
    [SerializeField] private Image _fade;
    [SerializeField] private TextMeshProUGUI _text;
    public static bool SMAA { get; set; } = true;

    public static List<Neighbour> allKilled = new List<Neighbour>();
    public static List<Neighbour> allAlive = new List<Neighbour>();

    public static Neighbour lastKilled;

    private int dreamMessageIndex;

    /// <summary>
    /// True from the start of a fade until its fade-out ends, or until the hold ends when the
    /// fade-out is skipped.
    /// </summary>
    public static bool IsFading { get; private set; }

    /// <summary>
    /// The UI element under the mouse, kept only when it carries UIAudio; otherwise null.
    /// </summary>
    public GameObject CurrentlyOverUI { get; private set; }
    private GameObject lastSelectedUI;

    /// <summary>
    /// Static fields keep their values across scene loads, so they are cleared here before anything
    /// in the new scene uses them.
    /// </summary>
    private void Awake()
    {
        QuestObjects.Clear();
        allKilled.Clear();
        allAlive.Clear();
        lastKilled = null;
        RitualCircle.isEndSequence = false;
        Quest.redness = 0;

        onQuestComplete = null;

        Application.targetFrameRate = 60;

        instance = this;

        // Starts fully black and only fades out, revealing the scene after a 2 second hold.
        Fade(0.5f, 2.0f, 0.5f, fadeOutOnly: true);
    }

    private void Update()
    {
        // Saves a screenshot at twice the screen resolution to the desktop under a random file
        // name.
        if (Input.GetKeyDown(KeyCode.P))
            ScreenCapture.CaptureScreenshot(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"{Guid.NewGuid()}.png"), 2);
        
        CurrentlyOverUI = TryGetUI();

        if (CurrentlyOverUI?.GetComponent<UIAudio>() == null)
            CurrentlyOverUI = null;

        if (CurrentlyOverUI != null)
        {
            if (Input.GetKeyDown(KeyCode.Mouse0))
                PlayClip(_uiClick);

            // A hover sound and a 0.1 scale bump happen once, on the frame the pointer moves onto
            // a new element.
            if (lastSelectedUI == null || (lastSelectedUI != null && lastSelectedUI != CurrentlyOverUI))
            {
                PlayClip(_uiHover);
                CurrentlyOverUI.transform.localScale += Vector3.one * 0.1f;
            }
        }
        
        // Undoes the 0.1 bump on the element the pointer just left, so the grow and shrink steps
        // stay paired.
        if(lastSelectedUI != null && lastSelectedUI != CurrentlyOverUI)
            lastSelectedUI.transform.localScale -= Vector3.one * 0.1f;
        
        lastSelectedUI = CurrentlyOverUI;
    }

    public static GameManager Create() { return new GameObject("GameManager").AddComponent<GameManager>(); }

    /// <summary>
    /// Hides the current interior stage and shows the next one; the index must stay within
    /// interiorStages.
    /// </summary>
    public static void IncrementStageIndex()
    {
        instance.interiorStages[instance.interiorStageIndex].SetActive(false);
        instance.interiorStageIndex++;
        instance.interiorStages[instance.interiorStageIndex].SetActive(true);
    }

    /// <summary>
    /// Example: with interact bound to E, "Press {interact}" becomes "Press E".
    /// </summary>
    public static string GetControlKeys(string input)
    {
        return input.Replace("{interact}", instance.defaultScheme.interact.ToString())
            .Replace("{skip}", instance.defaultScheme.skipDialog.ToString());
    }

    /// <summary>
    /// Any type other than the four neighbours gets null.
    /// </summary>
    public static Dialog[] GetDialogTree(QuestObjectType type)
    {
        switch (type)
        {
            case QuestObjectType.Jimmy:
                return instance.jimmyDialog;
            case QuestObjectType.Mary:
                return instance.maryDialog;
            case QuestObjectType.Dot:
                return instance.dotDialog;
            case QuestObjectType.John:
                return instance.johnDialog;
            default:
                return null;
        }
    }

    public static Dialog GetKillDialogTree(QuestObjectType type)
    {
        switch (type)
        {
            case QuestObjectType.Jimmy:
                return instance.jimmyKillDialog;
            case QuestObjectType.Mary:
                return instance.maryKillDialog;
            case QuestObjectType.Dot:
                return instance.dotKillDialog;
            case QuestObjectType.John:
                return instance.johnKillDialog;
            default:
                return null;
        }
    }

    public static float GetMixerValue(string id)
    {
        // The return value of GetFloat, which reports whether the parameter exists, is ignored.
        instance.audioMixer.GetFloat(id, out var value);
        return value;
    }

    public static void SetMixerValue(string id, float value) { instance.audioMixer.SetFloat(id, value); }

    public static void LoadLevel(int index, Action onLevelLoaded = null)
    {
        // Called with no song, this fades the current music out.
        FadeToSong();

        // The coroutine runs on the instance, so it stops if that object is destroyed.
        instance.StartCoroutine(LoadScene());

        IEnumerator LoadScene()
        {
            var operation = SceneManager.LoadSceneAsync(index);

            while (!operation.isDone)
                yield return null;
        }
    }

    /// <summary>
    /// With nothing playing, the song starts at once with no fade; otherwise it cross-fades.
    /// </summary>
    public static void FadeToSong(float fadeSpeed = 1.0f, AudioClip song = null)
    {
        if (!instance._mainSource.isPlaying && !instance._secondarySource.isPlaying)
        {
            instance._mainSource.clip = song;
            instance._mainSource.Play();
            return;
        }

        instance.StartCoroutine(FadeToSong());

        // The secondary source rises while the main source falls. Control then passes back to the
        // main source at the same playback time, so the song continues without a jump.
        IEnumerator FadeToSong()
        {
            instance._secondarySource.clip = song;
            instance._secondarySource.volume = 0.0f;

            if (instance._secondarySource.clip != null)
                instance._secondarySource.Play();

            // Example: at fadeSpeed 1 the volume rises by about deltaTime each frame, so the
            // cross-fade takes about one second.
            while (instance._secondarySource.volume < 1.0f)
            {
                instance._secondarySource.volume += Time.deltaTime * fadeSpeed;
                instance._mainSource.volume -= Time.deltaTime * fadeSpeed;
                yield return null;
            }

            instance._mainSource.Stop();
            instance._mainSource.clip = song;
            instance._mainSource.time = instance._secondarySource.time;
            instance._mainSource.volume = 1.0f;

            instance._secondarySource.volume = 0.0f;
            instance._secondarySource.Stop();
            instance._secondarySource.clip = null;

            if (instance._mainSource.clip != null)
                instance._mainSource.Play();
        }
    }

    /// <summary>
    /// Runs in order: an optional delay, a fade to black with the text, a hold, then a fade back.
    /// The callbacks fire at the black point and at the end.
    /// </summary>
    public static void Fade(float fadeInSpeed = 0.5f, float fadeWaitTime = 2.0f, float fadeOutSpeed = 0.5f, string text = null, bool fadeOutOnly = false, Action onFadedIn = null, Action onFadedOut = null, float fadeInDelay = 0.0f, bool callEventOnJustFaded = true, bool doFadeOut = true)
    {
        // dreamMessageIndex goes up by one for each fade called without text.
        if (text == null)
            instance.dreamMessageIndex++;

        instance.StartCoroutine(Fade());

        IEnumerator Fade()
        {
            yield return new WaitForSeconds(fadeInDelay);

            var col = instance._fade.color;
            var texCol = instance._text.color;

            // fadeOutOnly starts fully opaque and skips the fade-in.
            col.a = fadeOutOnly ? 1 : 0;
            texCol.a = 0;
            IsFading = true;
            instance._fade.color = col;
            instance._text.text = text;
            instance._text.color = texCol;

            if (!fadeOutOnly)
            {
                // Example: at fadeInSpeed 0.5 and 60 frames a second, alpha rises about 0.0083 a
                // frame, so the fade-in takes about two seconds.
                for (float i = 0; i <= 1.0f; i += Time.deltaTime * fadeInSpeed)
                {
                    col.a = i;
                    texCol.a = i;
                    instance._fade.color = col;
                    instance._text.color = texCol;
                    yield return null;
                }
            }

            // The loop can end just short of 1, so the overlay is forced fully opaque.
            col.a = 1f;
            instance._fade.color = col;

            // callEventOnJustFaded decides whether onFadedIn runs before the hold or after it.
            if (callEventOnJustFaded)
                onFadedIn?.Invoke();

            yield return new WaitForSeconds(fadeWaitTime);

            if (!callEventOnJustFaded)
                onFadedIn?.Invoke();

            // Without a fade-out the screen stays black and onFadedOut is never called.
            if (!doFadeOut)
            {
                IsFading = false;
                yield break;
            }

            for (float i = 1; i > 0f; i -= Time.deltaTime * fadeOutSpeed)
            {
                col.a = i;
                texCol.a = i;
                instance._fade.color = col;
                instance._text.color = texCol;
                yield return null;
            }

            // The loop stops above 0, so both alphas are forced to fully clear.
            col.a = 0f;
            texCol.a = 0;
            instance._fade.color = col;
            instance._text.color = texCol;
            IsFading = false;

            onFadedOut?.Invoke();
        }
    }

    /// <summary>
    /// All UI sounds share one source, so a new clip cuts off the one before.
    /// </summary>
    private void PlayClip(AudioClip clip)
    {
        _utilitySource.clip = clip;
        _utilitySource.Play();
    }

    private GameObject TryGetUI()
    {
        var eventSystem = EventSystem.current;
        var raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(new PointerEventData(eventSystem) { position = Input.mousePosition }, raycastResults);

        // Takes the first hit, which the EventSystem sorts as the frontmost element.
        return raycastResults.Count > 0 ? raycastResults[0].gameObject : null;
    }

    /// <summary>
    /// Cleared in Awake and invoked by ObjectiveHandler after each completed quest; Door subscribes
    /// to close itself.
    /// </summary>
    public static Action onQuestComplete;
}
