/*
 * Invokes a method by name on the component the command resolves to, and offers completions for
 * that component. Run takes the first argument as the method name, finds it by reflection, and
 * calls it with no arguments. Any exception the call throws is logged here, so Run still returns
 * true.
 */
using ZendeVik.NightConsole.AI;
using ZendeVik.NightConsole.Parsing;
using System;
using System.Reflection;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Call : Keyword
    {
        public override string Key => "Call";

        public override bool Run(Token[] tokens)
        {
            Component component = Token.FirstOrDefault(tokens);

            if (component == null)
            {
                Debug.LogWarning($"Component '{tokens[1].TokenString}' does not exist.");

                return false;
            }

            string rawMethodName = Token.GetArgumentPass(tokens, 0);

            // All binding flags include DeclaredOnly and IgnoreCase, so the name matches
            // case-insensitively but only on the exact type; the BaseType retry reaches one level
            // up, no further.
            MethodInfo call = component.GetType().GetMethod(rawMethodName, NightConsole.AllFlags) ?? component.GetType().BaseType.GetMethod(rawMethodName, NightConsole.AllFlags);

            if (call == null)
            {
                Debug.LogWarning($"Method '{rawMethodName}' does not exist on component '{component.GetType().Name}'!");

                return false;
            }

            try
            {
                // A null argument array suits only parameterless methods; calling one with
                // parameters throws, and the catch below logs that.
                call.Invoke(component, null);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }

            return base.Run(tokens);
        }

        /// <summary>
        /// A null selection offers only "This"; otherwise the list is "Selected" and "This"
        /// followed by every method name on the selected component's type, so method i lands at
        /// slot i + 2.
        /// </summary>
        public override Suggestion[] KeywordToSuggestions(Component selected)
        {
            if(selected == null)
            {
                return new Suggestion[] { new Suggestion("This") };
            }

            MethodInfo[] methods = selected.GetType().GetMethods(NightConsole.AllFlags);

            Suggestion[] suggestions = new Suggestion[methods.Length + 2];

            suggestions[0] = new Suggestion("Selected");
            suggestions[1] = new Suggestion("This");

            for (int i = 2; i < suggestions.Length; i++)
            {
                suggestions[i] = new Suggestion(methods[i-2].Name);
            }

            return suggestions;
        }
    }
}
