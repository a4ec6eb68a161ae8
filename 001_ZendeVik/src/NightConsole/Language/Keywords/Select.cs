/*
 * Changes the selection: "parent", in any case, picks the selected object's parent Transform; any
 * other word picks the component of that type name on the resolved component's object.
 */
using ZendeVik.NightConsole.Parsing;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Select : Keyword
    {
        public override string Key => "Select";

        public override bool Run(Token[] tokens)
        {
            string selectPass = Token.GetArgumentPass(tokens, 0);

            NightConsole.Select((selectPass.ToLowerInvariant() == "parent" ? NightConsole.Selected.transform.parent : Token.FirstOrDefault(tokens)).GetComponent(selectPass.ToLowerInvariant() == "parent" ? "Transform" : selectPass));

            return base.Run(tokens);
        }
    }
}
