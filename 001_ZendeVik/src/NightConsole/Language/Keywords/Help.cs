/*
 * Opens a help page in the browser through the operating system's default handler, then logs a
 * yellow note in the console saying so.
 */
using ZendeVik.NightConsole.Parsing;
using System.Diagnostics;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Help : Keyword
    {
        public override string Key => "Help";

        public override bool Run(Token[] tokens)
        {
            Process.Start("https://help.example/night-console");
            UnityEngine.Debug.Log($"<color=yellow>A document has been opened in your browser.</color>");
            return base.Run(tokens);
        }
    }
}
