// Stand-in for Unity's UI canvas and layout (UnityEngine Canvas, UnityEngine.UI CanvasScaler, raycaster, layout groups): data holders, no layout is done.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        /// <summary>
        /// Empty here, while Unity lays out and rebuilds every canvas at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }

    public class GraphicRaycaster : UIBehaviour { }

    public abstract class LayoutGroup : UIBehaviour { }
    public class VerticalLayoutGroup : LayoutGroup { }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
