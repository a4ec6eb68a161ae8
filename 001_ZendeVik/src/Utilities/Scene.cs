/*
 * Wraps Unity scene handling: reading the active scene, moving objects into it, loading a level,
 * and stepping a color's alpha over time for fades.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZendeVik.Utilities
{
    public static class Scene
    {
        public static global::UnityEngine.SceneManagement.Scene ActiveScene => SceneManager.GetActiveScene();
        public static int CurrentSceneIndex => ActiveScene.buildIndex;
        public static string CurrentSceneName => ActiveScene.name;

        public static void MoveObjectToActiveScene(this GameObject obj)
        {
            if (obj == null)
            {
                Debug.LogWarning("Attempt to move null object to current scene.");
                return;
            }

            // Unity only moves root objects between scenes, so the object is unparented first.
            obj.transform.SetParent(null);
            
            SceneManager.MoveGameObjectToScene(obj, SceneManager.GetActiveScene());
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it. Completion is signalled only
        /// through onLevelLoaded, after polling every 10 ms.
        /// </summary>
        public static async void LoadLevelAsync(string level, System.Action onLevelLoaded = null)
        {
            var operation = SceneManager.LoadSceneAsync(level);
            while (!operation.isDone)
                await Task.Delay(10);

            onLevelLoaded?.Invoke();
        }

        public static async void Fade(Color from, Color to, float speed = 8.0f, System.Action<Color> onAlphaChanged = null, System.Action onFaded = null)
        {
            float startAlpha = from.a;
            float targetAlpha = to.a;

            // Only alpha changes; the RGB values stay those of from. With alpha going from 0 to 1,
            // speed 8 and a 0.016 s frame, each step is 0.128. Callbacks then run for alpha 0
            // through 0.896 and never at the exact target. Equal alphas skip straight to onFaded.
            if (startAlpha < targetAlpha)
                for (float alpha = startAlpha; alpha < targetAlpha; alpha += speed * Time.deltaTime)
                {
                    var background = from;
                    background.a = alpha;

                    onAlphaChanged?.Invoke(background);
                    await Task.Delay(10);
                }
            else
                for (float alpha = startAlpha; alpha > targetAlpha; alpha -= speed * Time.deltaTime)
                {
                    var background = from;
                    background.a = alpha;

                    onAlphaChanged?.Invoke(background);
                    await Task.Delay(10);
                }

            onFaded?.Invoke();
        }
    }

}
