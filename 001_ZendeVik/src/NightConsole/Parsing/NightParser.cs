/*
 * Turns a console command line into tokens and converts argument text into typed values.
 * TokenizeString makes the first space-separated word token 0, then scans the remaining
 * characters, splitting on spaces and keeping quoted text and bracketed lists as single tokens.
 * Each token looks itself up as a keyword when constructed. ParseArgument converts one argument
 * string to a requested type, with special handling for lists, Vector3 and Quaternion.
 */
using Newtonsoft.Json;
using ZendeVik.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace ZendeVik.NightConsole.Parsing
{
    public static class NightParser
    {
        public static Token[] TokenizeString(this string command)
        {
            // This split supplies only the first word; the character scan below builds every later
            // token.
            string[] splitString = command.Trim().Split(NightConsole.CommandArgumentSeperator[0]);

            // Keyword check.
            if(splitString.Length == 0)
            {
                return null;
            }

            // The scan runs over the trimmed text too, so it starts at the first word.
            command = command.Trim();

            // Token 0 is taken whole here because the scan ignores characters until the first
            // space.
            List<Token> tokens = new List<Token>() { splitString[0].ToToken() };

            // spaceOut turns on at the first space and means characters now belong to arguments;
            // speech and array mean a quote or bracket is open.
            bool spaceOut = false;
            bool speech = false;
            bool array = false;

            StringBuilder currentBuilder = new StringBuilder();

            for (int i = 0; i < command.Length; i++)
            {
                // Inside quotes, spaces are kept, so "hello world" in quotes becomes one token;
                // text after an unclosed quote is never added.
                if (speech)
                {
                    if (command[i] == NightConsole.CommandArgumentSpeech[0])
                    {
                        speech = false;
                        spaceOut = false;
                        tokens.Add(currentBuilder.ToString().Replace(NightConsole.CommandArgumentSpeech, "").ToToken());
                        currentBuilder.Clear();
                    }
                    else
                    {
                        currentBuilder.Append(command[i]);
                    }
                }
                else if(array)
                {
                    if (command[i] == NightConsole.CommandArgumentEndArray[0])
                    {
                        array = false;
                        spaceOut = false;
                        // Brackets become one token without the brackets, so [1,2,3] gives "1,2,3"
                        // with any quotes removed.
                        tokens.Add(currentBuilder.ToString().Replace(NightConsole.CommandArgumentSpeech, "").ToToken());
                        currentBuilder.Clear();
                    }
                    else
                    {
                        currentBuilder.Append(command[i]);
                    }
                }
                else
                {
                    if (spaceOut)
                    {
                        // Opening characters switch mode and are not stored themselves.
                        if (command[i] == NightConsole.CommandArgumentArray[0])
                        {
                            array = true;

                            continue;
                        }
                        else if (command[i] == NightConsole.CommandArgumentSpeech[0])
                        {
                            speech = true;

                            continue;
                        }
                        else if (command[i] == NightConsole.CommandArgumentSeperator[0] || i == command.Length - 1)
                        {
                            if (i == command.Length - 1)
                            {
                                currentBuilder.Append(command[i]);
                            }
                            tokens.Add(currentBuilder.ToString().ToToken());
                            currentBuilder.Clear();
                            continue;
                        }
                        else
                        {
                            currentBuilder.Append(command[i]);
                        }
                    }

                    // Reached only before the first space has been seen, so the first word's
                    // characters are skipped.
                    if (!spaceOut && command[i] == NightConsole.CommandArgumentSeperator[0])
                    {
                        spaceOut = true;
                    }
                }
            }

            return tokens.ToArray();
        }

        public static T[] ParseKeywordArguments<T>(this string input)
        {
            if (input.IndexOf('(') == -1)
            {
                return null;
            }

            List<T> parsedObjects = new List<T>();

            input.Remove(0, input.IndexOf('('));

            return parsedObjects.ToArray();
        }

        /// <summary>
        /// Null, empty, or "null" in any case gives null; brackets are stripped before conversion.
        /// </summary>
        public static object ParseArgument(string argument, Type paramType)
        {
            if (argument.IsNullOrEmpty() || argument.ToLowerInvariant() == "null")
            {
                return default;
            }

            argument = argument.Replace(NightConsole.CommandArgumentArray, "").Replace(NightConsole.CommandArgumentEndArray, "");

            try
            {
                // Plain types go through Convert with the invariant culture, so "3.5" becomes 3.5f
                // for float whatever the machine's locale.
                return Convert.ChangeType(argument, paramType, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any type whose name contains "List" is built element by element: "[1, 2]" for
                // List<int> becomes "1, 2", splits to "1" and " 2", loses spaces, and gives a list
                // of 1 and 2.
                if(paramType.ToString().Contains("List"))
                {
                    string[] values = argument.Split(NightConsole.CommandArgumentArraySeperator[0]);

                    object paramList = Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { paramType.GetGenericArguments().Single() }));

                    for (int i = 0; i < values.Length; i++)
                    {
                        // Quoted elements keep their spaces and lose only the quotes.
                        if(!values[i].Contains(NightConsole.CommandArgumentSpeech))
                        {
                            values[i] = values[i].Replace(" ", "");
                        }
                        else
                        {
                            values[i] = values[i].Replace(NightConsole.CommandArgumentSpeech, "");
                        }
                        object convertedParam = null;
                        try
                        {
                            convertedParam = Convert.ChangeType(values[i], paramType.GetGenericArguments().Single(), CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            Debug.LogWarning("Invalid input.");
                            // One element that fails to convert discards the whole list.
                            return null;
                        }
                        paramList.GetType().GetMethod("Add").Invoke(paramList, new object[] { convertedParam });
                    }

                    return paramList;
                }

                switch (paramType)
                {
                    case Type t when t == typeof(Vector3):

                        // Needs three comma-separated numbers, as in "1, 2, 3"; fewer parts or a
                        // non-number throws out of this method.
                        string[] vector = argument.Replace(" ", "").Split(',');

                        float x = float.Parse(vector[0], CultureInfo.InvariantCulture);
                        float y = float.Parse(vector[1], CultureInfo.InvariantCulture);
                        float z = float.Parse(vector[2], CultureInfo.InvariantCulture);

                        return new Vector3(x,y,z);

                    case Type t when t == typeof(Quaternion):

                        string[] quaternion = argument.Replace(" ", "").Split(',');

                        float xr = float.Parse(quaternion[0], CultureInfo.InvariantCulture);
                        float yr = float.Parse(quaternion[1], CultureInfo.InvariantCulture);
                        float zr = float.Parse(quaternion[2], CultureInfo.InvariantCulture);

                        // The three numbers are Euler angles in degrees, not raw quaternion
                        // components.
                        return Quaternion.Euler(xr,yr,zr);

                    default:
                        break;
                }
            }

            // A type this method cannot convert gets the bracket-stripped string back.
            return argument;
        }

        /// <summary>
        /// Each new token does its keyword lookup in the Token constructor.
        /// </summary>
        public static Token ToToken(this string input)
        {
            return new Token(input);
        }
    }
}
