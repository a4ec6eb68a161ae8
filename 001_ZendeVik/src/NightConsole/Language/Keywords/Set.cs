/*
 * Console keyword that assigns a value to a field or property of a component by reflection and
 * offers completion names for it. Run resolves the target component from the tokens and reads the
 * member name and the value text. It parses the text to the member's type through NightParser,
 * writes the value and logs the result.
 */
using System.Collections.Generic;
using System.Reflection;
using ZendeVik.NightConsole.AI;
using ZendeVik.NightConsole.Parsing;
using UnityEngine;

namespace ZendeVik.NightConsole.Language.Keywords
{
    public class Set : Keyword
    {
        public override string Key => "Set";

        public override bool Run(Token[] tokens)
        {
            // A null target aborts with a warning that names the second token as the missing
            // component.
            Component objToSet = Token.FirstOrDefault(tokens);
            if (objToSet == null)
            {
                Debug.LogWarning($"Component '{tokens[1].TokenString}' does not exist.");
                return false;
            }

            string memberToSet = Token.GetArgumentPass(tokens, 0);
            string args = Token.GetArgumentPass(tokens, -1);

            // Lookups try the component's own type, then one level up its base type. When a field
            // and a property share the name, the field is set.
            FieldInfo field = objToSet.GetType().GetField(memberToSet, NightConsole.AllFlags) ?? objToSet.GetType().BaseType.GetField(memberToSet, NightConsole.AllFlags);
            PropertyInfo property = objToSet.GetType().GetProperty(memberToSet, NightConsole.AllFlags) ?? objToSet.GetType().BaseType.GetProperty(memberToSet, NightConsole.AllFlags);
            if (field != null)
            {
                var fieldValue = NightParser.ParseArgument(args, field.FieldType);

                field.SetValue(objToSet, fieldValue);
                // Logs null as the word null, so a cleared member still shows an assignment.
                Debug.Log($"{memberToSet} = {fieldValue ?? "null"}");
                return true;
            }
            else if (property != null)
            {
                var propertyValue = NightParser.ParseArgument(args, property.PropertyType);

                property.SetValue(objToSet, propertyValue);
                Debug.Log($"{memberToSet} = {propertyValue ?? "null"}");
                return true;
            }

            Debug.LogWarning($"Unable to set '{memberToSet}'!");
            return false;
        }

        /// <summary>
        /// With nothing selected, only This is offered. Otherwise Selected and This come first,
        /// followed by every field name and then every property name of the selected component's
        /// type.
        /// </summary>
        public override Suggestion[] KeywordToSuggestions(Component selected)
        {
            if (selected == null)
            {
                return new Suggestion[] { new Suggestion("This") };
            }
            else
            {
                FieldInfo[] fields = selected.GetType().GetFields(NightConsole.AllFlags);
                PropertyInfo[] properties = selected.GetType().GetProperties(NightConsole.AllFlags);
                List<Suggestion> suggestions = new List<Suggestion>(fields.Length + properties.Length) { new Suggestion("Selected"), new Suggestion("This") };

                for (int i = 0; i < fields.Length; i++)
                {
                    suggestions.Add(new Suggestion(fields[i].Name));
                }

                for (int i = 0; i < properties.Length; i++)
                {
                    suggestions.Add(new Suggestion(properties[i].Name));
                }

                return suggestions.ToArray();
            }
        }
    }
}
