/*
 * Covers the utility jobs that touch the engine, the file system, the network and threads. These
 * are object pooling, file saves and loads, HTTP downloads, timing and garbage collection,
 * collider pairing and NaN clamping, joint target rotations, component copying, hierarchy helpers,
 * timed motions, waits and parallel loops, UI raycasts, scene loading and fades, and movement
 * input. Tests build objects with Make, advance time through Host and check messages in the
 * captured logs list. The nested types and helpers supply pool callbacks, plain and serializable
 * data, fresh temp paths and a rotation tolerance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZendeVik.ComponentAssignment;
using ZendeVik.Utilities;

namespace ZendeVik.Tests
{
    public class UtilityJobTests : Play
    {
        /// <summary>
        /// Counts each pool callback, so tests can check how often an object was pooled, unpooled
        /// and instantiated.
        /// </summary>
        public class Listener : MonoBehaviour, IPoolListner
        {
            public int pooled, unpooled, made;
            public void OnObjectPooled() => pooled++;
            public void OnObjectUnPooled() => unpooled++;
            public void OnObjectInstantiated() => made++;
        }
        /// <summary>
        /// Has both a field and a property, so copies and saves are checked for each kind of
        /// member.
        /// </summary>
        public class Gun { public int Ammo; public string Name { get; set; } }
        [Serializable] public class Save
        {
            /// <summary>
            /// Being static, it counts OnDeserialized calls across every load in the process.
            /// </summary>
            public static int built;
            public List<int> scores;
            [System.Runtime.Serialization.OnDeserialized] void Built(System.Runtime.Serialization.StreamingContext context) => built++;
        }

        /// <summary>
        /// Each call makes a new temp subfolder, so paths from different calls never share a
        /// folder.
        /// </summary>
        static string Temp(string file) => Path.Combine(Directory.CreateTempSubdirectory("zv-utils").FullName, file);
        /// <summary>
        /// Rotations count as equal within 0.01 degrees, which absorbs float error.
        /// </summary>
        static bool Near(Quaternion a, Quaternion b) => Quaternion.Angle(a, b) < 0.01f;

        [Fact]
        public void PoolGivesObjectsBackAndSpawnsForAMissingGroup()
        {
            var shelf = Make<Transform>("Shelf");
            var a = Make<Listener>("A", shelf);
            Make<Listener>("B", shelf);
            // Adding the children detaches them from Shelf, deactivates them and calls
            // OnObjectPooled once on each.
            shelf.AddAllChildrenToPool("crate");
            Assert.Equal((0, false, 1), (shelf.childCount, a.gameObject.activeSelf, a.pooled));
            // Objects come back in the order they were added: A first, active, unparented and
            // unpooled once.
            var got = Pool.GetFromPool<Listener>("crate");
            Assert.True(got == a && a.gameObject.activeSelf && a.transform.parent == null && a.unpooled == 1);
            // Taking B as a GameObject empties the crate group.
            Pool.GetFromPool<GameObject>("crate");
            var prefab = Make<Listener>("crate");
            // With the group empty, the prefab registered under Prefabs/Core/crate lets
            // GetFromPool spawn a fresh instance at the requested position. OnObjectInstantiated
            // runs once, and the prefab itself is not returned.
            Host.RegisterResource("Prefabs/Core/crate", prefab.gameObject);
            var spawned = Pool.GetFromPool<Listener>("crate", position: Vector3.up);
            Assert.True(spawned != prefab && spawned.made == 1 && spawned.transform.position == Vector3.up);
            Listener c = Make<Listener>("C"), d = Make<Listener>("D"), e = Make<Listener>("E");
            c.AddToPool("crate"); d.AddToPool("crate");
            // C is destroyed while pooled, so the next request skips it and returns D, placed,
            // rotated and parented as asked.
            UnityEngine.Object.DestroyImmediate(c.gameObject);
            Assert.True(Pool.GetFromPool<Listener>("crate", position: Vector3.up, rotation: Quaternion.Euler(0, 90, 0), parent: shelf) == d);
            Assert.True(d.transform.parent == shelf && d.transform.position == Vector3.up && Near(d.transform.rotation, Quaternion.Euler(0, 90, 0)));
            e.AddToPool("crate");
            // When the only pooled object has been destroyed, the request gives null, and the
            // request after that spawns from the prefab again.
            UnityEngine.Object.DestroyImmediate(e.gameObject);
            Assert.Null(Pool.GetFromPool<Listener>("crate"));
            Assert.Equal(1, Pool.GetFromPool<Listener>("crate").made);
        }

        [Fact]
        public void IOSavesLoadsAndWritesFiles()
        {
            string save = Temp("save"), bin = save + ".bin";
            // Saving with and without .json ends in a single file, save.json, so the second call
            // overwrites the first and the load reads 4.
            IO.SaveJSON(save, new Gun { Ammo = 3 });
            IO.SaveJSON(save + ".json", new Gun { Ammo = 4 });
            Assert.Equal(new[] { save + ".json" }, Directory.GetFiles(Path.GetDirectoryName(save)));
            Assert.Equal(4, IO.LoadJSON<Gun>(save + ".json").Ammo);
            IO.SaveBinary(bin, new[] { 1, 2, 3 });
            // LastFilePath holds the path of the last binary save.
            Assert.Equal(bin, IO.LastFilePath);
            Assert.Equal(new[] { 1, 2, 3 }, IO.LoadBinary<int[]>(bin));
            new Gun { Ammo = 7, Name = "Colt" }.SaveBinaryJson(bin);
            var gun = IO.LoadBinaryJson<Gun>(bin);
            Assert.Equal((7, "Colt"), (gun.Ammo, gun.Name));
            // Missing files load as null and log File does not exist.
            Assert.Null(IO.LoadBinary<int[]>(save + ".none"));
            Assert.Null(IO.LoadBinaryJson<Gun>(save + ".none"));
            IO.SaveBinary(bin, new Save { scores = new List<int> { 4 } });
            Assert.Equal(4, IO.LoadBinary<Save>(bin).scores[0]);
            Assert.ThrowsAny<Exception>(() => IO.LoadBinary<string>(bin)); // a save of another type is not built
            // Only the successful Save load runs OnDeserialized, so the count is 1.
            Assert.Equal(1, Save.built);
            Assert.Contains("File does not exist.", logs);
            Assert.False(IO.IsFileLocked(bin));
            // While the file is held open with no sharing, IsFileLocked reports true.
            using (File.Open(bin, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.True(IO.IsFileLocked(bin));
            var progress = new List<float>();
            var stream = new MemoryStream();
            // Four bytes report progress at 25, 50, 75 and 100, one step per byte, and the call
            // returns true.
            Assert.True(stream.WriteToFile(new byte[] { 1, 2, 3, 4 }, progress.Add).GetAwaiter().GetResult());
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, stream.ToArray());
            Assert.Equal(new[] { 25f, 50f, 75f, 100f }, progress);
            // A read-only stream cannot be written, so WriteToFile returns false.
            Assert.False(new MemoryStream(new byte[4], false).WriteToFile(new byte[] { 1 }).GetAwaiter().GetResult());
        }

        [Fact]
        public void DownloadSavesTheBytesAndA404Fails()
        {
            // A listener on port 0 lets the OS pick a free port, which is read and released before
            // HttpListener claims it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            byte[] body = { 5, 6, 7, 8, 9 };
            using var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // The background loop closes every response: /file gets the five body bytes and any
            // other path gets 404.
            _ = Task.Run(async () =>
            {
                for (HttpListenerContext c; (c = await server.GetContextAsync()) != null; c.Response.Close())
                    if (c.Request.Url.AbsolutePath != "/file") c.Response.StatusCode = 404;
                    else c.Response.OutputStream.Write(body);
            });
            string path = Temp("file.bin"), done = null;
            int main = Environment.CurrentManagedThreadId, thread = 0;
            // onComplete records the path and the thread it ran on, and the test expects the main
            // thread.
            NetworkUtilities.Download(url + "file", path, onComplete: p => (done, thread) = (p, Environment.CurrentManagedThreadId));
            Assert.True(Host.RunUntil(() => done != null, 60));
            Assert.Equal((path, main), (done, thread));
            Assert.Equal(body, File.ReadAllBytes(path));
            // The 404 leaves done at the first path, so onComplete is not called on failure, and
            // Download failed! is logged instead.
            NetworkUtilities.Download(url + "gone", path + "2", onComplete: p => done = p);
            Assert.True(Host.RunUntil(() => logs.Contains("Download failed!"), 60));
            Assert.Equal(path, done);
        }

        [Fact]
        public void PerformanceBenchmarksAndCollects()
        {
            // After a 60 ms sleep, the text is a number of seconds followed by s, expected between
            // 0.05 and 5.
            int id = Performance.StartBenchmark();
            Thread.Sleep(60);
            string time = Performance.EndBenchmark(id);
            Assert.True(time.EndsWith("s") && float.Parse(time.TrimEnd('s')) is >= 0.05f and < 5f, time);
            // A 50 MB array left unreferenced gives the collection something to free before the
            // debug info is logged.
            _ = new byte[50_000_000];
            Performance.GCCollect(printDebugInfo: true);
            Assert.Contains(logs, l => l.StartsWith("Garbage Collected!\nBefore: ") && l.Contains("\nAfter: ") && l.Contains(" MB\nTime: "));
        }

        [Fact]
        public void PhysicsPairsCollidersAndFixesNaN()
        {
            var a = Make<BoxCollider>("A");
            var a2 = Make<BoxCollider>("A2", a.transform);
            var b = Make<BoxCollider>("B");
            // SetCollision ignores contacts between b and every collider under a, including its
            // child a2; passing false restores them.
            a.SetCollision(b);
            Assert.True(Physics.GetIgnoreCollision(a, b) && Physics.GetIgnoreCollision(a2, b));
            a.SetCollision(b, false);
            Assert.False(Physics.GetIgnoreCollision(a2, b));
            // NaN becomes 0 and values are clamped to ±1000, per component for vectors and
            // quaternions.
            Assert.Equal((0f, 1000f), (float.NaN.FixNaN(), 5000f.FixNaN()));
            Assert.Equal(new Vector3(0, -1000, 2), new Vector3(float.NaN, -5000, 2).FixNaN());
            var q = new Quaternion(float.NaN, 0.5f, 2000, 1).FixNaN();
            Assert.Equal((0f, 0.5f, 1000f, 1f), (q.x, q.y, q.z, q.w));
        }

        [Fact]
        public void JointTargetRotationsFollowTheJointsSpace()
        {
            var joint = Make<ConfigurableJoint>("Knee", Make<Transform>("Body"));
            // The parent is turned 90 degrees about y and the joint 30 about x, so local and world
            // rotations differ.
            joint.transform.parent.rotation = Quaternion.Euler(0, 90, 0);
            joint.transform.localRotation = Quaternion.Euler(30, 0, 0);
            // In local space the starting rotation is the local rotation, and in world space it is
            // the world rotation.
            Assert.Equal(joint.transform.localRotation, joint.GetStartingRotation());
            var q = joint.targetRotation = Quaternion.Euler(10, 20, 30);
            // Asking for the start rotation itself gives an identity target and logs nothing.
            joint.SetTargetRotationLocal(q, q);
            Assert.True(Near(Quaternion.identity, joint.targetRotation) && logs.Count == 0);
            // A local turn of 90 about y from an identity start is expected as -90 in the joint's
            // target.
            joint.SetTargetRotationLocal(Quaternion.Euler(0, 90, 0), Quaternion.identity);
            Assert.True(Near(Quaternion.Euler(0, -90, 0), joint.targetRotation));
            // The world-space setter on a local-space joint logs one error.
            joint.SetTargetRotation(q, q);
            Assert.StartsWith("SetTargetRotation must", logs.Single());
            joint.configuredInWorldSpace = true;
            Assert.Equal(joint.transform.rotation, joint.GetStartingRotation());
            // After the switch to world space, the world setter works silently. The local setter
            // logs a warning but still gives identity, making two logs in all.
            joint.SetTargetRotation(q, q);
            joint.SetTargetRotationLocal(q, q);
            Assert.True(Near(Quaternion.identity, joint.targetRotation) && logs.Count == 2);
            Assert.StartsWith("SetTargetRotationLocal should not", logs[1]);
        }

        [Fact]
        public void GameHelperCopiesClonesAndSearchesValues()
        {
            var a = Make<BoxCollider>("A");
            var b = Make<BoxCollider>("B");
            b.center = Vector3.up;
            b.size = Vector3.one * 2;
            // CopyComponentFrom returns the target, now holding the source's center and size.
            Assert.Same(a, a.CopyComponentFrom(b));
            Assert.Equal((Vector3.up, Vector3.one * 2), (a.center, a.size));
            // A Transform source for a BoxCollider target is a mismatch, giving null plus a log
            // line.
            Assert.Null(a.CopyComponentFrom<Component>(b.transform));
            Assert.Contains("Component mismach, unable to copy values.", logs);
            Assert.Equal(Vector3.up, ((BoxCollider)new GameObject("C").AddCloneComponent(b)).center);
            var d = Make<Rigidbody>("D");
            d.position = Vector3.up;
            // With true, the source Rigidbody is destroyed, which Unity's == reports as null, and
            // a's object is expected at the source's position.
            var moved = a.AddCloneComponent(d, true);
            Assert.True(moved.gameObject == a.gameObject && a.transform.position == Vector3.up && d == null);
            var gun = new Gun { Ammo = 6, Name = "Colt" };
            // Clone makes a new Gun with both the field and the property copied.
            var clone = gun.Clone();
            Assert.True(clone != gun && clone.Ammo == 6 && clone.Name == "Colt");
            // The first match is 3, and with no match the int default 0 comes back.
            Assert.Equal((3, 0), (new[] { 1, 3, 5 }.TryGetFromArray(x => x > 2), new[] { 1 }.TryGetFromArray(x => x > 2)));
            // A string of only whitespace counts as empty.
            Assert.True(" ".IsNullOrEmpty() && ((string)null).IsNullOrEmpty() && !"a".IsNullOrEmpty());
            Assert.True(new int[0].IsNullOrEmpty() && ((int[])null).IsNullOrEmpty() && !new[] { 1 }.IsNullOrEmpty());
        }

        [Fact]
        public void GameHelperWorksOnHierarchies()
        {
            var root = Make<Transform>("Root");
            var limb = Make<Rigidbody>("Limb", root);
            var hand = Make<BoxCollider>("Hand", limb.transform);
            var hidden = Make<BoxCollider>("Hidden", hand.transform);
            hidden.gameObject.SetActive(false);
            limb.gameObject.layer = 8;
            // The search starts at hand and climbs to the first parent on layer 8 that holds a
            // Rigidbody.
            Assert.Same(limb, hand.transform.GetParentWithLayer<Rigidbody>(8));
            // FindChild reaches inactive descendants too.
            Assert.Same(hidden.transform, root.FindChild("Hidden"));
            // Without the flag only the root changes layer. With true the children follow, except
            // the inactive Hidden, which keeps layer 0.
            root.SetLayer(3);
            Assert.Equal((3, 8), (root.gameObject.layer, limb.gameObject.layer));
            root.SetLayer(4, true);
            Assert.Equal((4, 4, 0), (limb.gameObject.layer, hand.gameObject.layer, hidden.gameObject.layer));
            // Disabling collision skips the inactive collider, which stays enabled.
            root.SetCollision(false);
            Assert.True(!hand.enabled && hidden.enabled);
            root.SetCollision();
            Assert.True(hand.enabled);
            var t = hand.transform;
            root.position = t.localPosition = Vector3.one;
            t.localScale = Vector3.one * 2;
            // ResetTransform zeroes the world position but keeps the scale, while
            // ResetLocalTransform(true) also resets local scale and rotation.
            hand.ResetTransform();
            Assert.Equal((Vector3.zero, Vector3.one * 2), (t.position, t.localScale));
            t.rotation = Quaternion.Euler(0, 45, 0);
            hand.ResetLocalTransform(true);
            Assert.Equal((Vector3.zero, Vector3.one, Quaternion.identity), (t.localPosition, t.localScale, t.localRotation));
        }

        [Fact]
        public void GameHelperMotionsEndAtTheirTargetsOnce()
        {
            var camera = Make<Camera>("Cam");
            camera.transform.localPosition = new Vector3(1, 2, 3);
            // After one frame the shake has moved the camera, and after a second of running it is
            // back at its start.
            camera.Shake(0.5f);
            Host.Frame();
            Assert.NotEqual(new Vector3(1, 2, 3), camera.transform.localPosition);
            Transform t = Make<Transform>("T"), u = Make<Transform>("U"), goal = Make<Transform>("Goal");
            goal.position = new Vector3(1, 2, 0);
            var body = Make<Rigidbody>("Body");
            body.isKinematic = true;
            int finished = 0;
            Vector3 value = default;
            Color color = default;
            // Five motions, each with its own onFinish, run together; every callback fires once,
            // so finished reaches 5.
            u.MoveTowards(Vector3.right, onFinish: () => finished++);
            t.MoveTowards(goal, onFinish: () => finished++);
            body.MoveTowards(goal, onFinish: () => finished++);
            Vector3.zero.MoveTowards(Vector3.one, 14, v => value = v, () => finished++);
            Color.black.Lerp(Color.white, 14, c => color = c, () => finished++);
            Host.Run(1f);
            Assert.Equal(new Vector3(1, 2, 3), camera.transform.localPosition);
            Assert.Equal((Vector3.right, goal.position, goal.position, Vector3.one, Color.white, 5), (u.position, t.position, body.position, value, color, finished));
            bool cancel = false;
            // The cancel predicate is read while the lerp runs. Setting it after 0.1 s freezes red
            // between 0 and 0.2, and onFinish still fires once, bringing finished to 6.
            Color.black.Lerp(Color.white, 1, c => color = c, () => finished++, () => cancel);
            Host.Run(0.1f);
            cancel = true;
            Host.Run(1f);
            Assert.True(color.r > 0 && color.r < 0.2f && finished == 6);
        }

        [Fact]
        public void WaitAndThreadedLoopsRunEveryCallback()
        {
            int main = Environment.CurrentManagedThreadId, thread = 0, sum = 0, invoked = 0;
            // Wait does not run its callback on the first frame; it runs later on the main thread.
            GameHelper.Wait(0.05f, () => thread = Environment.CurrentManagedThreadId);
            Host.Frame();
            Assert.Equal(0, thread);
            Assert.True(Host.RunUntil(() => thread != 0) && thread == main);
            // The loops are checked as soon as they return, so every callback must have finished
            // by then. The sum of 0..99 is 4950, and invoked is 1 + 1 + 1 + 2 = 5; Interlocked
            // keeps parallel updates from being lost.
            GameHelper.ThrededForLoop(0, 100, i => Interlocked.Add(ref sum, i));
            GameHelper.ThrededInvoke(() => Interlocked.Increment(ref invoked), () => Interlocked.Increment(ref invoked));
            GameHelper.ThrededForEachLoop(new[] { 1, 2 }, i => Interlocked.Add(ref invoked, i));
            Assert.Equal((4950, 5), (sum, invoked));
        }

        [Fact]
        public void GameHelperRaycastsUIAndSetsWindowAndCursor()
        {
            var events = Make<EventSystem>("Events");
            var canvas = Make<GraphicRaycaster>("Canvas");
            var front = Make<Image>("Front", Make<Image>("Back", canvas.transform).transform);
            // Moving Back to (100,100) puts both images under the point (120,90), and both
            // raycasts return the topmost one, Front.
            front.transform.parent.position = new Vector3(100, 100, 0);
            Assert.Same(front.gameObject, GameHelper.UIRaycastAll(events, new Vector3(120, 90)));
            Assert.Same(front.gameObject, GameHelper.UIRaycastSingle(events, canvas, new Vector3(120, 90)));
            // A point outside both images gives null from each call.
            Assert.Null(GameHelper.UIRaycastAll(events, new Vector3(500, 500)) ?? GameHelper.UIRaycastSingle(events, canvas, new Vector3(500, 500)));
            GameHelper.SetWindowSize(800, 600);
            // SetWindowSize is expected to leave fullscreen off.
            Assert.Equal((800, 600, false), (Screen.width, Screen.height, Screen.fullScreen));
            var cursor = new Texture2D(8, 8);
            GameHelper.SetCursorImage(cursor);
            Assert.Same(cursor, Host.CursorImage);
        }

        [Fact]
        public void SceneLoadsMovesAndFades()
        {
            // Scene index 1, named Level, builds LevelRoot when it loads.
            Host.RegisterScene(1, "Level", () => new GameObject("LevelRoot"));
            bool done = false;
            Scene.LoadLevelAsync("Level", () => done = true);
            Assert.True(Host.RunUntil(() => done) && GameObject.Find("LevelRoot") != null);
            Assert.Equal((1, "Level", "Level"), (Scene.CurrentSceneIndex, Scene.CurrentSceneName, Scene.ActiveScene.name));
            var kept = Make<Transform>("Kept");
            UnityEngine.Object.DontDestroyOnLoad(kept);
            var child = Make<Transform>("Child", kept);
            // Moving a child to the active scene detaches it from its parent, and the
            // DontDestroyOnLoad root is moved into the active scene.
            child.gameObject.MoveObjectToActiveScene();
            kept.gameObject.MoveObjectToActiveScene();
            Assert.True(child.parent == null && kept.gameObject.scene == Scene.ActiveScene);
            var alphas = new List<float>();
            done = false;
            // Only alpha should change: green must stay 0, or -1 is recorded and breaks the
            // ordering check. Alpha starts at 0 and rises in order, with the last callback above
            // 0.8 but below 1.
            Scene.Fade(new Color(1, 0, 0, 0), Color.white, 8, c => alphas.Add(c.g == 0 ? c.a : -1), () => done = true);
            Assert.True(Host.RunUntil(() => done) && alphas[0] == 0 && alphas.Last() is > 0.8f and < 1);
            Assert.Equal(alphas.OrderBy(a => a), alphas);
            alphas.Clear();
            done = false;
            Scene.Fade(Color.white, Color.clear, 8, c => alphas.Add(c.a), () => done = true);
            // The reverse fade starts at alpha 1 and ends above 0 but under 0.2.
            Assert.True(Host.RunUntil(() => done) && alphas[0] == 1 && alphas.Last() is > 0 and < 0.2f);
        }

        [Fact]
        public void InputUtilityTurnsTheAxesAlongATransform()
        {
            Host.SetAxis("Horizontal", 1);
            Host.SetAxis("Vertical", 0.5f);
            // Horizontal maps to x and Vertical to z.
            Assert.Equal(new Vector3(1, 0, 0.5f), InputUtility.GetMovementInput());
            Assert.Equal(new Vector3(1, 0, 0.5f).normalized, InputUtility.GetMovementInputNormalized());
            var view = Make<Transform>("View");
            // Pitched up 30 and yawed 90, the view's forward is about (0.866, 0.5, 0). Flattened,
            // it normalizes to right; left unflattened, its y is 0.5.
            view.rotation = Quaternion.Euler(-30, 90, 0);
            Assert.True(view.SetMovementDirection(Vector3.forward).normalized == Vector3.right);
            Assert.Equal(0.5f, view.SetMovementDirection(Vector3.forward, false).y, 4);
        }

        [Fact]
        public void AttributeAttachGivesTheValueBack()
        {
            var go = new GameObject("Context");
            // UpdateAttribute is expected to return the value it was given.
            Assert.Same(go, new AttributeAttach().UpdateAttribute(go, typeof(GameObject), go));
        }
    }
}
