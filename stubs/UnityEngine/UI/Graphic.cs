// Stands in for Unity; not the engine. Graphics (nothing is drawn), Outline and GraphicRaycaster.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }
    public abstract class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic { }

    public class Outline : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>
        /// Only this object's own hierarchy is walked, and no camera or sorting order is
        /// considered, unlike Unity's raycaster.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) => EventSystem.Hit(new[] { transform }, eventData.position, resultAppendList);
    }
}
