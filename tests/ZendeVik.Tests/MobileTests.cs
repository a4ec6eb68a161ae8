/*
 * Tests the mobile touch layer against touches fed through the host. Covered are a Button built in
 * code with tints, events, sounds and a popping child, the flashy and jumpy animations, the zoom
 * and slide transitions, the AndroidInput queries, the finger raycast and the application calls.
 * Private serialized fields are written by reflection through Set, which returns its target so
 * that calls can chain. The counters downs, helds and ups count the button's three events, and
 * every touch sits at (100, 100), where the button image is placed.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZendeVik.Mobile;
using ZendeVik.Mobile.Utilities;
using Button = ZendeVik.Mobile.Button;
using Finger = ZendeVik.Mobile.AndroidInput.TouchType;

namespace ZendeVik.Tests
{
    public class MobileTests : Play
    {
        Image image;
        Button button;
        AudioSource source;
        Transform pop;
        int downs, ups, helds;

        /// <summary>
        /// Looks up the field by name among public and private instance fields. A wrong name makes
        /// GetField return null, and SetValue then throws.
        /// </summary>
        static T Set<T>(T o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);
            return o;
        }
        static UnityEvent On(UnityAction call) { var e = new UnityEvent(); e.AddListener(call); return e; }
        /// <summary>
        /// One channel at 1000 samples per second, so the clip's length in seconds equals the
        /// argument: 0.5 gives 500 samples.
        /// </summary>
        static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
        /// <summary>
        /// Replaces every touch with one per phase. Finger ids count from 0, and all fingers sit
        /// over the button image.
        /// </summary>
        static void Fingers(params TouchPhase[] phases)
        {
            Host.Touches.Clear();
            Host.Touches.AddRange(phases.Select((p, i) => new Touch { fingerId = i, position = new Vector2(100, 100), phase = p }));
        }
        /// <summary>
        /// A single finger in the given phase for one frame.
        /// </summary>
        static void Touch(TouchPhase phase) { Fingers(phase); Host.Frame(); }

        /// <summary>
        /// Everything is built inside one load. The image is the button's target graphic, and the
        /// sound source and the pop transform are its children.
        /// </summary>
        void LoadButton() => Host.Load(() =>
        {
            Make<EventSystem>();
            image = Make<Image>("Button");
            image.transform.position = new Vector3(100, 100, 0);
            button = Set(image.gameObject.AddComponent<Button>(), "targetGraphics", image);
            Set(button, "onDownColour", Color.red);
            Set(button, "onHeldColour", Color.blue);
            Set(button, "inactiveColour", Color.black);
            Set(button, "onFingerDown", On(() => downs++));
            Set(button, "onFingerHeld", On(() => helds++));
            Set(button, "onFingerUp", On(() => ups++));
            source = Make<AudioSource>("Sounds", image.transform);
            var sounds = source.gameObject.AddComponent<ButtonSounds>();
            Set(sounds, "source", source);
            Set(sounds, "onClick", Clip("click", 0.5f));
            Set(sounds, "onHold", Clip("hold", 0.1f));
            Set(sounds, "onUp", Clip("up", 0.1f));
            pop = Make<Transform>("Pop", image.transform);
            // Set returns the component, so the outer call writes popSize on the same
            // PopingButton.
            Set(Set(pop.gameObject.AddComponent<PopingButton>(), "target", pop), "popSize", Vector3.one * 2);
        });

        [Fact]
        public void ButtonTintsHoldsAndReleasesUnderAFingerRelayingEachPhaseToItsBehaviours()
        {
            LoadButton();
            Touch(TouchPhase.Began);
            // Began fires onFingerDown once and starts the click sound.
            Assert.Equal((1, "click"), (downs, source.clip.name));
            Fingers(TouchPhase.Stationary);
            Host.Run(0.3f);
            // After 0.3 seconds held, the tint is blue and the pop is at full size. The 0.5-second
            // click clip is still the one playing.
            Assert.Equal((Color.blue, Vector3.one * 2, "click"), (image.color, pop.localScale, source.clip.name));
            int held = helds;
            Host.Run(0.3f);
            // Over the next 0.3 seconds onFingerHeld fires 18 more times, once per frame. The
            // click has ended by now, so the hold clip has replaced it.
            Assert.Equal((held + 18, "hold"), (helds, source.clip.name));
            Touch(TouchPhase.Ended);
            Host.Touches.Clear();
            held = helds;
            Host.Run(0.3f);
            // After release, held calls stop, onFingerUp fires once with the up sound, the tint
            // returns to white and the pop shrinks back to 1.
            Assert.Equal((1, "up", held, Color.white, Vector3.one), (ups, source.clip.name, helds, image.color, pop.localScale));
            Touch(TouchPhase.Began);
            // Once the release tint has run out, a new press counts again.
            Assert.Equal(2, downs);
        }

        [Fact]
        public void ButtonIgnoresAPressDuringTheReleaseTintAndItsUpAndStaysShutWhenNotInteractable()
        {
            LoadButton();
            Touch(TouchPhase.Began);
            Touch(TouchPhase.Ended);
            Touch(TouchPhase.Began);
            Touch(TouchPhase.Ended);
            // The second Began arrives during the release tint and is ignored, and so is its
            // Ended, so both counts stay at 1.
            Assert.Equal((1, 1), (downs, ups));
            Host.Touches.Clear();
            Host.Run(0.3f);
            button.SetInteractable(false);
            Host.Run(0.3f);
            Touch(TouchPhase.Began);
            // When not interactable, the button is tinted black and ignores presses.
            Assert.Equal((1, Color.black), (downs, image.color));
            button.SetInteractable(true);
            Touch(TouchPhase.Began);
            // The press that began while the button was interactable still reaches its up, raising
            // ups to 2. After that the button stays black and shut.
            button.SetInteractable(false); // while pressed
            Fingers(TouchPhase.Stationary);
            Host.Run(0.3f);
            Touch(TouchPhase.Ended);
            Host.Touches.Clear();
            Host.Run(0.3f);
            Touch(TouchPhase.Began);
            Assert.Equal((2, 2, Color.black), (downs, ups, image.color));
        }

        [Fact]
        public void FlashyButtonSweepsItsFlashOverAndOverAndJumpyButtonPulses()
        {
            Transform flash = null, jump = null;
            Host.Load(() =>
            {
                flash = Make<Transform>("Flash");
                Set(Make<FlashyButton>(), "flash", flash).end = Vector3.right;
                jump = Make<Transform>("Jump");
                Set(Set(Make<JumpyButton>(), "jumpImage", jump), "jumpScale", Vector3.one * 2);
            });
            foreach (var scale in new[] { Vector3.one * 2, Vector3.zero, Vector3.one * 2 })
                Assert.True(Host.RunUntil(() => jump.localScale == scale));
            // FlashyButton moves the flash between zero and its end, and each wait catches the
            // next end in turn.
            foreach (var end in new[] { Vector3.right, Vector3.zero, Vector3.right })
                Assert.True(Host.RunUntil(() => flash.localPosition == end)); // ends mid-move, so no delay outlives the test
        }

        [Fact]
        public void TransitionsOpenTheRootReachTheTargetThenCloseItOrNotAndFinishOnce()
        {
            var menu = new GameObject("Menu");
            menu.SetActive(false);
            var speaker = Make<AudioSource>();
            var whoosh = Clip("whoosh", 1);
            var panel = new GameObject("Panel").transform;
            int zoomed = 0, slid = 0;
            // The boolean decides whether the root is deactivated on arrival: true for the menu,
            // false for the panel. Both speeds bring their targets home within 0.5 seconds.
            menu.transform.ZoomTransition(menu, Vector3.zero, Vector3.one, 14, true, () => zoomed++, speaker, whoosh);
            panel.SlideTransition(panel.gameObject, Vector3.left * 100, Vector3.zero, 1000, false, () => slid++);
            // Starting a transition activates the root at once and plays the given clip on the
            // given source.
            Assert.True(menu.activeSelf && speaker.isPlaying && speaker.clip == whoosh);
            Host.Run(0.5f);
            // Each finish callback runs exactly once.
            Assert.Equal((Vector3.one, false, 1), (menu.transform.localScale, menu.activeSelf, zoomed));
            Assert.Equal((Vector3.zero, true, 1), (panel.localPosition, panel.gameObject.activeSelf, slid));
        }

        [Fact]
        public void AndroidInputReadsFingersTypesPressureAndPinch()
        {
            Host.Touches.Add(new Touch { position = new Vector2(100, 0), deltaPosition = new Vector2(25, 0), type = TouchType.Stylus, pressure = 0.5f });
            Host.Touches.Add(new Touch { position = new Vector2(200, 0), deltaPosition = new Vector2(-25, 0), type = TouchType.Indirect });
            // Stylus maps to Pen and Indirect maps to UnIntentional. An index past the last finger
            // reads as Intentional.
            Assert.Equal((2, Finger.Pen, Finger.UnIntentional, Finger.Intentional), (AndroidInput.FingerCount, AndroidInput.FingerTouchType(0), AndroidInput.FingerTouchType(1), AndroidInput.FingerTouchType(2)));
            // Pressure comes from the first finger. The fingers started 150 apart (75 and 225) and
            // are now 100 apart, so the pinch delta is the previous distance minus the current
            // one, 50. A negative finger index yields a touch at x 0.
            Assert.Equal((0.5f, 50f, 0f), (AndroidInput.GetFingerTouchPressure(), AndroidInput.GetPinchDelta(), AndroidInput.GetFinger(-1).position.x));
        }

        [Fact]
        public void TouchDownUpHeldNeedExactlyThatManyFingersAllInThatPhase()
        {
            Fingers(TouchPhase.Began, TouchPhase.Began);
            // Down needs exactly the given number of fingers, all in Began. Two fingers therefore
            // fail a count of 1, and Began fingers are not held.
            Assert.Equal((true, false, false), (AndroidInput.GetTouchDown(2), AndroidInput.GetTouchDown(1), AndroidInput.GetTouchHeld(2)));
            Fingers(TouchPhase.Stationary, TouchPhase.Stationary);
            Assert.True(AndroidInput.GetTouchHeld(2));
            Fingers(TouchPhase.Ended, TouchPhase.Stationary);
            // One Ended finger beside a Stationary one makes neither Up nor Held true for two
            // fingers.
            Assert.Equal((false, false), (AndroidInput.GetTouchUp(2), AndroidInput.GetTouchHeld(2)));
            Fingers(TouchPhase.Ended);
            Assert.True(AndroidInput.GetTouchUp(1));
        }

        [Fact]
        public void RaycastFingerHitsABoxWithinItsReachAndMissesBeyond()
        {
            var cam = Make<Camera>();
            var box = Make<BoxCollider>();
            box.transform.position = new Vector3(0, 0, 1);
            Host.Touches.Add(new Touch { position = new Vector2(960, 540) });
            // The touch casts ahead from the camera. The default reach finds the box at z 1 but
            // not at z 5, and a reach of 10 finds it again.
            Assert.Equal(box, cam.RaycastFinger()?.collider);
            box.transform.position = new Vector3(0, 0, 5);
            Assert.Null(cam.RaycastFinger());
            Assert.Equal(box, cam.RaycastFinger(0, 10)?.collider);
        }

        [Fact]
        public void MobileApplicationOpensTheAddressAndQuits()
        {
            MobileApplication.OpenURL("https://example.com/store");
            MobileApplication.QuitApplication();
            // The host records the opened address and the quit request instead of acting on them.
            Assert.Equal(new[] { "https://example.com/store" }, Host.OpenedUrls);
            Assert.True(Host.QuitRequested);
        }
    }
}
