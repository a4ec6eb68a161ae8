/*
 * Console keyword whose component is the running NightConsole instance itself.
 */
using ZendeVik.NightConsole.Parsing;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class This : Keyword
    {
        public override string Key => "This";
        public override Component KeywordToComponent()
        {
            return NightConsole.Instance;
        }
    }
}
