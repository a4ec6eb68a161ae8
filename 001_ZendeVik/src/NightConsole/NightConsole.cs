/*
 * Runs an in-game command console as a singleton MonoBehaviour. Awake stores the static Instance
 * and Settings, builds the keyword list by reflection, writes the banner and selects itself; the
 * static members reach the UI through Instance, so they need Awake to have run. Each frame while
 * the UI is open, LateUpdate reads keys and mouse clicks: Return submits, or picks a suggestion
 * while the list is open, and a left click selects the collider under the cursor. Execute
 * tokenizes the input and runs the first word's keyword, and Unity's own log messages are mirrored
 * into the coloured log text.
 */
using System;
using System.Linq;
using ZendeVik.Utilities;
using System.Reflection;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ZendeVik.NightConsole.UI;
using ZendeVik.NightConsole.Parsing;
using ZendeVik.NightConsole.AI;
using ZendeVik.NightConsole.Language.Keywords;

namespace ZendeVik.NightConsole
{
    public class NightConsole : MonoBehaviour
    {
        /// <summary>
        /// Root object of the console UI; its active state is IsOpen, and Open and Close switch it.
        /// </summary>
        [SerializeField]
        private GameObject ui;

        /// <summary>
        /// Experimentral code auto completion.
        /// </summary>
        [SerializeField]
        private bool experimentalSuggestions = false;

        /// <summary>
        /// Keep the <see cref="consoleViewport"/> to the bottom-most messages.
        /// </summary>
        [SerializeField]
        private bool clampViewToBottom = false;

        /// <summary>
        /// Set in Awake; a later Awake replaces it, so only the most recent console is reachable.
        /// </summary>
        public static NightConsole Instance { get; private set; }

        [SerializeField, Space]
        private TextMeshProUGUI consoleLog;

        [SerializeField]
        private ScrollRect consoleViewport;

        [SerializeField]
        private TMP_InputField consoleInput;

        [SerializeField]
        private SuggestionBox suggestiveBox;

        /// <summary>
        /// Filled once by CollectKeywords and searched by GetKeyword for every token built.
        /// </summary>
        private Keyword[] keywords;

        // Active keyword the user is looking at
        private Keyword activeKeyword;

        /// <summary>
        /// The tokenizer reads only the first character of each of these strings.
        /// </summary>
        public static readonly string CommandArgumentSeperator = " ";
        public static readonly string CommandArgumentSpeech = "\"";

        public static readonly string CommandArgumentArray = "[";
        public static readonly string CommandArgumentEndArray = "]";
        public static readonly string CommandArgumentArraySeperator = ",";

        /// <summary>
        /// Minus one sets every bit, so lookups include public and non-public, static and instance
        /// members, match names case-insensitively, and, through DeclaredOnly, skip inherited
        /// members.
        /// </summary>
        public static BindingFlags AllFlags => (BindingFlags)(-1);

        /// <summary>
        /// Picks the colour Log wraps a message in.
        /// </summary>
        public enum LogType
        {
            Log,
            Warning,
            Error,
            Command,
            UserInput
        }

        public static NightConsoleSettings Settings { get; private set; }

        public static bool IsOpen => NightConsole.Instance.ui.activeInHierarchy;

        // Component that is getting modified
        public static Component Selected { get; private set; }

        private void Awake()
        {
            // Full traces for errors reach HandleUnityLog, which prints them under the message.
            Application.SetStackTraceLogType(UnityEngine.LogType.Error, StackTraceLogType.Full);

            Settings = new NightConsoleSettings();

            Instance = this;

            // Starting collapsed makes LateUpdate take the plain input branch until suggestions
            // appear.
            this.suggestiveBox.Collapse();

            CollectKeywords();

            // LogTrademark replaces the log text, so it runs before anything appends lines, and
            // after Instance and Settings exist.
            this.LogTrademark();

            // This selection message is logged before OnEnable subscribes, so it is not mirrored
            // into the console.
            Select(this);
        }

