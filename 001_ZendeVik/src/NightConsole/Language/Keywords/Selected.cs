/*
 * Resolves to the current selection, so commands can name it as a target, as in "Call Selected
 * Jump".
 */
using ZendeVik.NightConsole.Parsing;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Selected : Keyword
    {
        public override string Key => "Selected";

        public override Component KeywordToComponent()
        {
            return NightConsole.Selected;
        }
    }
}
