// Stands in for Unity; not the engine. Camera projection maths, screen, cursor and quality settings.
using System.Linq;

namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }

    public class Camera : Behaviour
    {
        public static Camera main => Host.objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == "MainCamera").SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.enabled);
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Aspect is always read-only here and uses Screen size even when targetTexture is set,
        /// while Unity's aspect can be set and follows the camera's pixel rect.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;

        Vector3 Local(Vector3 p, float z)
        {
            float x = p.x / Screen.width * 2f - 1f, y = p.y / Screen.height * 2f - 1f;
            float half = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector3(x * half * aspect, y * half, z);
        }
        public Ray ScreenPointToRay(Vector3 position) => orthographic
            ? new Ray(transform.position + transform.rotation * Local(position, 0f), transform.forward)
            : new Ray(transform.position, transform.rotation * Local(position, 1f));
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation * Local(position, position.z);
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// The new size takes effect at once here, while Unity applies SetResolution at the end of
        /// the frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
        static void HostReset() => SetResolution(1920, 1080, true);
    }

    public static class Cursor
    {
        internal static Texture2D texture;
        internal static Vector2 hotspot;
        internal static CursorMode mode;
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; Cursor.hotspot = hotspot; mode = cursorMode; }
        static void HostReset() { SetCursor(null, Vector2.zero, CursorMode.Auto); lockState = CursorLockMode.None; visible = true; }
    }

    public static class QualitySettings
    {
        static int level = 3;
        /// <summary>
        /// The names and the default level 3 are fixed here, while Unity reads both from the
        /// project's quality settings.
        /// </summary>
        public static string[] names => new[] { "Low", "Medium", "High", "Ultra" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
        static void HostReset() => level = 3;
    }
}
