/*
 * Plays the house scene's quests end to end. Each test loads the level, waits out the opening
 * fade, and drives the player by placing him, aiming him and tapping E to use and F to advance
 * dialog. Begin jumps to a quest by setting the private current index by reflection and then
 * starting that quest. Kill lists, redness and the gore flag are static and outlive a scene, so
 * several tests set them around a reload to check what the level resets. The short properties read
 * the state the assertions need: spawns, dialog text, box state, the colour filter and the fade
 * alpha.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static QuestObjectType;

namespace ZendeVik.Tests
{
    /// <summary>Dialogs, quests, quest objects and zones in the House scene as examples/OrdinaryDay builds it.</summary>
    public class QuestTests : Play
    {
        /// <summary>
        /// Every test starts in the first quest with the opening fade already over.
        /// </summary>
        public QuestTests() { Scenes.Register(); House(); }

        static PlayerControlModule p => PlayerControlModule.instance;
        static GameManager gm => GameManager.instance;
        static Vector3 home => gm.playerBedSpawn.position;
        static Vector3 street => gm.playerExteriorSpawn.position;
        static string Said => p.UIModule.dialogText.text;
        static bool BoxOpen => p.UIModule.dialogBox.GetBool("IsOpen");
        static QuestObject Q(QuestObjectType t) => GameManager.QuestObjects[t];
        /// <summary>
        /// TryGet leaves c null when the profile has no ColorAdjustments override, and reading
        /// colorFilter then throws.
        /// </summary>
        static Color Filter() { p.ppVolume.profile.TryGet(out ColorAdjustments c); return c.colorFilter; }
        static float Fade => GameObject.Find("Fade").GetComponent<Image>().color.a;

        static void House()
        {
            SceneManager.LoadSceneAsync(1);
            Host.Frame();
            Assert.True(Host.RunUntil(() => !GameManager.IsFading, 6));
        }

        // Stands the player on a spot, turns him toward a point and presses E.
        static void Use(Vector3 at, Vector3 spot)
        {
            // The aim is flattened by zeroing y, so the player only turns about the vertical axis,
            // whatever the target's height.
            p.PositionPlayer(spot, Quaternion.LookRotation(Vector3.Scale(at - spot, new Vector3(1, 0, 1))));
            Host.Tap(KeyCode.E);
            Host.Frame();
        }
        /// <summary>
        /// Aims at the quest object registered for that type.
        /// </summary>
        static void Use(QuestObjectType t, Vector3 spot) => Use(Q(t).transform.position, spot);

        static void Begin(int quest)
        {
            // The index is set first, so it agrees with the quest handed to SetCurrentQuest. The
            // frame then lets that quest's setup apply.
            Scenes.Set(p.ObjectiveHandler, "currentQuestIndex", quest);
            p.ObjectiveHandler.SetCurrentQuest(p.ObjectiveHandler.quests[quest]);
            Host.Frame();
        }

        [Fact]
        public void DialogTypesTheSpeakersLineTurnsTheViewToHimFollowsFAndClosesOnTheLastNode()
        {
            var sign = Object.FindObjectOfType<DialogTester>().transform;
            Use(GameObject.Find("SignBoard").transform.position, street);
            Host.Run(3f);
            // Three seconds after using the sign from the street spot, the whole line is typed,
            // the box is open and the crosshair is hidden.
            Assert.Equal(("Sign", "Testing, slowly, and high.", true, false), (p.UIModule.dialogActorText.text, Said, BoxOpen, p.UIModule.crosshair.enabled));
            Assert.Equal("Mumble", p.UIModule.voiceSource.clip.name);
            // The view turns to within one degree of the object speaking.
            Assert.True(Vector3.Angle(p.view.transform.forward, sign.position - p.view.transform.position) < 1f);
            Host.Tap(KeyCode.F);
            Host.Run(1f);
            Assert.Equal("Back to normal.", Said);
            Host.Tap(KeyCode.F);
            // F on the last node closes the box, restores the crosshair and clears the current
            // dialog.
            Assert.Equal((false, true), (BoxOpen, p.UIModule.crosshair.enabled));
            Assert.Null(p.DialogModule.currentDialog);
        }

        [Fact]
        public void TypingObeysDelayPitchAndResetTagsFillsTheNamesAndTheEndCallsBackOnce()
        {
            Neighbour N(QuestObjectType t) => (Neighbour)Q(t);
            GameManager.lastKilled = N(Jimmy);
            GameManager.allKilled.AddRange(new[] { N(Jimmy), N(Mary) });
            // RandomAlive draws from allAlive, so the killed neighbours are taken out of it.
            GameManager.allAlive.RemoveAll(n => n.type == Jimmy || n.type == Mary);
            var d = ScriptableObject.CreateInstance<Dialog>();
            // The tags set a per-character delay, a voice pitch of 2 and a reset. The braces are
            // filled from the kill state, with AllKilled joined by commas.
            d.dialog = new[] { new Dialog.DialogOption { actor = "Dot", text = "<d:0.2>a<p:2>b<rd>c {LastKilled}|{AllKilled}|{RandomAlive}", terminatesDialog = true } };
            int calls = 0;
            p.DialogModule.OpenTree(null, d, () => calls++);
            var voice = p.UIModule.voiceSource;
            Host.Frame();
            Host.Run(0.15f);
            // At 0.15 seconds only a is out at pitch 1. By 0.25 seconds b follows at pitch 2, and
            // once typing ends the pitch is back to 1.
            Assert.Equal(("a", 1f), (Said, voice.pitch));
            Host.Run(0.1f);
            Assert.Equal(("ab", 2f), (Said, voice.pitch));
            Host.Run(2f);
            Assert.Equal(("abc Jimmy|Jimmy,Mary|John", 1f), (Said, voice.pitch));
            Host.Tap(KeyCode.F);
            p.DialogModule.OpenTree(null, d);
            Host.Tap(KeyCode.F);
            // The second open has no callback, so closing it leaves calls at 1.
            Assert.Equal((1, false), (calls, BoxOpen));
            // A dialog opened by the end of another calls back its own end.
            p.DialogModule.OpenTree(null, d, () => p.DialogModule.OpenTree(null, d, () => calls++));
            Host.Tap(KeyCode.F);
            Host.Tap(KeyCode.F);
            Assert.Equal(2, calls);
        }

        [Fact]
        public void QuestsListObjectivesUnlockInOrderStrikeThemThroughAndMoveThePlayerToTheNextSpawnInAFade()
        {
            var ui = p.UIModule;
            // Joins every objective line under the anchor, in order.
            string Listed() => string.Join("|", ui.objectiveAnchor.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
            Assert.Equal(("Wake Up", "Make the bed|Check the fridge", false), (ui.questName.text, Listed(), Q(Fridge).canInteractWith));
            Use(Bed, home);
            // Using the bed strikes its line through with <s> tags and unlocks the fridge.
            Assert.Equal(("<s>Make the bed</s>|Check the fridge", true), (Listed(), Q(Fridge).canInteractWith));
            Use(Fridge, home);
            Assert.Equal("Breakfast", ui.questName.text);
            foreach (var t in new[] { Fridge, Meat, QuestObjectType.Cooker }) Use(t, home);
            // The cooker stays locked while it cooks, so the second use waits just over three
            // seconds.
            Host.Run(3.1f);
            Use(QuestObjectType.Cooker, home);
            Use(Table, home);
            Host.Run(2.5f);
            // Two and a half seconds after the last objective the player is still home. He reaches
            // the street within the next second, while the fade is fully black, and Neighbours has
            // begun.
            Assert.Equal(home, p.transform.position);
            Assert.True(Host.RunUntil(() => p.transform.position == street, 1f));
            Assert.Equal(("Neighbours", 1f), (ui.questName.text, Fade));
        }

        [Fact]
        public void ObjectivesFollowTheirConditionsAndCompletionsResetObjectsStepTheStageAndTintTheView()
        {
            // Completing Wake Up resets every quest object with the next quest's name: the fridge gets its meat.
            Q(Meat).gameObject.SetActive(false);
            Use(Bed, home);
            Use(Fridge, home);
            Host.Frame();
            Assert.True(Q(Meat).gameObject.activeSelf);
            // Breakfast's ordered AND: each object waits for the one before it; a locked one is not marked used.
            Assert.Equal((true, false, false), (Q(Fridge).canInteractWith, Q(Meat).canInteractWith, Q(QuestObjectType.Cooker).canInteractWith));
            // Using the locked meat does not mark it as used.
            Q(Meat).OnInteract(p);
            Assert.False(Q(Meat).hasInteractedWith);
            // AND skips invalid objects, also in its order; OR needs a used object that is still unlocked.
            var and = new Quest.Objective { types = new[] { Jimmy, Mary } };
            var or = new Quest.Objective { types = new[] { Jimmy, Mary }, condition = Quest.Objective.ObjectiveCondition.OR };
            Q(Mary).hasInteractedWith = true;
            // Mary is used but Jimmy is not, so the AND fails.
            Assert.False(and.HasCompleted());
            Q(Jimmy).isValidQuestObjective = false;
            and.RefreshObjective();
            // After Jimmy is made invalid and the objective is refreshed, the AND holds on Mary
            // alone.
            Assert.True(and.HasCompleted());
            Q(Mary).canInteractWith = false;
            // For OR, Mary's use counts only while she is still unlocked.
            Assert.False(or.HasCompleted());
            Q(Mary).canInteractWith = true;
            Assert.True(or.HasCompleted());

            // Neighbours ends on the home door: the stage steps at once, the player moves once the screen is black.
            Begin(2);
            // All three neighbours are marked used, leaving only the home door.
            foreach (var n in new[] { Mary, Dot, John }) Q(n).hasInteractedWith = true;
            Host.Frame();
            Use(Exterior_HomeDoor, street);
            // The stage steps to 1 as soon as the door is used.
            Assert.Equal((1, false, true), (gm.interiorStageIndex, gm.interiorStages[0].activeSelf, gm.interiorStages[1].activeSelf));
            Host.Run(1.9f);
            Assert.Equal(street, p.transform.position);
            // The move home comes between 1.9 and 2.2 seconds, with the screen black. The meat is
            // hidden again because the next quest is not Breakfast.
            Assert.True(Host.RunUntil(() => p.transform.position == home, 0.3f));
            Assert.Equal((1f, false), (Fade, Q(Meat).gameObject.activeSelf));
            // Hunt gives the bat and a red view; the next quest takes the bat and keeps the added redness.
            Assert.Equal(("Hunt", true, Color.red), (p.ObjectiveHandler.currentQuest.questName, p.UIModule.playerBat.enabled, Filter()));
            // The stored redness is private and static, so it is read by reflection.
            float red = (float)typeof(Quest).GetField("redness", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Begin(4);
            // Starting the next quest takes the bat away and adds 0.1 to the redness, so the
            // filter is the white-to-red blend at red + 0.1.
            Assert.Equal((false, Color.Lerp(Color.white, Color.red, red + 0.1f)), (p.UIModule.playerBat.enabled, Filter()));
            // A new level starts white again.
            House();
            // Reloading the level resets the quest and the filter, even though redness is static.
            Assert.Equal(("Wake Up", Color.white), (p.ObjectiveHandler.currentQuest.questName, Filter()));
        }

        [Fact]
        public void NeighbourKnocksOpensTheDoorTalksClosesItAndTellsTheNextTreeOnTheNextVisit()
        {
            Begin(2);
            var mary = Q(Mary);
            var (anim, source) = (mary.GetComponent<Animator>(), mary.GetComponent<AudioSource>());
            Use(Mary, street);
            // Using the door first plays the knock with the door shut. About a second later it
            // opens with DoorOpen, and about three seconds after that Mary speaks.
            Assert.Equal(("Knock", false), (source.clip.name, anim.GetBool("IsOpen")));
            Host.Run(1.1f);
            Assert.Equal(("DoorOpen", true), (source.clip.name, anim.GetBool("IsOpen")));
            Host.Run(3.2f);
            Assert.Equal(("Mary", "Did you hear that noise last night?"), (p.UIModule.dialogActorText.text, Said));
            for (int i = 0; i < 3; i++) Host.Tap(KeyCode.F);
            // Three F taps finish the tree, the door closes and Mary counts as used.
            Assert.Equal((false, false, true), (BoxOpen, anim.GetBool("IsOpen"), mary.hasInteractedWith));
            mary.ResetQuestObject(p);
            Host.Frame();
            Use(Mary, street);
            Host.Run(2.2f);
            // After a reset, the next visit opens the tree's second dialog.
            Assert.Same(gm.maryDialog[1], p.DialogModule.currentDialog);
        }

        [Fact]
        public void FridgeCookerPhotoAndDoorFollowTheirRules()
        {
            // The meat is placed only when Breakfast comes next; the fridge opens; the meat is taken away.
            var fridge = (FridgeQuestObject)Q(Fridge);
            fridge.ResetQuestObject(p, "Hunt");
            // The meat is placed only when the quest name passed in is Breakfast.
            Assert.False(fridge.meatObject.activeSelf);
            fridge.ResetQuestObject(p, "Breakfast");
            Begin(1);
            Use(Fridge, home);
            // Using the fridge opens it and shows the meat, and using the meat takes it away.
            Assert.Equal((true, true), (fridge.meatObject.activeSelf, fridge.anim.GetBool("IsOpen")));
            Use(Meat, home);
            Assert.False(fridge.meatObject.activeSelf);
            // The cooker is locked while it cooks; then taking the pan counts as its use.
            var cooker = Q(QuestObjectType.Cooker);
            var pan = cooker.transform.Find("Pan").gameObject;
            Use(QuestObjectType.Cooker, home);
            Host.Run(2.9f);
            // At 2.9 seconds the pan is out, but the cooker is still locked and unused. By 3.1
            // seconds the next use takes the pan and counts.
            Assert.Equal((true, false, false), (pan.activeSelf, cooker.CanInteract(p), cooker.hasInteractedWith));
            Host.Run(0.2f);
            Use(QuestObjectType.Cooker, home);
            Assert.Equal((false, true), (pan.activeSelf, cooker.hasInteractedWith));
            // The photo shows the stage's dialog, falling back past an empty stage to the one before.
            var photo = Object.FindObjectOfType<POI>().transform.position;
            // Sets the stage, uses the photo, keeps the first line's text and closes the dialog
            // with F.
            string Photo(int stage) { gm.interiorStageIndex = stage; Use(photo, home); var t = p.DialogModule.currentDialog.dialog[0].text; Host.Tap(KeyCode.F); return t; }
            // Stage 1 has no dialog of its own, so the photo falls back to stage 0's.
            Assert.Equal(Photo(0), Photo(1));
            Assert.StartsWith("<p:0.8>", Photo(2));
            // The door opens once, swings to -90 degrees and closes when a quest completes.
            var door = Object.FindObjectOfType<Door>();
            Use(home + new Vector3(1.5f, 1, 1.5f), home);
            Host.Run(1.6f);
            // The door stands at home plus (1.5, 1, 1.5). It swings to -90 degrees, which
            // eulerAngles reports as 270, and is locked while open.
            Assert.Equal((270f, false), (Mathf.Round(door.transform.eulerAngles.y), door.CanInteract(p)));
            Use(Table, home);
            // Using the table completes Breakfast. The door becomes usable again within four
            // seconds and swings back to 0.
            Assert.True(Host.RunUntil(() => door.CanInteract(p), 4f));
            Host.Run(1.6f);
            Assert.Equal(0f, Mathf.Round(door.transform.eulerAngles.y));
        }

        [Fact]
        public void HuntKillsTheNeighbourInTheFadeDecaysHisHouseAndKeepsHimDone()
        {
            Begin(3);
            var dot = (Neighbour)Q(Dot);
            Use(Dot, street);
            Host.Run(4f);
            Assert.Equal("Oh! You frightened me.", Said);
            Host.Tap(KeyCode.F);
            Host.Tap(KeyCode.F);
            // Closing the hunt dialog does not yet mark Dot as used. The kill lands in the fade
            // that follows.
            Assert.False(dot.hasInteractedWith);
            Host.Run(2.2f);
            // Dot becomes the last killed and the only entry in allKilled, and he leaves allAlive.
            Assert.Equal((dot, dot, 1, false), (GameManager.lastKilled, GameManager.allKilled[0], GameManager.allKilled.Count, GameManager.allAlive.Contains(dot)));
            Assert.Equal((false, true, "DecayedHouse"), (dot.transform.Find("Flowers").gameObject.activeSelf, dot.transform.Find("Boards").gameObject.activeSelf,
                dot.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetTexture("_Albedo").name));
            // The quest moves on, and Dot stays used, locked and no longer a valid objective.
            Assert.Equal(("Visit the others", true, false, false), (p.ObjectiveHandler.currentQuest.questName, dot.hasInteractedWith, dot.canInteractWith, dot.isValidQuestObjective));
        }

        [Fact]
        public void RitualShowsGoreBySettingAndItsEndSequenceReturnsToTheMenuForANewPlay()
        {
            RitualCircle.allowGore = false;
            House();
            RitualCircle.allowGore = true;
            var circle = Q(QuestObjectType.RitualCircle).transform;
            // Gore is read when the level loads, so switching it on afterwards does not show the
            // bones or the entrails.
            Assert.False(circle.Find("Bones").gameObject.activeSelf || circle.Find("Entrails").gameObject.activeSelf);
            Begin(6);
            Assert.True(p.UIModule.playerLimbLeg.enabled);
            Use(circle.position, gm.playerBasementSpawn.position);
            // Using the circle from the basement lays the leg on the altar, takes it from the
            // player's view and locks the player for the end sequence.
            Assert.Equal((true, false, true), (circle.Find("LegOnAltar").gameObject.activeSelf, p.UIModule.playerLimbLeg.enabled, p.IsLocked));
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 25f));
            House();
            // The end sequence returns to the menu within 25 seconds, and a new house load unlocks
            // the player.
            Assert.False(p.IsLocked);
        }

        [Fact]
        public void HallLightsTurnOnWhileThePlayerWalksThroughThem()
        {
            Assert.Null(GameObject.Find("HallLamp1"));
            Host.Press(KeyCode.W);
            // Walking forward from the bed lights the hall lamp and, further on, turns it off
            // again.
            Assert.True(Host.RunUntil(() => GameObject.Find("HallLamp1") != null, 3f));
            Assert.True(Host.RunUntil(() => GameObject.Find("HallLamp1") == null, 3f));
        }

        [Fact]
        public void ZonesReactOnlyToThePlayerAsHeEnters()
        {
            // The player is placed and 0.05 seconds are run, so the trigger's enter event fires
            // before the check.
            static void Go(Vector3 at) { p.PositionPlayer(at, Quaternion.identity); Host.Run(0.05f); }
            var crate = Make<BoxCollider>("Crate");
            crate.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            crate.transform.position = home + new Vector3(0, 1, 3);
            Host.Run(0.05f);
            // A kinematic crate placed in the hall does not light the lamp, so the zone responds
            // only to the player.
            Assert.Null(GameObject.Find("HallLamp1"));
            gm.interiorStageIndex = 2;
            Go(street);
            // With stage 2, entering the street zone plays Street3 and sets the neighbours' shadow
            // remap to 0.1.
            Assert.Equal("Street3", GameObject.Find("mainSource").GetComponent<AudioSource>().clip.name);
            Assert.All(Object.FindObjectsOfType<Neighbour>(), n => Assert.Equal(0.1f, n.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetFloat("_ShadowMinRemap")));
            Go(gm.playerBasementSpawn.position);
            // The basement zone sets the player's reverb to Cave.
            Assert.Equal(AudioReverbPreset.Cave, p.reverbZone.reverbPreset);
            Go(gm.playerBasementHallwaySpawn.position);
            // The basement hallway sets the global shadow remap to 0.2.
            Assert.Equal(0.2f, Shader.GetGlobalFloat("_ShadowMinRemap"));
        }
    }
}
