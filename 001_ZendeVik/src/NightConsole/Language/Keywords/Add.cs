using ZendeVik.NightConsole.Parsing;
using System;
using System.Linq;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Add : Keyword
    {
        public override string Key => "Add";

        public override bool Run(Token[] tokens)
        {
            Component component = Token.FirstOrDefault(tokens);

            if (component == null)
            {
                Debug.LogWarning($"Component '{tokens[1].TokenString}' does not exist.");

                return false;
            }

            string toAdd = Token.GetArgumentPass(tokens, 0);

            // First throws if no loaded component type has that name; matching ignores case and
            // namespace, so the first same-named component type found is used.
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).First(t => typeof(Component).IsAssignableFrom(t) && string.Compare(t.Name.ToLowerInvariant(), toAdd.ToLowerInvariant(), StringComparison.Ordinal) == 0);
            component.gameObject.AddComponent(type);

            return base.Run(tokens);
        }
    }
}
