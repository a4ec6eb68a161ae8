/*
 * Destroys a named component on the resolved component's GameObject, then moves the selection to
 * that object's Transform. Missing targets log a warning and make Run return false.
 */
using UnityEngine;
using ZendeVik.NightConsole.Parsing;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Remove : Keyword
    {
        public override string Key => "Remove";

        public override bool Run(Token[] tokens)
        {
            Component component = Token.FirstOrDefault(tokens);

            if (component == null)
            {
                Debug.LogWarning($"Component '{tokens[1].TokenString}' does not exist.");

                return false;
            }

            string compName = Token.GetArgumentPass(tokens, 0);

            // Looks the component up by type name on the same GameObject.
            Component compToRemove = component.GetComponent(compName);

            if (compToRemove == null)
            {
                Debug.LogWarning($"Component '{compName}' does not exist on '{component.gameObject.name}'.");

                return false;
            }

            Object.Destroy(compToRemove);

            Debug.LogWarning($"Component '{compName}' was removed from object {component.name}");

            // Reselecting the Transform keeps Selected off the removed component; Unity does not
            // allow a Transform to be removed this way.
            NightConsole.Select(component.transform);

            return base.Run(tokens);
        }
    }
}
