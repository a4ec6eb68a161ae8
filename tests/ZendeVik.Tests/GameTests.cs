/*
 * Drives the main menu (build index 0) and the house level (build index 1) through the simulated
 * host. Each test loads a scene, feeds it keys, mouse axes and cursor positions, steps frames or
 * seconds, and then checks components that it finds by object name. Every input helper ends with a
 * frame, so the scene's update has seen the input before the assertions run. Statics such as
 * GameManager.SMAA, RitualCircle.allowGore and the kill list outlive a scene. Tests therefore set
 * them before a load to see whether the scene keeps, reads or resets them.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace ZendeVik.Tests
{
    /// <summary>The game as examples/OrdinaryDay hosts it: its scenes, loaded anew in each test.</summary>
    public class GameTests : Play
    {
        /// <summary>
        /// Mixer parameter names in slider order. SetVolumes derives each slider's object name by
        /// swapping Volume for Slider, so MasterVolume pairs with MasterSlider.
        /// </summary>
        static readonly string[] Volumes = { "MasterVolume", "SFXVolume", "MusicVolume", "VoiceVolume" };

        /// <summary>
        /// xUnit builds a new instance for every test, so the scenes are registered afresh before
        /// each one.
        /// </summary>
        public GameTests() => Scenes.Register();

        /// <summary>
        /// Starts the asynchronous load and steps one frame, so the new scene is active before the
        /// caller looks anything up in it.
        /// </summary>
        static void Load(int index) { SceneManager.LoadSceneAsync(index); Host.Frame(); }
        /// <summary>
        /// GameObject.Find returns null for an absent name, so a missing object fails here with a
        /// NullReferenceException rather than yielding a null component.
        /// </summary>
        static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();
        /// <summary>
        /// Places the cursor at the object's transform position and steps a frame, so hover
        /// handlers see it before the caller acts.
        /// </summary>
        static void Point(string name) { Host.MousePosition = GameObject.Find(name).transform.position; Host.Frame(); }
        static void Click(string name) { Point(name); Host.Tap(KeyCode.Mouse0); Host.Frame(); }
        /// <summary>
        /// Keeps the key down for the given simulated seconds, then releases it and steps once more
        /// so the release is read.
        /// </summary>
        static void Hold(KeyCode key, float seconds) { Host.Press(key); Host.Run(seconds); Host.Release(key); Host.Frame(); }
        /// <summary>
        /// Both axes are zeroed after a single frame, so each call turns the view once by that
        /// delta instead of spinning it every frame.
        /// </summary>
        static void Look(float x, float y) { Host.SetAxis("Mouse X", x); Host.SetAxis("Mouse Y", y); Host.Frame(); Host.SetAxis("Mouse X", 0); Host.SetAxis("Mouse Y", 0); }
        /// <summary>
        /// Slider i gets first minus i. With first -1 the four sliders read -1, -2, -3 and -4,
        /// which callers then expect back from the mixer in the same order.
        /// </summary>
        static void SetVolumes(float first) { for (int i = 0; i < 4; i++) Get<Slider>(Volumes[i].Replace("Volume", "Slider")).value = first - i; }
        /// <summary>
        /// Loads the house and waits up to six seconds for the opening fade to end, so the player
        /// is no longer locked when the test starts moving him.
        /// </summary>
        static PlayerControlModule Revealed()
        {
            Load(1);
            Assert.True(Host.RunUntil(() => !GameManager.IsFading, 6));
            return PlayerControlModule.instance;
        }

        [Fact]
        public void MainMenuPlaysMusicShowsTheSettingsPassesThemOnAndStartsTheGameOnceFadedIn()
        {
            // Set on the mixer before the menu loads, so the slider assertion below shows the menu
            // takes its starting value from the mixer.
            Scenes.Mixer.SetFloat("MusicVolume", -20);
            RitualCircle.allowGore = false;
            Load(0);
            var music = Get<AudioSource>("mainSource");
            Assert.Equal(("MenuMusic", true), (music.clip.name, music.isPlaying));
            Assert.Equal((-20f, false), (Get<Slider>("MusicSlider").value, Get<Toggle>("Gore").isOn));
            Assert.Null(GameObject.Find("PlatformText"));
            SetVolumes(-1);
            // Each slider writes through to its own mixer parameter, in the order of Volumes.
            Assert.Equal(new[] { -1f, -2f, -3f, -4f }, Volumes.Select(GameManager.GetMixerValue));
            Get<TMP_Dropdown>("Quality").value = 1;
            Get<Toggle>("SMAA").isOn = false;
            Get<Toggle>("Gore").isOn = true;
            // The quality dropdown, the SMAA toggle and the gore toggle each write straight to
            // their global setting.
            Assert.Equal((1, false, true), (QualitySettings.GetQualityLevel(), GameManager.SMAA, RitualCircle.allowGore));
            // Restores the static, so later tests start with antialiasing on.
            GameManager.SMAA = true;
            Click("Quit");
            // Under the host, quitting only records the request, so the menu stays loaded and
            // StartGame can still be clicked.
            Assert.True(Host.QuitRequested);
            Click("StartGame");
            // After 1.5 seconds the menu is still the active scene, because the switch waits for
            // the fade. House only becomes active within the following three seconds.
            Host.Run(1.5f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "House", 3));
        }

        [Fact]
        public void LevelStartClearsTheStaticsRevealsTheSceneAndTakesCursorAntialiasingAndControls()
        {
            // Seeds the static kill list, so the empty check below proves that loading the level
            // clears it.
            GameManager.allKilled.Add(null);
            GameManager.SMAA = false;
            Load(1);
            // The camera is checked after SMAA is turned back on. It keeps the setting it read
            // when the level started, so SMAA is read once and not followed later.
            GameManager.SMAA = true;
            var player = PlayerControlModule.instance;
            Assert.Empty(GameManager.allKilled);
            Assert.Equal(AntialiasingMode.None, player.view.GetComponent<UniversalAdditionalCameraData>().antialiasing);
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
            Assert.Same(Scenes.Scheme, player.controlScheme);
            var fade = Get<Image>("Fade");
            // Two seconds in, the fade image is still fully opaque. It clears within the next
            // three seconds, at which point IsFading drops.
            Host.Run(2f);
            Assert.Equal(1f, fade.color.a);
            Assert.True(Host.RunUntil(() => fade.color.a == 0f && !GameManager.IsFading, 3f));
        }

        [Fact]
        public void PlayerWalksAlongItsFacingLooksWithClampedPitchBobsStepsAndShakes()
        {
            var player = Revealed();
            var view = player.view.transform;
            // A positive Mouse X turns the player to face +x, so walking forward moves him along x
            // while z stays near zero.
            Look(18, 0);
            Host.Press(KeyCode.W);
            Host.Run(1f);
            var steps = Get<AudioSource>("Footsteps");
            // Walking plays the footsteps above half volume and bobs the view away from its rest
            // height of 1.
            Assert.True(steps.isPlaying && steps.volume > 0.5f && view.localPosition.y != 1f);
            Host.Release(KeyCode.W);
            Assert.True(player.transform.position.x > 1f && Mathf.Abs(player.transform.position.z) < 0.01f);
            // At a low frame rate several physics steps share one input and still push along the facing.
            Host.Press(KeyCode.W);
            Host.Run(1f, 0.06f);
            Host.Release(KeyCode.W);
            Assert.True(player.transform.position.x > 3f && Mathf.Abs(player.transform.position.z) < 0.01f);
            // A large downward pull would overshoot without the pitch clamp. After the small
            // correction the view still points steeply down yet keeps its +x heading, so the pitch
            // never flipped over the vertical.
            Look(0, -100);
            Look(0, 2);
            Assert.True(view.forward.x > 0f && view.forward.y < -0.9f);
            // Lets the view settle first, so the exact rest position can be compared once the
            // shake has run out.
            Host.Run(0.5f);
            // The shake lasts 0.5 seconds. One frame in, the view is off its rest spot, and after
            // 0.5 seconds it is back at exactly (0, 1, 0).
            player.SetShake(true, 0.5f, 0.2f);
            Host.Frame();
            Assert.NotEqual(new Vector3(0, 1, 0), view.localPosition);
            Host.Run(0.5f);
            Assert.Equal(new Vector3(0, 1, 0), view.localPosition);
        }

        [Fact]
        public void InputIsLockedWhileFadingInDialogInTheEndSequenceOrPausedAndPauseIsRefusedInDialog()
        {
            Load(1);
            var player = PlayerControlModule.instance;
            // Each attempt tries both walking and turning. The final assertion shows that none of
            // the four attempts moved or turned the player.
            void TryMove() { Hold(KeyCode.W, 0.5f); Look(10, 0); }
            // The first attempt is made while the opening fade is still running.
            TryMove();
            Host.RunUntil(() => !GameManager.IsFading, 6);
            // A non-null current dialog counts as being in dialog. Escape is refused while it is
            // set, so the pause menu stays shut.
            player.DialogModule.currentDialog = ScriptableObject.CreateInstance<Dialog>();
            Host.Tap(KeyCode.Escape);
            TryMove();
            Assert.False(player.UIModule.pauseMenu.activeSelf);
            player.DialogModule.currentDialog = null;
            // The end-sequence flag alone locks the controls.
            RitualCircle.isEndSequence = true;
            TryMove();
            RitualCircle.isEndSequence = false;
            // With nothing else locking, Escape now pauses, and the next attempt is made while
            // paused.
            Host.Tap(KeyCode.Escape);
            TryMove();
            Assert.True(player.UIModule.pauseMenu.activeSelf);
            Assert.Equal((Vector3.zero, 0f), (player.transform.position, player.view.transform.eulerAngles.y));
        }

        [Fact]
        public void CrosshairShowsWhatIsWithinReachEInteractsAndHeldThingsFollowTheAnchor()
        {
            var player = Revealed();
            var ui = player.UIModule;
            Assert.Equal((Color.white, ""), (ui.crosshair.color, ui.crosshairText.text));
            // From this spot the crosshair rests on something within reach, so it turns green and
            // shows the E prompt.
            player.transform.position = new Vector3(0, 0, 1.5f);
            Host.Frame();
            Assert.Equal((Color.green, "[E]"), (ui.crosshair.color, ui.crosshairText.text));
            Host.Tap(KeyCode.E);
            Assert.Contains("INTERACTED", logs);
            // A collider-backed QuestObject placed ahead of that spot takes the crosshair. It
            // turns red and the prompt is cleared.
            Make<QuestObject>().gameObject.AddComponent<BoxCollider>().transform.position = new Vector3(0, 1, 3);
            Host.Frame();
            Assert.Equal((Color.red, ""), (ui.crosshair.color, ui.crosshairText.text));

            var cup = new GameObject("Cup");
            var rb = cup.AddComponent<Rigidbody>();
            var hands = player.GetComponent<InteractionModule>();
            // Grab parents the cup to GrabAnchor, makes its rigidbody kinematic and snaps it to
            // the anchor's position. Drop undoes both the parenting and the kinematic flag.
            hands.Grab(cup.AddComponent<Interactable>());
            Assert.Equal((true, "GrabAnchor", cup.transform.parent.position), (rb.isKinematic, cup.transform.parent.name, cup.transform.position));
            hands.Drop();
            Assert.False(rb.isKinematic);
            Assert.Null(cup.transform.parent);
        }

        [Fact]
        public void PauseMenuTogglesItsSettingsReachTheirTargetsAndReturnToMenuWaitsForNoFade()
        {
            Load(1);
            var player = PlayerControlModule.instance;
            Host.Tap(KeyCode.Escape);
            // Pausing confines the cursor and shows it.
            Assert.Equal((true, CursorLockMode.Confined, true), (player.UIModule.pauseMenu.activeSelf, Cursor.lockState, Cursor.visible));
            Get<Slider>("SensitivitySlider").value = 2;
            Get<Toggle>("HeadBob").isOn = false;
            Get<TMP_Dropdown>("Quality").value = 0;
            SetVolumes(-5);
            // The sensitivity slider, the head-bob toggle and the quality dropdown write through
            // to the player and to QualitySettings.
            Assert.Equal((2f, false, 0), (player.sensitivity, player.allowHeadbob, QualitySettings.GetQualityLevel()));
            Assert.Equal(new[] { -5f, -6f, -7f, -8f }, Volumes.Select(GameManager.GetMixerValue));
            // Clicked while the opening fade still runs, ReturnToMenu does nothing: a second later
            // House is still active.
            Click("ReturnToMenu");
            Host.Run(1);
            Assert.Equal("House", SceneManager.GetActiveScene().name);
            Host.RunUntil(() => !GameManager.IsFading, 6);
            // A second Escape closes the menu and locks the cursor again. The next Escape reopens
            // it, so the click after the fade can land.
            Host.Tap(KeyCode.Escape);
            Assert.Equal((false, CursorLockMode.Locked), (player.UIModule.pauseMenu.activeSelf, Cursor.lockState));
            Host.Tap(KeyCode.Escape);
            Click("ReturnToMenu");
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 3));
        }

        [Fact]
        public void ManagerCrossfadesMusicSoundsAndGrowsUIAudioElementsSavesScreenshotsAndServesStagesKeysAndTrees()
        {
            Load(0);
            var song = Scenes.Clip("Song", 30);
            // FadeToSong crossfades. After 1.2 seconds the main source plays the new song at full
            // volume and the secondary source has stopped.
            GameManager.FadeToSong(1f, song);
            Host.Run(1.2f);
            var main = Get<AudioSource>("mainSource");
            Assert.Equal((song, true, 1f), (main.clip, main.isPlaying, main.volume));
            Assert.False(Get<AudioSource>("secondarySource").isPlaying);

            var utility = Get<AudioSource>("utilitySource");
            var start = GameObject.Find("StartGame").transform;
            Point("StartGame");
            // Hovering StartGame plays the hover sound and grows it to scale 1.1. Pointing
            // elsewhere shrinks it back to 1, and the newly hovered dropdown stays at 1.
            Assert.Equal(("UIHover", true, 1.1f), (utility.clip.name, utility.isPlaying, start.localScale.x));
            Point("Quality");
            Assert.Equal((1f, 1f), (start.localScale.x, GameObject.Find("Quality").transform.localScale.x));
            Point("MasterSlider");
            Host.Tap(KeyCode.Mouse0);
            Assert.Equal("UIClick", utility.clip.name);

            // Screenshots go to the desktop folder, or to the working directory when the platform
            // reports none. The new PNG is found by set difference, and Single throws unless
            // exactly one file appeared.
            var dir = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) is var d && d != "" ? d : ".");
            var before = Directory.GetFiles(dir, "*.png");
            Host.Tap(KeyCode.P);
            File.Delete(Directory.GetFiles(dir, "*.png").Except(before).Single());

            Load(1);
            var gm = GameManager.instance;
            // Stepping the stage index turns off the first interior stage and turns on the second.
            GameManager.IncrementStageIndex();
            Assert.Equal((1, false, true), (gm.interiorStageIndex, gm.interiorStages[0].activeSelf, gm.interiorStages[1].activeSelf));
            // Placeholders in braces are replaced with the bound key names.
            Assert.Equal("E to use, F to skip", GameManager.GetControlKeys("{interact} to use, {skip} to skip"));
            Assert.Same(gm.maryDialog, GameManager.GetDialogTree(QuestObjectType.Mary));
            // A type with no dialog tree yields null, and an unknown mixer parameter reads as 0.
            Assert.Null(GameManager.GetDialogTree(QuestObjectType.Fridge));
            Assert.Equal(0f, GameManager.GetMixerValue("Unknown"));
        }

        [Fact]
        public void BillboardTurnsItsBackToThePlayerWhenTheHouseIsLoadedFromTheMenu()
        {
            Load(0);
            Load(1);
            // With the house loaded after the menu, standing at (9, 0, 6) makes the billboard face
            // world left, that is, turn its back to the player.
            PlayerControlModule.instance.transform.position = new Vector3(9, 0, 6);
            Host.Frame();
            Assert.True((GameObject.Find("Billboard").transform.forward - Vector3.left).magnitude < 1e-3f);
        }
    }
}
