/*
 * Destroys the whole GameObject of the component the command resolves to, not just that component.
 */
using ZendeVik.NightConsole.Parsing;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Destroy : Keyword
    {
        public override string Key => "Destroy";

        public override bool Run(Token[] tokens)
        {
            Object.Destroy(Token.FirstOrDefault(tokens).gameObject);

            return base.Run(tokens);
        }
    }
}
