using System.Collections.Generic;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZendeVik.Tests
{
    /// <summary>
    /// Each test is a fresh play of the stand-in: a reset host, with every log line kept.
    /// </summary>
    public abstract class Play
    {
        protected readonly List<string> logs = new List<string>();

        protected Play()
        {
            Host.Reset();
            Application.logMessageReceived += (message, trace, type) => logs.Add(message);
        }

        /// <summary>Runs the call as on a machine whose decimal separator is a comma.</summary>
        protected static void InGerman(System.Action call)
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { call(); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        protected static T Make<T>(string name = null, Transform parent = null) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name);
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
    }
}
