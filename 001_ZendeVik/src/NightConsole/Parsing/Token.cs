/*
 * Holds one command word and the keyword it matches, if any, plus helpers that pull a target
 * component and argument text out of a token array. Any word whose whole text names a keyword
 * counts as a keyword, not an argument.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZendeVik.NightConsole.Parsing
{
    public class Token
    {
        public string TokenString { get; private set; }
        public Keyword Keyword { get; private set; }

        /// <summary>
        /// Uses the first keyword after token 0, as in "Call Selected Jump", otherwise token 0's
        /// own keyword; with the base Keyword this gives NightConsole.Selected.
        /// </summary>
        public static Component FirstOrDefault(Token[] tokens)
        {
            for (int i = 1; i < tokens.Length; i++)
            {
                if (tokens[i].Keyword != null)
                {
                    return tokens[i].Keyword.KeywordToComponent();
                }
            }

            return tokens[0].Keyword?.KeywordToComponent();
        }

        /// <summary>
        /// Arguments are the tokens matching no keyword; a negative index picks the last one.
        /// </summary>
        public static string GetArgumentPass(Token[] tokens, int argumentPass)
        {
            List<Token> argTokens = new List<Token>();
            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i].Keyword == null)
                {
                    argTokens.Add(tokens[i]);
                }
            }

            if (argumentPass >= argTokens.Count)
            {
                // The user may want to use this keyword on the selection, in this case, there is only two tokens.
                if (tokens.Length == 2)
                {
                    if (tokens[1].Keyword != null)
                    {
                        return ParseCommandArgumentPass(null, tokens[1]);
                    }
                    return null;
                }

                return null;
            }
            return ParseCommandArgumentPass(argTokens.Count > 0 ? argTokens[argumentPass >= 0 ? argumentPass : argTokens.Count - 1].TokenString : null, tokens.Length == 2 ? tokens[1] : tokens[0]);
        }

        /// <summary>
        /// Without raw text, the result is the type name of the component the token's keyword
        /// resolves to.
        /// </summary>
        public static string ParseCommandArgumentPass(string rawArg, Token rawToken) => rawArg ?? rawToken?.Keyword?.KeywordToComponent()?.GetType()?.Name;

        public Token(string input)
        {
            this.TokenString = input;
            // Needs NightConsole.Instance with its keywords collected, so tokens can only be built
            // after Awake.
            this.Keyword = NightConsole.GetKeyword(input);
        }
    }
}
