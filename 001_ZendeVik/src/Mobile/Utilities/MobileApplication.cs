using UnityEngine;

namespace ZendeVik.Mobile.Utilities
{
    /// <summary>
    /// Thin wrappers over Unity's Application calls.
    /// </summary>
    public static class MobileApplication
    {
        /// <summary>
        /// Opens the specified URL.
        /// </summary>
        /// <param name="url">URL to open.</param>
        public static void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        /// <summary>
        /// Quits the application
        /// </summary>
        public static void QuitApplication()
        {
            // Application.Quit is ignored in the editor.
            Application.Quit();
        }
    }
}
