/*
 * Selects a component by object name and component type name, defaulting to Transform when no
 * second argument is given.
 */
using ZendeVik.NightConsole.Parsing;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Find : Keyword
    {
        public override string Key => "Find";

        public override bool Run(Token[] tokens)
        {
            string gameObjectName = Token.GetArgumentPass(tokens, 0);
            string componentName = Token.GetArgumentPass(tokens, 1) ?? "Transform";

            // A missing object or component gives null here, and Select then warns and keeps the
            // previous selection.
            Component selectedComp = GameObject.Find(gameObjectName)?.GetComponent(componentName);

            NightConsole.Select(selectedComp);

            return base.Run(tokens);
        }
    }
}
