/*
 * Tests the console example end to end: each test builds the example scene with
 * Host.Load(Program.Build), runs one frame, then feeds lines through Program.Enter as a player
 * would type them. It then checks the returned log text, NightConsole.Selected and the fields of
 * scene objects. xUnit creates a new ConsoleTests for every test, so the constructor gives each
 * test a freshly built scene. Expected log lines come from Line, which rebuilds the grey prompt
 * and colour tags the console writes. Lines starting with a colon, such as ':type' or ':press',
 * act on the console's UI instead of running as commands, and they add no log text.
 */
using System.Collections.Generic;
using System.Linq;
using NightConsoleExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZendeVik.NightConsole.Language.Keywords;
using ZendeVik.NightConsole.Parsing;
using ZendeVik.NightConsole.UI;

namespace ZendeVik.Tests
{
    using NightConsole = ZendeVik.NightConsole.NightConsole;

    /// <summary>
    /// Holds one public member of each kind that Set must parse: int, string, bool, Vector3,
    /// Quaternion, List&lt;int&gt; and a float property. Poke is private, yet 'Call Poke' must
    /// still raise count, so Call has to reach non-public methods.
    /// </summary>
    public class Probe : MonoBehaviour
    {
        public int count;
        public string label;
        public bool on;
        public Vector3 v;
        public Quaternion q;
        public List<int> list;
        public float Speed { get; set; }
        void Poke() => count++;
    }

    /// <summary>The example's scene, driven by typed lines as a player types them (Program.Enter).</summary>
    public class ConsoleTests : Play
    {
        /// <summary>
        /// Echoed commands are expected in White and warnings in Yellow, while ordinary replies
        /// keep Line's default grey.
        /// </summary>
        const string White = "FFFFFFFF", Yellow = "FFEB04FF";

        /// <summary>
        /// Building the scene and running one frame here lets every test start with the console set
        /// up and the Cube and Table objects present.
        /// </summary>
        public ConsoleTests()
        {
            Host.Load(Program.Build);
            Host.Frame();
        }

        /// <summary>
        /// For example, Line("hello") gives "&lt;color=#808080FF&gt;&gt;&lt;/color&gt;
        /// &lt;color=#808080FF&gt;hello&lt;/color&gt;", which is a grey prompt followed by the text
        /// in the given colour.
        /// </summary>
        static string Line(string text, string colour = "808080FF") => $"<color=#808080FF>></color> <color=#{colour}>{text}</color>";
        /// <summary>
        /// Each line's output is joined with newlines, so a line that logs nothing still adds an
        /// empty entry between the others.
        /// </summary>
        static string Enter(params string[] lines) => string.Join("\n", lines.Select(Program.Enter));
        static Transform Cube => GameObject.Find("Cube").transform;

        [Fact]
        public void FindEchoesTheCommandAndSelectsTheTransformOrTheNamedComponent()
        {
            // Find first echoes the command in white, then reports the selection in grey, and
            // selecting an object selects its Transform.
            Assert.Equal(Line("Find Cube", White) + "\n" + Line("Selected 'Cube : Transform'"), Enter("Find Cube"));
            Assert.Same(Cube, NightConsole.Selected);
            Enter("Find Table BoxCollider");
            Assert.Same(GameObject.Find("Table").GetComponent<BoxCollider>(), NightConsole.Selected);
            // An unknown name ends in a yellow warning instead of an exception.
            Assert.EndsWith(Line("The component you are trying to select does not exist.", Yellow), Enter("Find Nobody"));
        }

        [Fact]
        public void SelectPicksAComponentOfTheTargetOrItsParent()
        {
            Enter("Find Cube", "Select BoxCollider");
            Assert.Same(Cube.GetComponent<BoxCollider>(), NightConsole.Selected);
            Enter("Select parent");
            Assert.Same(Cube.parent, NightConsole.Selected);
        }

        [Fact]
        public void LogShowsAFieldOrPropertyOfTheSelectionOfSelectedOrOfThis()
        {
            Enter("Find Cube");
            // A bare member name is read from the selection, and Selected or This pick the
            // selection or the console itself. A word that is not a member, as in "Log hello", is
            // logged as plain text.
            Assert.EndsWith(Line("position = (0.00, 0.00, 0.00)"), Enter("Log position"));
            Assert.EndsWith(Line("localScale = (1.00, 1.00, 1.00)"), Enter("Log Selected localScale"));
            Assert.EndsWith(Line("experimentalSuggestions = True"), Enter("Log This experimentalSuggestions"));
            Assert.EndsWith(Line("hello"), Enter("Log hello"));
        }

