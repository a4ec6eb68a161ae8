/*
 * Save and file helpers: binary saves via BinaryFormatter, indented JSON via Newtonsoft.Json, JSON
 * strings stored as binary, existence and lock checks, and a background stream writer used by the
 * downloader. Successful saves and loads record their path in LastFilePath. Binary loads pass
 * through SaveBinder, which collects every type reachable from the requested type so only those
 * can be bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace ZendeVik.Utilities
{
    public static class IO
    {
        public static string Desktop
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
        }
        public static string AppData
        {
            get
            {
                return Application.persistentDataPath;
            }
        }
        public static string Project
        {
            get
            {
                return Application.dataPath;
            }
        }
        public static string LastFilePath { get; private set; }

        public static void SaveBinary(string path, object toSave)
        {
            Debug.Log(string.Format("Saving {0}...", toSave));
            // FileMode.Create overwrites any existing file; LastFilePath changes only after
            // Serialize returns.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, toSave);
            }
            LastFilePath = path;
            Debug.Log("Data saved.");
        }
        public static void SaveBinaryJson(this object data, string path)
        {
            Debug.Log("Saving Binary Json...");
            // The binary file ends up holding a single serialized string; LoadBinaryJson reverses
            // this by loading a string and parsing it as T.
            data = JsonConvert.SerializeObject(data);
            SaveBinary(path, data);
            Debug.Log("Binary Json saved.");
        }

        public static T LoadBinary<T>(string path)
        {
            if(!Exists(path))
            {
                Debug.LogWarning("File does not exist.");
                return default;
            }    
            // A stored type not reachable from T makes the binder throw; a reachable but different
            // type fails the cast below with InvalidCastException.
            BinaryFormatter formatter = new BinaryFormatter { Binder = new SaveBinder(typeof(T)) };
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                object r = formatter.Deserialize(stream);
                LastFilePath = path;
                return (T)r;
            }
        }
        public static T LoadBinaryJson<T>(string path)
        {
            string json = LoadBinary<string>(path);
            return json == null ? default : JsonConvert.DeserializeObject<T>(json);
        }
        public static void SaveJSON(string path, object content)
        {
            // The suffix check is case-sensitive: "save" becomes "save.json", but "save.JSON"
            // becomes "save.JSON.json".
            string jPath = path.EndsWith(".json") ? path : path + ".json";
            CreateFile(jPath, JsonConvert.SerializeObject(content, Formatting.Indented));
            LastFilePath = jPath;
        }
        public static T LoadJSON<T>(string path)
        {
            // There is no existence check here, so a missing file throws instead of returning
            // default.
            T data = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            LastFilePath = path;
            return data;
        }
        public static void CreateFile(string path, string content = "")
        {
            LastFilePath = path;
            File.WriteAllText(path, content);
        }
        public static bool Exists(string path, bool directory = false)
        {
            if (directory)
            {
                return Directory.Exists(path);
            }
            else
            {
                return File.Exists(path);
            }
        }
        /// <summary>
        /// Returns true if the file is currently in use.
        /// </summary>
        public static bool IsFileLocked(string path)
        {
            try
            {
                // FileShare.None fails if any other handle is open. A missing file throws
                // FileNotFoundException, also an IOException, so the catch returns Exists(path):
                // true only for locked existing files. Other exception types are not caught.
                using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                return Exists(path);
            }
            return false;
        }
        public static byte[] GetBytes(string path) => File.ReadAllBytes(path);

        /// <summary>
        /// Runs on a thread-pool thread, writing one byte at a time and calling progress with
        /// Math.Percentage(index, buffer.Length) after each, off the main thread. The stream is
        /// disposed after the last byte; an empty buffer just disposes and returns true. It returns
        /// false if the stream is null, stops being writable, or throws.
        /// </summary>
        public static ConfiguredTaskAwaitable<bool> WriteToFile(this Stream stream, byte[] buffer, Action<float> progress = null)
        {
            return Task.Run(() =>
            {
                try
                {
                    int index = 0;
                    while (index < buffer.Length)
                    {
                        if (stream == null || !stream.CanWrite) return false;
                        stream.WriteByte(buffer[index]);
                        index++;
                        progress?.Invoke(Math.Percentage(index, buffer.Length));
                    }
                    stream.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    return false;
                }
                return true;
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Binds only the types that a T can hold, so a save file can't make the formatter build any other type.
        /// </summary>
        private sealed class SaveBinder : SerializationBinder
        {
            private readonly HashSet<Type> allowed = new HashSet<Type>();

            public SaveBinder(Type type) => Allow(type);

            private void Allow(Type type)
            {
                // Add returns false for a type already seen, which ends recursion on
                // self-referencing or repeated types.
                if (type == null || !allowed.Add(type))
                    return;
                if (type.HasElementType)
                    Allow(type.GetElementType());
                foreach (Type argument in type.GetGenericArguments())
                    Allow(argument);
                // DeclaredOnly along the base chain visits each class's private fields once. Only
                // declared field types are added, so an interface- or base-typed field admits only
                // that exact type.
                for (Type t = type; t != null; t = t.BaseType)
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        Allow(field.FieldType);
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // A name that does not resolve, or resolves outside the set, throws instead of
                // binding.
                Type type = Type.GetType($"{typeName}, {assemblyName}");
                if (type != null && allowed.Contains(type))
                    return type;
                throw new SerializationException($"'{typeName}' is not a type of this save.");
            }
        }
    }
}