        private void LateUpdate()
        {
            // While the UI is hidden, no keys or clicks are handled at all.
            if(!IsOpen)
            {
                return;
            }
            if(this.clampViewToBottom)
            {
                NightConsole.RecenterConsoleView();
            }
            // While suggestions are shown, arrows move the highlight and Return inserts the
            // highlighted entry instead of submitting.
            if(suggestiveBox.IsExpanded)
            {
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    suggestiveBox.Select(suggestiveBox.SelectedIndex -= 1);
                }
                else if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    suggestiveBox.Select(suggestiveBox.SelectedIndex += 1);
                }
                else if (Input.GetKeyDown(KeyCode.Return))
                {
                    SelectSuggestion(suggestiveBox.SelectedIndex);
                }
                // Pins the caret to the end every frame so arrow keys do not move it inside the
                // text.
                consoleInput.MoveToEndOfLine(false, true);
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    SubmitInput();
                }
                // A left click selects whichever collider the main camera's ray hits; this needs a
                // camera tagged as main.
                if(Input.GetKeyDown(KeyCode.Mouse0) && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit info))
                {
                    Select(info.collider);
                }
            }
        }

        /// <summary>
        /// Subscriptions are paired with OnDisable so a disabled console neither mirrors logs nor
        /// reacts to typing.
        /// </summary>
        private void OnEnable()
        {
            Application.logMessageReceived += this.HandleUnityLog;

            this.consoleInput.onValueChanged.AddListener(HandleInputChanged);
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= this.HandleUnityLog;

            this.consoleInput.onValueChanged.RemoveListener(HandleInputChanged);
        }

        /// <summary>
        /// Clears and refocuses the field after running, so the next command can be typed at once.
        /// </summary>
        public void SubmitInput()
        {
            Execute(consoleInput.text);

            consoleInput.text = string.Empty;

            consoleInput.ActivateInputField();
        }

        public static void Open()
        {
            Instance.ui.SetActive(true);
            Instance.consoleInput.text = string.Empty;
        }

        public static void Close()
        {
            Instance.ui.SetActive(false);
            Instance.consoleInput.text = string.Empty;
        }

        /// <summary>
        /// Returns true only when the first token is a keyword and its Run succeeds; "Find Cube"
        /// becomes tokens [Find, Cube] and runs Find. Empty input returns false without being
        /// echoed.
        /// </summary>
        public static bool Execute(string command)
        {
            if(command.IsNullOrEmpty())
            {
                return false;
            }

            Log(command, LogType.UserInput);

            Token[] tokens = command.TokenizeString();

            if(tokens == null || tokens.Length == 0)
            {
                return false;
            }

            try
            {
                if (tokens[0].Keyword != null)
                {
                    if (tokens[0].Keyword.Run(tokens))
                    {
                        RecenterConsoleView();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by a keyword is printed in red with its message in upper
                // case and its trace between rules, and the command counts as failed.
                Log(ex.Message.ToUpperInvariant()
                        + "\n===================================================\n" 
                        + ex.StackTrace.Trim() 
                        + "\n==================================================",
                    LogType.Error);
            }

            return false;
        }

        public static void Select(Component component)
        {
            // A null selection leaves the previous one in place.
            if(component == null)
            {
                Debug.LogWarning("The component you are trying to select does not exist.");

                return;
            }
            Selected = component;

            Debug.Log($"Selected '{Selected.gameObject.name} : {Selected.GetType().Name}'");
        }

        /// <summary>
        /// Matches the whole input against each key ignoring case, so "FIND" gives the Find
        /// keyword; null or unmatched input gives null.
        /// </summary>
        public static Keyword GetKeyword(string input)
        {
            if(input == null)
            {
                return null;
            }

            Keyword got = null;

            GameHelper.ThrededForLoop(0, Instance.keywords.Length, delegate (int i) 
            {
                // Calls after a match is stored return at once.
                if(got != null)
                {
                    return;
                }
                if(String.CompareOrdinal(Instance.keywords[i].Key.ToLowerInvariant(), input.ToLowerInvariant()) == 0)
                {
                    got = Instance.keywords[i];
                }
            });

            return got;
        }

        /// <summary>
        /// Each log type has a default colour, which overideColour replaces; message must not be
        /// null.
        /// </summary>
        public static void Log(object message, LogType logType = LogType.Log, Color? overideColour = null)
        {
            switch (logType)
            {
                case LogType.Log:
                    InternalLog(ColourWrap(message.ToString(), overideColour ?? Color.gray));
                    break;
                case LogType.Warning:
                    InternalLog(ColourWrap(message.ToString(), overideColour ?? Color.yellow));
                    break;
                case LogType.Error:
                    InternalLog(ColourWrap(message.ToString(), overideColour ?? Color.red));
                    break;
                case LogType.Command:
                    InternalLog(ColourWrap(message.ToString(), overideColour ?? Color.green));
                    break;
                case LogType.UserInput:
                    InternalLog(ColourWrap(message.ToString(), overideColour ?? Color.white));
                    break;
                default:
                    break;
            }
        }

        public static void ClearConsole()
        {
            Instance.consoleLog.text = string.Empty;
            Instance.consoleInput.text = string.Empty;
            NightConsole.RecenterConsoleView();
        }

        public static void RecenterConsoleView()
        {
            // In a ScrollRect, zero is the bottom edge, where the newest lines are.
            Instance.consoleViewport.verticalNormalizedPosition = 0.0f;
        }

        public static void Suggest(Suggestion[] suggestions)
        {
            // An empty list hides the box instead of showing it empty.
            if(suggestions.Length == 0)
            {
                Instance.suggestiveBox.Collapse();

                return;
            }

            Instance.suggestiveBox.Clear();
            for (int i = 0; i < suggestions.Length; i++)
            {
                Instance.suggestiveBox.AddSuggestion(new Suggestion(suggestions[i].Text));
            }

            Instance.suggestiveBox.Expand();
        }

        /// <summary>
        /// Colour becomes an RGBA hex tag, so red yields &lt;color=#FF0000FF&gt;text&lt;/color&gt;.
        /// </summary>
        public static string ColourWrap(string text, Color color) => $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>{text}</color>";

        /// <summary>
        /// Creates one instance of each type in this assembly whose direct base class is Keyword;
        /// deeper subclasses and Keyword itself are skipped, and each needs a parameterless
        /// constructor.
        /// </summary>
        private void CollectKeywords()
        {
            this.keywords = typeof(NightConsole).Assembly.GetTypes().Select(t =>
            {
                if (t.BaseType != typeof(Keyword))
                {
                    return null;
                }
                else
                {
                    return (Keyword)Activator.CreateInstance(t);
                }
            }).Where(t => t != null).ToArray();
        }

        private static void InternalLog(string message)
        {
            message = message.Trim();
            // Each entry starts on a new line behind a grey ">" marker, and the view jumps to the
            // bottom.
            Instance.consoleLog.text += "\n" + ColourWrap(">", Color.gray) + " " + message;
            NightConsole.RecenterConsoleView();
        }

        private void HandleInputChanged(string value)
        {
            // Looks up a keyword from the last space-separated word, so suggestions follow the
            // word just typed; empty or blank input gives null.
            this.activeKeyword = GetKeyword(consoleInput.text.Length > 0 ? consoleInput.text.Split(new string[1] { " " }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault()?.Replace(" ", "") : null);
            // The active keyword is tracked even with suggestions off; only showing the list
            // depends on this flag.
            if (!experimentalSuggestions)
            {
                return;
            }
            if (this.activeKeyword != null)
            {
                Suggest(this.activeKeyword.KeywordToSuggestions(Selected));
            }
            else
            {
                suggestiveBox.Collapse();
            }
        }

        private void SelectSuggestion(int index)
        {
            // Appends the chosen text after a single space to the trimmed input.
            consoleInput.text = $"{consoleInput.text.Trim()} {suggestiveBox.Suggestions[index].Text}";
            consoleInput.ActivateInputField();
            consoleInput.MoveToEndOfLine(false, true);
            suggestiveBox.Collapse();
        }

        private void HandleUnityLog(string log, string trace, UnityEngine.LogType type)
        {
            // Assert messages are not mirrored.
            if(type == UnityEngine.LogType.Assert)
            {
                return;
            }

            LogType lnLogType = UnityLogTypeToLNCLogType(type);

            // Errors and exceptions get the same upper-case message and ruled trace layout that
            // Execute uses.
            Log(lnLogType == LogType.Error ? log.ToUpperInvariant()
                        + "\n===================================================\n" 
                        + trace.Trim()
                        + "\n==================================================" :  log, lnLogType);
        }

        private LogType UnityLogTypeToLNCLogType(UnityEngine.LogType type)
        {
            // Error and Exception both map to Error; Assert and any other type fall back to Log.
            switch (type)
            {
                case UnityEngine.LogType.Log:
                    return LogType.Log;
                case UnityEngine.LogType.Warning:
                    return LogType.Warning;
                case UnityEngine.LogType.Error:
                case UnityEngine.LogType.Exception:
                    return LogType.Error;
                default:
                    return LogType.Log;
            }
        }

        private void LogTrademark()
        {
            string trademark = "===================NIGHT CONSOLE==================\n" +
                $"Version: {Settings.Version}" +
                $"\n\n" +
                $"(Type help for more info)\n\n" +
                "All rights reserved to Example Games.\n" +
                "==================================================";

            // Assigns instead of appending, so the banner replaces everything logged before it.
            NightConsole.Instance.consoleLog.text = trademark;
        }
    }
}
