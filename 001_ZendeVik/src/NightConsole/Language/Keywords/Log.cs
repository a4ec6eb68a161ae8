/*
 * Prints the value of a field or property on the resolved component, or prints the argument text
 * itself as a plain message. Field and property lookups use the same exact-type, then base-type
 * reflection as Call.
 */
using ZendeVik.NightConsole.Parsing;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Log : Keyword
    {
        public override string Key => "Log";

        public override bool Run(Token[] tokens)
        {
            Component component = Token.FirstOrDefault(tokens);

            if(component == null)
            {
                // With no component, the first argument is echoed as text and the command reports
                // failure.
                Debug.Log(Token.GetArgumentPass(tokens, 0));
                return false;
            }
            var fieldInfo = component.GetType().GetField(Token.GetArgumentPass(tokens, 0), NightConsole.AllFlags) ?? component.GetType().BaseType.GetField(Token.GetArgumentPass(tokens, 0), NightConsole.AllFlags);
            var propInfo = component.GetType().GetProperty(Token.GetArgumentPass(tokens, 0), NightConsole.AllFlags) ?? component.GetType().BaseType.GetProperty(Token.GetArgumentPass(tokens, 0), NightConsole.AllFlags);

            // A field wins over a property of the same name; a null value prints as "null".
            if(fieldInfo != null)
            {
                Debug.Log($"{Token.GetArgumentPass(tokens, 0)} = {fieldInfo.GetValue(component) ?? "null"}");
                return true;
            }
            else if(propInfo != null)
            {
                Debug.Log($"{Token.GetArgumentPass(tokens, 0)} = {propInfo.GetValue(component) ?? "null"}");
                return true;
            }

            // With no matching member, the name itself is printed and Run returns true.
            Debug.Log(Token.GetArgumentPass(tokens, 0));

            return base.Run(tokens);
        }
    }

}
