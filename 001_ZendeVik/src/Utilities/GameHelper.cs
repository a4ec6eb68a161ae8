/*
 * Static extension helpers for Unity objects. They cover camera shake, render-texture readback,
 * reflection-based member copying, hierarchy searches, transform resets, timed movement, and UI
 * and physics raycasts. Shake, MoveTowards and Lerp hand a closure to Updater.Create and keep
 * their progress in captured locals. Each closure passes the index it receives to Updater.Remove
 * once its end condition holds, so callers see results only through onValueChanged and onFinish.
 * The Threded methods forward to Parallel and return only after every action has run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZendeVik.Utilities
{
    public static class GameHelper
    {           
        #region Texture
        /// <summary>
        /// The shake lasts while time stays above zero, and each call subtracts Time.deltaTime *
        /// smoothDamping. With the defaults (0.01 and 0.1) and a 0.016 s frame, each call removes
        /// 0.0016, giving seven offset calls before the eighth restores the position. A larger
        /// smoothDamping ends the shake sooner.
        /// </summary>
        public static void Shake(this Camera camera, float amplitude = .1f, float time = .01f, float smoothDamping = 0.1f)
        {
            if (camera == null) return;

            // Offsets are always applied to this captured start, so the shake never drifts and
            // ends exactly there; any other move made to the camera meanwhile is overwritten.
            Vector3 originPosition = camera.transform.localPosition;
            Updater.Create(index =>
            {
                if (camera == null)
                {
                    Updater.Remove(index);
                    return;
                }

                if (time > 0)
                {
                    camera.transform.localPosition = originPosition + UnityEngine.Random.insideUnitSphere * amplitude;
                    time -= Time.deltaTime * smoothDamping;
                }
                else
                {
                    time = 0f;
                    camera.transform.localPosition = originPosition;
                    Updater.Remove(index);
                    return;
                }
            });
        }
        /// <summary>
        /// ReadPixels reads from RenderTexture.active, so the source is made active first and
        /// cleared afterwards. Apply uploads the read pixels. RGB24 drops alpha, and no mipmaps are
        /// made.
        /// </summary>
        public static Texture2D ToTexture2D(this RenderTexture rt)
        {
            Texture2D tex = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
            RenderTexture.active = rt;
            tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            tex.Apply();
            RenderTexture.active = null;
            return tex;
        }
        #endregion

        #region Components
        ///<summary>Use for components such as Rigidbody, Collider and Transform.</summary>
        public static T CopyComponentFrom<T>(this Component a, T copyFrom) where T : Component
        {
            // Only identical runtime types are copied; a base and a derived type log the warning
            // and return null. ~BindingFlags.Default sets every flag, so public and non-public,
            // instance and static members are all included.
            if (a.GetType() != copyFrom.GetType())
            {
                Debug.LogWarning("Component mismach, unable to copy values.");
                return default;
            }

            var properties = a.GetType().GetProperties(~System.Reflection.BindingFlags.Default);
            var fields = a.GetType().GetFields(~System.Reflection.BindingFlags.Default);

            foreach (var property in properties)
            {
                if (property.CanWrite)
                {
                    // Values are assigned as-is, so reference-typed members end up shared between
                    // the two components.
                    property.SetValue(a, property.GetValue(copyFrom));
                }
            }
            foreach (var field in fields)
            {
                field.SetValue(a, field.GetValue(copyFrom));
            }
            return a as T;
        }
        /// <summary>Use for any data type that doesn't use methods. Useful for objects such as weapons.</summary>
        public static T Clone<T>(this T cloneFrom)
        {
            // The copy is built from typeof(T), not cloneFrom's runtime type, so T needs a public
            // parameterless constructor and only members visible on T are copied. GetProperties
            // and GetFields without flags return public members only, and the copy is shallow.
            T t = (T)Activator.CreateInstance(typeof(T));

            var properties = t.GetType().GetProperties();
            var fields = t.GetType().GetFields();

            foreach (var property in properties)
            {
                if (property.CanWrite)
                {
                    property.SetValue(t, property.GetValue(cloneFrom));
                }
            }
            foreach (var field in fields)
            {
                field.SetValue(t, field.GetValue(cloneFrom));
            }
            return t;
        }

        public static Component AddCloneComponent(this GameObject host, object targetComponent)
        {
            return host.AddComponent(targetComponent.GetType()).CopyComponentFrom(targetComponent as Component);
        }
        public static T AddCloneComponent<T>(this Component target, Component cloneFrom, T cloneType, bool destroyOriginal = false) where T : Component
        {
            // The added type comes from cloneType's runtime type but the values come from
            // cloneFrom, so both must share one runtime type; otherwise CopyComponentFrom returns
            // null and the new component keeps its defaults.
            object t = target.gameObject.AddComponent(cloneType.GetType()).CopyComponentFrom(cloneFrom);
            if (destroyOriginal)
            {
                GameObject.DestroyImmediate(cloneFrom);
            }
            return t as T;
        }
        public static T AddCloneComponent<T>(this Component target, T cloneFrom, bool destroyOriginal = false) where T : Component
        {
            // The component is added as the static type T, so a cloneFrom whose runtime type
            // derives from T fails the exact-type check. Destruction happens only after the copy
            // has read cloneFrom.
            object t = target.AddComponent<T>().CopyComponentFrom(cloneFrom);
            if (destroyOriginal)
            {
                GameObject.DestroyImmediate(cloneFrom);
            }
            return t as T;
        }

        public static T AddComponent<T>(this Component target) where T : Component
        {
            return target.gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Returns the first element in index order for which match is true, or default(T); array
        /// must not be null because Length is read directly.
        /// </summary>
        public static T TryGetFromArray<T>(this T[] array, Func<T, bool> match)
        {
            for (int i = 0; i < array.Length; i++) if (match(array[i])) return array[i];
            return default;
        }
        #endregion

        #region Layers
        /// <summary>
        /// Searches every active transform under target's root, root first, not just target's
        /// ancestors. The result is T on the first transform with that layer, or null if no
        /// transform has it or that transform lacks T.
        /// </summary>
        public static T GetParentWithLayer<T>(this Transform target, int layer) where T : Component
        {
            Transform[] trans = target.transform.root.GetComponentsInChildren<Transform>();
            if (trans != null && trans.Length > 0)
            {
                return trans.FirstOrDefault(t => t.gameObject.layer == layer)?.GetComponent<T>();
            }
            return default;
        }
        /// <summary>
        /// GetComponentsInChildren without includeInactive returns the target plus active
        /// descendants only, so inactive children keep their old layer.
        /// </summary>
        public static void SetLayer(this Component target, int layer, bool children = false)
        {
            target.gameObject.layer = layer;
            if (children)
            {
                Transform[] trans = target.GetComponentsInChildren<Transform>();
                foreach (var t in trans)
                {
                    t.gameObject.layer = layer;
                }
            }
        }
        #endregion

        #region Collision
        public static void SetCollision(this Component a, bool enabled = true)
        {
            if (a == null) return;
            Collider[] colliders = a.GetComponentsInChildren<Collider>();
            foreach (Collider c in colliders)
            {
                c.enabled = enabled;
            }
        }
        #endregion

        #region UI
        public static void SetWindowSize(int width, int height)
        {
            Screen.SetResolution(width, height, false);
        }
        #endregion

        #region Transform
        public static void ZeroPosition(this Component component, bool local = false)
        {
            if (local)
            {
                component.transform.localPosition = Vector3.zero;
                return;
            }
            component.transform.position = Vector3.zero;
        }
        /// <summary>
        /// Position goes through ZeroPosition with the same local flag, so position and rotation
        /// are reset in one space. Scale can only be reset locally, since the world scale has no
        /// setter.
        /// </summary>
        public static void ResetTransform(this Component component, bool local = false, bool resetScale = false)
        {
            component.ZeroPosition(local);
            if (local)
            {
                component.transform.localRotation = Quaternion.identity;
            }
            else
            {
                component.transform.rotation = Quaternion.identity;
            }
            if (resetScale)
            {
                component.transform.localScale = Vector3.one;
            }
        }
        public static void ResetLocalTransform(this Component component, bool resetScale = false)
        {
            component.ResetTransform(local: true, resetScale);
        }
        #endregion

        public static void SetCursorImage(Texture2D newCursor) => Cursor.SetCursor(newCursor, Vector2.zero, CursorMode.Auto);
        /// <summary>
        /// Searches component and all descendants, inactive ones included. It returns the first
        /// whose name matches by ordinal, case-sensitive comparison, or null for a null component
        /// or no match.
        /// </summary>
        public static Transform FindChild(this Component component, string name)
        {
            Transform[] trans = component?.GetComponentsInChildren<Transform>(true);
            if (trans != null)
            {
                for (int i = 0; i < trans.Length; i++)
                {
                    if (string.CompareOrdinal(trans[i].name, name) == 0)
                    {
                        return trans[i];
                    }
                }
            }
            return null;
        }
        ///<summary>Returns true if a string is null or empty.</summary>
        ///<param name="value">The string to test.</param>
        public static bool IsNullOrEmpty(this string value)
        {
            // The value is trimmed first, so "  " also returns true.
            return value == null || value.Trim() == string.Empty;
        }
        ///<summary>Returns true if an array is null or empty.</summary>
        ///<param name="array">The array to test.</param>
        public static bool IsNullOrEmpty(this Array array)
        {
            return array == null || array.Length == 0;
        }
        ///<summary>
        ///Used to load images.
        ///</summary>
        public static Sprite FileToSprite(string path, int width = 500, int height = 500)
        {
            // LoadImage replaces the texture's size with the image's own, so width and height do
            // not fix the sprite size. The pivot is bottom-left at 10 pixels per unit: a
            // 500-pixel-wide image is 50 world units wide.
            Texture2D tex = new Texture2D(width, height);
            tex.LoadImage(System.IO.File.ReadAllBytes(path));
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero, 10f, 0, SpriteMeshType.FullRect);
        }
        

        //Transform helpers
        public static void MoveTowards(this Rigidbody a, Transform b, float speed = 14f, Action onFinish = null)
        {
            // Each call steps the body toward b's current position, passing speed * Time.deltaTime
            // to Math.MoveTowards, so a moving target is followed. The loop ends, and onFinish
            // runs once, when Unity's approximate Vector3 equality holds.
            Updater.Create(idx =>
            {
                if (a.position == b.position)
                {
                    onFinish?.Invoke();
                    Updater.Remove(idx);
                    return;
                }

                Vector3 pos = a.position;
                pos.x = Math.MoveTowards(pos.x, b.position.x, speed * Time.deltaTime);
                pos.y = Math.MoveTowards(pos.y, b.position.y, speed * Time.deltaTime);
                pos.z = Math.MoveTowards(pos.z, b.position.z, speed * Time.deltaTime);
                a.position = pos;
            });
        }
        public static void MoveTowards(this Transform a, Vector3 b, float speed = 14f, bool local = false, Action onFinish = null)
        {
            Updater.Create(idx =>
            {
                // local selects which position is read, written and compared, so b must be given
                // in that same space.
                if ((local ? a.localPosition : a.position) == b)
                {
                    onFinish?.Invoke();
                    Updater.Remove(idx);
                    return;
                }

                Vector3 pos = (local ? a.localPosition : a.position);
                pos.x = Math.MoveTowards(pos.x, b.x, speed * Time.deltaTime);
                pos.y = Math.MoveTowards(pos.y, b.y, speed * Time.deltaTime);
                pos.z = Math.MoveTowards(pos.z, b.z, speed * Time.deltaTime);
                if (local)
                {
                    a.localPosition = pos;
                }
                else
                {
                    a.position = pos;
                }
            });
        }
        public static void MoveTowards(this Transform a, Transform b, float speed = 14f, Action onFinish = null)
        {
            Updater.Create(idx =>
            {
                if(a.position == b.position)
                {
                    onFinish?.Invoke();
                    Updater.Remove(idx);
                    return;
                }
                
                Vector3 pos = a.position;
                pos.x = Math.MoveTowards(pos.x, b.position.x, speed * Time.deltaTime);
                pos.y = Math.MoveTowards(pos.y, b.position.y, speed * Time.deltaTime);
                pos.z = Math.MoveTowards(pos.z, b.position.z, speed * Time.deltaTime);
                a.position = pos;
            });
        }
        /// <summary>
        /// a is a value copy captured by the closure, so the caller's variable never changes; each
        /// step is seen only through onValueChanged.
        /// </summary>
        public static void MoveTowards(this Vector3 a, Vector3 b, float speed = 14f, Action<Vector3> onValueChanged = null, Action onFinish = null)
        {
            Updater.Create(idx =>
            {
                if (a == b)
                {
                    onFinish?.Invoke();
                    Updater.Remove(idx);
                    return;
                }

                a.x = Math.MoveTowards(a.x, b.x, speed * Time.deltaTime);
                a.y = Math.MoveTowards(a.y, b.y, speed * Time.deltaTime);
                a.z = Math.MoveTowards(a.z, b.z, speed * Time.deltaTime);
                onValueChanged?.Invoke(a);
            });
        }
        /// <summary>
        /// Like the Vector3 overload, a is a captured copy. Each channel gets a step of speed *
        /// Time.deltaTime, e.g. 14 * 0.02 = 0.28 per call. Completion needs exact channel equality;
        /// cancel is checked before stepping and also triggers onFinish.
        /// </summary>
        public static void Lerp(this Color a, Color b, float speed = 14f, Action<Color> onValueChanged = null, Action onFinish = null, Func<bool> cancel = null)
        {
            Updater.Create(idx =>
            {
                if (cancel?.Invoke() == true)
                {
                    onFinish?.Invoke();
                    Updater.Remove(idx);
                    return;
                }

                if (a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a)
                {
                    onFinish?.Invoke();
                    Updater.Remove(idx);
                    return;
                }

                a.r = Math.MoveTowards(a.r, b.r, speed * Time.deltaTime);
                a.g = Math.MoveTowards(a.g, b.g, speed * Time.deltaTime);
                a.b = Math.MoveTowards(a.b, b.b, speed * Time.deltaTime);
                a.a = Math.MoveTowards(a.a, b.a, speed * Time.deltaTime);
                onValueChanged?.Invoke(a);
            });
        }
        
        //Functions
        public static async void Wait(float seconds, Action onFinish = null)
        {
            // As async void, it returns to the caller at this await, and the caller cannot await
            // the delay or catch what onFinish throws. Under Unity's synchronization context,
            // onFinish runs back on the main thread.
            await Task.Delay(TimeSpan.FromSeconds(seconds));
            onFinish?.Invoke();
        }
        /// <summary>
        /// Returns the object of the first result after the event system sorts hits front to back,
        /// or null on a miss; castPosition's z is dropped by the 2D pointer position.
        /// </summary>
        public static GameObject UIRaycastAll(EventSystem e_system, Vector3 castPosition)
        {
            PointerEventData pos = new PointerEventData(e_system);
            pos.position = castPosition;

            var all = new System.Collections.Generic.List<RaycastResult>();
            e_system.RaycastAll(pos, all);
            if (all.Count < 1) return null;
            return all[0].gameObject;
        }
        public static GameObject UIRaycastSingle(EventSystem e_system, GraphicRaycaster caster, Vector3 castPosition)
        {
            PointerEventData pos = new PointerEventData(e_system);
            pos.position = castPosition;

            var all = new System.Collections.Generic.List<RaycastResult>();
            caster.Raycast(pos, all);
            if(all.Count == 0) return null;
            return all[0].gameObject;
        }
        public static RaycastHit2D Raycast2D(Vector2 origin, Vector2 direction)
        {
            return Physics2D.Raycast(origin, direction);
        }
        /// <summary>
        /// The actions run on thread-pool threads; failures come back together in an
        /// AggregateException.
        /// </summary>
        public static void ThrededInvoke(params Action[] actions)
        {
            Parallel.Invoke(actions);
        }
        /// <summary>
        /// Covers indices from i up to but not including lessThan, so the defaults run once with 0;
        /// doAction must be given, as Parallel.For throws ArgumentNullException for a null body.
        /// </summary>
        public static void ThrededForLoop(int i = 0, int lessThan = 1, Action<int> doAction = null)
        {
            Parallel.For(i, lessThan, doAction);
        }
        public static void ThrededForEachLoop<T>(System.Collections.Generic.IEnumerable<T> source, Action<T> doAction = null)
        {
            Parallel.ForEach(source, doAction);
        }
    }
}
