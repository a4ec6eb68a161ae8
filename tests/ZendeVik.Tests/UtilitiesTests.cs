/*
 * Checks small helpers one at a time. It covers per-frame Updater callbacks, ValueSmoother tweens,
 * string parsing into numbers, vectors and colours, byte-size text, spring and angular-velocity
 * math, name trimming and NightParser arguments. Frame-driven helpers are advanced with Host.Run
 * and Host.Frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZendeVik.NightConsole.Parsing;
using ZendeVik.Utilities;

namespace ZendeVik.Tests
{
    public class UtilitiesTests : Play
    {
        [Fact]
        public void UpdaterRunsOncePerFrameUntilTheCallbackRemovesItself()
        {
            // Ten frames run, but the callback removes itself by its own index on the third call,
            // so the count stops at 3.
            int calls = 0;
            Updater.Create(index => { if (++calls == 3) Updater.Remove(index); });
            Host.Run(10 / 60f);
            Assert.Equal(3, calls);
        }

        [Fact]
        public void ValueSmootherBringsEveryValueToItsTargetAndCompletesOnce()
        {
            float a = 0, b = 0;
            int completed = 0;
            // Values come back through setters, and each must land exactly on its target, one
            // rising and one falling, with onComplete called once.
            ValueSmoother.Smooth(false, () => completed++,
                new ValueSmoother.ValueGroup(0f, 1f, v => a = v, 0.25f),
                new ValueSmoother.ValueGroup(10f, 9f, v => b = v, 0.5f));
            Host.Run(10 / 60f);
            Assert.Equal((1f, 9f, 1), (a, b, completed));
            float c = 0;
            int other = 0;
            // One updater removes itself and is created before the smoother; a counting updater is
            // created after it. This checks that removal and Stop leave other updaters running:
            // one frame plus five gives the counter 6.
            Updater.Create(index => Updater.Remove(index));
            var stopped = ValueSmoother.Smooth(false, null, new ValueSmoother.ValueGroup(0f, 1f, v => c = v, 0.25f));
            Updater.Create(index => other++);
            Host.Frame();
            // c is sampled after one frame and must not change once Stop is called.
            float stoppedAt = c;
            stopped.Stop();
            Host.Run(5 / 60f);
            Assert.Equal((stoppedAt, 6), (c, other));
        }

        [Fact]
        public void ParseReadsNumbersBoolsVectorsAndColorsAndNullGivesTheDefault()
        {
            Assert.Equal(42, "42".Parse<int>());
            Assert.True("True".Parse<bool>());
            // NULL in capitals parses to the type's default.
            Assert.Equal(0f, "NULL".Parse<float>());
            Assert.Equal(new Vector3(1, 2, 3), "1, 2, 3".Parse<Vector3>());
            Assert.Equal(new Color(1, 0, 0), "1,0,0".Parse<Color>());
            // Under a German culture, where the comma is the decimal mark, 0.5 still parses as one
            // half.
            InGerman(() => Assert.Equal(new Vector3(0.5f, 2, 3), "0.5, 2, 3".Parse<Vector3>()));
        }

        [Fact]
        public void FormatByteSizePicksTheLargestUnit()
        {
            // 512 stays in bytes with no decimals; 1536 / 1024 = 1.5 gives 1.50 KB, and 1048576 =
            // 1024² gives 1.00 MB.
            Assert.Equal("512 B", Performance.FormatByteSize(512));
            Assert.Equal("1.50 KB", Performance.FormatByteSize(1536));
            Assert.Equal("1.00 MB", Performance.FormatByteSize(1048576));
        }

        [Fact]
        public void PhysicsUtilitiesSpringPullsTowardTheTargetAndTurnsGiveAngularVelocity()
        {
            // The current position is zero, the target one unit along x, and both velocities zero,
            // so the acceleration points along +x only.
            var acceleration = PhysicsUtilities.GetAccelerationFromPositionSpring(Vector3.zero, Vector3.right, Vector3.zero, Vector3.zero, 1f, 1f, 1f, 0.02f);
            Assert.True(acceleration.x > 0 && acceleration.y == 0 && acceleration.z == 0);
            // A 90 degree turn about y over a time of 1 gives π/2 radians per second about y.
            var angular = PhysicsUtilities.CalculateAngularVelocity(Quaternion.Euler(0, 90, 0), Quaternion.identity, 1f);
            Assert.Equal(Mathf.PI / 2, angular.y, 3);
        }

        [Fact]
        public void StringHelperKeepsTheFolderAndCutsCloneNames()
        {
            // Only the extension is cut, and the folder part stays.
            Assert.Equal(System.IO.Path.Combine("out", "skin"), System.IO.Path.Combine("out", "skin.png").TrimExtension());
            Assert.Equal("Enemy", "Enemy(Clone)".ExtractName());
            // A name made only of brackets is left whole.
            Assert.Equal("(x)", "(x)".ExtractName());
        }

        [Fact]
        public void NightParserParsesVectorsListsAndNull()
        {
            Assert.Equal(new Vector3(1, 2, 3), NightParser.ParseArgument("1,2,3", typeof(Vector3)));
            // Comma-separated text fills a List<int>, with spaces allowed, and null text for a
            // string gives null.
            Assert.Equal(new List<int> { 1, 2 }, NightParser.ParseArgument("1, 2", typeof(List<int>)));
            Assert.Null(NightParser.ParseArgument("null", typeof(string)));
        }
    }
}