        [Fact]
        public void SetParsesEveryValueKindIntoFieldsAndProperties()
        {
            var p = Make<Probe>("Probe");
            // "Find Probe Probe" selects the Probe component on the object named Probe, so the Set
            // lines that follow write into p.
            string said = Enter("Find Probe Probe", "Set count 5", "Set Speed 2.5", "Set on true", "Set v 1,2,3", "Set q 0,90,0",
                "Set list [1, 2, 3]", "Set label \"two words\"");
            Assert.Equal((5, 2.5f, true, new Vector3(1, 2, 3), "two words"), (p.count, p.Speed, p.on, p.v, p.label));
            // Euler angles 0,90,0 become a quaternion with y and w equal to sin 45° = 0.70711, and
            // the bracketed list turns into the three elements 1, 2 and 3.
            Assert.Equal(("(0.00000, 0.70711, 0.00000, 0.70711)", "1,2,3"), (p.q.ToString(), string.Join(",", p.list)));
            Assert.Contains(Line("count = 5"), said);
            Assert.Contains(Line("label = two words"), said);
            // The word null clears a reference field, and This targets the console itself, so a
            // single line can change the console's own settings.
            Enter("Set Selected label null", "Set This clampViewToBottom true");
            Assert.Null(p.label);
            Assert.EndsWith(Line("Unable to set 'nothing'!", Yellow), Enter("Set nothing 1"));
            // Inside InGerman, the same point-separated numbers must still parse to 1.5 and 0.5.
            InGerman(() => Enter("Set v 1.5,2,3", "Set Speed 0.5"));
            Assert.Equal((new Vector3(1.5f, 2, 3), 0.5f), (p.v, p.Speed));
        }

        [Fact]
        public void CallInvokesAMethodByNameClearConsoleEmptiesTheLog()
        {
            var p = Make<Probe>("Probe");
            Enter("Find Probe Probe", "Call Poke");
            Assert.Equal(1, p.count);
            Assert.EndsWith(Line("Method 'Nope' does not exist on component 'Probe'!", Yellow), Enter("Call Selected Nope"));
            // ClearConsole wipes the log, including the echo of its own command, so both the
            // returned text and LogText end up empty.
            Assert.Equal("", Enter("Call This ClearConsole"));
            Assert.Equal("", Program.LogText.text);
        }

        [Fact]
        public void AddAndRemoveAComponentByTypeName()
        {
            Enter("Find Cube", "Add Rigidbody");
            Assert.NotNull(Cube.GetComponent<Rigidbody>());
            Assert.Contains(Line("Component 'Rigidbody' was removed from object Cube", Yellow), Enter("Remove Rigidbody"));
            Assert.Null(Cube.GetComponent<Rigidbody>());
            Assert.EndsWith(Line("Component 'Rigidbody' does not exist on 'Cube'.", Yellow), Enter("Remove Rigidbody"));
            Enter("Add Image"); // the test runner loads a non-component Image first
            Assert.NotNull(Cube.GetComponent<Image>());
        }

        [Fact]
        public void RenameAndDestroyActOnTheTarget()
        {
            var cube = Cube;
            Enter("Find Cube", "Rename \"My Cube\"");
            Assert.Equal("My Cube", cube.name);
            Enter("Destroy Selected");
            // The check goes through Object's == operator, so the destroyed Transform reads as
            // null even though the variable still holds it.
            Assert.True(cube == null);
        }

        [Fact]
        public void ParserKeepsQuotedTextAndArraysWholeAndParsesNullAndBadLists()
        {
            // Quotes and brackets are stripped, but their contents stay one token each, so "My
            // Cube" and "1, 2" survive whole. Only the first word maps to a keyword.
            var tokens = "Rename \"My Cube\" [1, 2] x".TokenizeString();
            Assert.Equal(new[] { "Rename", "My Cube", "1, 2", "x" }, tokens.Select(t => t.TokenString));
            Assert.IsType<Rename>(tokens[0].Keyword);
            Assert.Null(tokens[1].Keyword);
            // NULL is matched regardless of case and gives null even for a value type like int. A
            // list holding a bad element gives null and logs "Invalid input.".
            Assert.Null(NightParser.ParseArgument("NULL", typeof(int)));
            Assert.Null(NightParser.ParseArgument("[1, a]", typeof(List<int>)));
            Assert.Contains("Invalid input.", logs);
        }

