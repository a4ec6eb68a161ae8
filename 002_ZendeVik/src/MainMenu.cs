/*
 * Handlers for the main menu. On start it shows the cursor, syncs the music slider and gore toggle
 * with current values, and fades to the menu music. Buttons, toggles and sliders call the public
 * methods, which write straight to quality settings, the audio mixer or static flags.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [SerializeField] private AudioClip _mainMenuMusic;

    [SerializeField] private Slider _musicSlider;
    [SerializeField] private Toggle _allowGore;

    [SerializeField] private TextMeshProUGUI platformText;

    private void Awake()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.Confined;

        // The platform note shows only in WebGL builds.
        platformText.gameObject.SetActive(Application.platform == RuntimePlatform.WebGLPlayer);
    }

    private void Start()
    {
        // Reads the mixer parameter so the slider opens at the current level.
        _musicSlider.value = GameManager.GetMixerValue("MusicVolume");
        _allowGore.isOn = RitualCircle.allowGore;

        GameManager.FadeToSong(1.0f, _mainMenuMusic);
    }

    public void StartGame()
    {
        // Scene 1 starts loading only once the screen is fully black.
        GameManager.Fade(0.5f, 2.0f, 0.5f, fadeOutOnly: false, onFadedIn: delegate { GameManager.LoadLevel(1); });
    }

    public void Quit() { Application.Quit(); }

    public void ToggleGore(bool value) { RitualCircle.allowGore = value; }
    public void SetQualityLevel(int level) { QualitySettings.SetQualityLevel(level); }
    public void ToggleSMAA(bool value) { GameManager.SMAA = value; }

    public void SetMasterVolume(float value) { GameManager.SetMixerValue("MasterVolume", value); }
    public void SetSFXVolume(float value) { GameManager.SetMixerValue("SFXVolume", value); }
    public void SetMusicVolume(float value) { GameManager.SetMixerValue("MusicVolume", value); }
    public void SetVoicesVolume(float value) { GameManager.SetMixerValue("VoiceVolume", value); }
}
