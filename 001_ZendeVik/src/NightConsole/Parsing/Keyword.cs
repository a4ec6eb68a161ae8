using ZendeVik.NightConsole.AI;
using UnityEngine;

namespace ZendeVik.NightConsole.Parsing
{
    /// <summary>
    /// Base for console commands. Each direct subclass is found and created once by
    /// NightConsole.CollectKeywords, and Key is the word typed.
    /// </summary>
    public class Keyword
    {
        public virtual string Key { get; }

        /// <summary>
        /// <PRE>EXECUTION ORDER</PRE>
        /// Override this to set the specific instance that this keyword will be using.
        /// <para>
        /// NOTE: <see cref="NightConsole.Selected"/> will always NOT
        /// return null as this <see cref="MonoBehaviour"/> is in the scene.
        /// </para>
        /// Adding <c>base.KeywordToComponent();</c> is required.
        /// </summary>
        public virtual Component KeywordToComponent()
        {
            // Selected starts out as the console itself and Select ignores null, so this only
            // returns null before Awake.
            return NightConsole.Selected;
        }

        public virtual Suggestion[] KeywordToSuggestions(Component selected)
        {
            return new Suggestion[0];
        }

        public virtual bool Run(Token[] tokens)
        {
            return true;
        }

        protected bool BasicValidation(Token[] tokens)
        {
            // Assumes at least two tokens; a single-token command throws here.
            return tokens[1].Keyword != null;
        }
    }
}
