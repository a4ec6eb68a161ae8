/*
 * Sets the name of the resolved component, which renames its GameObject, to the first argument.
 */
using ZendeVik.NightConsole.Parsing;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Rename : Keyword
    {
        public override string Key => "Rename";

        public override bool Run(Token[] tokens)
        {
            Token.FirstOrDefault(tokens).name = Token.GetArgumentPass(tokens, 0);

            return base.Run(tokens);
        }
    }
}