        [Fact]
        public void ExecuteIgnoresEmptyAndUnknownInputAndLogsExceptionsWithTheirTrace()
        {
            string before = Program.LogText.text;
            // Empty input returns false and leaves the log untouched, while unknown words also
            // return false but are still echoed in white.
            Assert.False(NightConsole.Execute(""));
            Assert.Equal(before, Program.LogText.text);
            Assert.True(NightConsole.Execute("Log x"));
            Assert.False(NightConsole.Execute("Bogus words"));
            Assert.EndsWith(Line("Bogus words", White), Program.LogText.text);
            Assert.False(NightConsole.Execute("Select parent")); // the console is a root: no parent
            // Exceptions are logged in red with the message upper-cased, then a rule of '=' signs,
            // then the stack trace, which here points into Select.Run.
            Assert.Matches("<color=#FF0000FF>OBJECT REFERENCE NOT SET TO AN INSTANCE OF AN OBJECT.\n=+\nat .*Select.Run", Program.LogText.text);
        }

        [Fact]
        public void UnityLogLinesAreMirroredInTheirColoursAndTheViewKeptAtTheBottom()
        {
            var view = Object.FindObjectOfType<ScrollRect>();
            // The view is scrolled to the top first, so the final 0 proves that logging moved it
            // back to the bottom.
            view.verticalNormalizedPosition = 1f;
            Debug.Log("plain");
            Debug.LogWarning("careful");
            Debug.LogError("broken");
            string text = Program.LogText.text;
            Assert.Contains(Line("plain"), text);
            Assert.Contains(Line("careful", Yellow), text);
            Assert.Matches("<color=#FF0000FF>BROKEN\n=+\nat .*UnityLogLines", text);
            Assert.Equal(0f, view.verticalNormalizedPosition);
        }

        [Fact]
        public void ClickingAColliderSelectsIt()
        {
            Enter(":click 960 540");
            Assert.Same(Cube.GetComponent<BoxCollider>(), NightConsole.Selected);
        }

        [Fact]
        public void SuggestionsFollowTheKeywordAndArrowsAndReturnAppendTheChoice()
        {
            var box = Object.FindObjectOfType<SuggestionBox>();
            string before = Program.LogText.text;
            Enter(":type Call");
            Assert.True(box.IsExpanded);
            // After the keyword Call, the first suggestions are the targets Selected and This,
            // followed by method names such as ClearConsole.
            Assert.Equal(new[] { "Selected", "This" }, box.Suggestions.Take(2).Select(s => s.Text));
            Assert.Contains(box.Suggestions, s => s.Text == "ClearConsole");
            Enter(":press UpArrow", ":press DownArrow", ":press DownArrow", ":press UpArrow");
            Assert.Equal(1, box.SelectedIndex);
            var items = box.Selected.transform.parent;
            // Only the highlighted item's Outline is enabled, and the first three items are
            // checked so that index 1 alone shows it.
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(i => items.GetChild(i).GetComponentInChildren<Outline>().enabled));
            Enter(":press Return");
            // Return appends the chosen suggestion after the typed keyword and closes the box.
            Assert.Equal(("Call This", false), (Program.InputField.text, box.IsExpanded));
            Enter(new[] { ":type Call" }.Concat(Enumerable.Repeat(":press DownArrow", 40)).Append(":type Set").ToArray());
            Assert.True(box.Suggestions.Count < 40 && box.IsExpanded); // the item last highlighted went back to the pool
            Assert.Contains(box.Suggestions, s => s.Text == "experimentalSuggestions");
            Enter(":press Return");
            // Typing a new keyword restarts the choice at the first suggestion, so Return now
            // gives Selected and not an item deep in the list.
            Assert.Equal("Set Selected", Program.InputField.text);
            // Input that is only whitespace collapses the box, and the unchanged log shows that
            // none of the :type or :press lines wrote to it.
            Program.InputField.text = " ";
            Assert.False(box.IsExpanded);
            Assert.Equal(before, Program.LogText.text);
        }

        [Fact]
        public void CloseHidesTheConsoleAndReturnDoesNothingUntilOpen()
        {
            NightConsole.Close();
            Assert.False(NightConsole.IsOpen);
            // While the console is closed, typed lines produce no output at all.
            Assert.Equal("", Enter("Find Cube"));
            NightConsole.Open();
            // Opening the console also clears whatever was left in the input field.
            Assert.Equal((true, ""), (NightConsole.IsOpen, Program.InputField.text));
            Assert.NotEqual("", Enter("Find Cube"));
        }
    }
}
