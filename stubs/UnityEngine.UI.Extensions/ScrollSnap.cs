// Replacement for the outside "Unity UI Extensions" package's scroll snaps (UnityEngine.UI.Extensions): the pages are the
// children of the ScrollRect's content, laid out one page-size apart; GoToScreen/ChangePage set CurrentPage at once and ease
// the content there over time (no dragging here, a host or test pages with GoToScreen or by tapping the game's page buttons).
using System;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public abstract class ScrollSnapBase : UIBehaviour
    {
        public float transitionSpeed = 7.5f;
        public GameObject[] ChildObjects = new GameObject[0];
        public ScrollRect _scroll_rect;
        public int _previousPage;
        int currentPage;
        RectTransform content;
        float startPosition, pageSize;
        bool ready, lerp;
        Vector2 lerpTarget;

        protected abstract int Axis { get; }

        /// <summary>The page shown (the extension's field; a value outside the pages is clamped here).</summary>
        public int _currentPage { get => currentPage; set => currentPage = Mathf.Clamp(value, 0, Mathf.Max(0, Ready().ChildObjects.Length - 1)); }
        public int CurrentPage => Ready().currentPage;
        public Transform CurrentPageObject() => Ready().content.GetChild(currentPage);

        public void GoToScreen(int screenIndex)
        {
            if (screenIndex < 0 || screenIndex >= Ready().ChildObjects.Length) return;
            if (screenIndex != currentPage) { _previousPage = currentPage; currentPage = screenIndex; }
            lerpTarget = PositionFor(currentPage);
            lerp = true;
        }
        public void ChangePage(int page) => GoToScreen(page);

        public void AddChild(GameObject GO)
        {
            GO.transform.SetParent(Ready().content, false);
            Distribute();
        }
        public void RemoveChild(int index, out GameObject ChildRemoved)
        {
            ChildRemoved = null;
            if (index < 0 || index >= Ready().content.childCount) return;
            var child = content.GetChild(index);
            child.SetParent(null, false);
            ChildRemoved = child.gameObject;
            Distribute();
        }
        public void RemoveAllChildren(out GameObject[] ChildrenRemoved)
        {
            ChildrenRemoved = Ready().ChildObjects;
            foreach (var go in ChildrenRemoved) go.transform.SetParent(null, false);
            currentPage = 0;
            Distribute();
        }

        public int GetPageforPosition(Vector3 pos) => (int)Math.Round((Ready().startPosition - (Axis == 0 ? pos.x : pos.y)) / pageSize);

        // The extension takes its pages from the scene on Awake, so other scripts' Start finds ChildObjects filled.
        void Awake() => Ready();

        void Update()
        {
            if (!lerp || Ready().content == null) return;
            var p = Vector2.Lerp(content.anchoredPosition, lerpTarget, transitionSpeed * Time.deltaTime);
            if (Vector2.Distance(p, lerpTarget) < 0.1f) { p = lerpTarget; lerp = false; }
            content.anchoredPosition = p;
        }

        Vector2 PositionFor(int page)
        {
            var p = content.anchoredPosition;
            float v = startPosition - page * pageSize;
            return Axis == 0 ? new Vector2(v, p.y) : new Vector2(p.x, v);
        }

        // Finds the ScrollRect (added if missing, as the extension requires one) and its content (else the first child) and lays out the pages found there (once, whenever first needed).
        ScrollSnapBase Ready()
        {
            if (ready) return this;
            ready = true;
            if (_scroll_rect == null) _scroll_rect = GetComponent<ScrollRect>() ?? gameObject.AddComponent<ScrollRect>();
            if (_scroll_rect.content == null && transform.childCount > 0) _scroll_rect.content = transform.GetChild(0) as RectTransform;
            content = _scroll_rect.content ?? throw new InvalidOperationException($"{name}: a scroll snap needs a ScrollRect content");
            var panel = ((RectTransform)transform).sizeDelta;
            pageSize = Mathf.Max(1f, Axis == 0 ? panel.x : panel.y);
            startPosition = Axis == 0 ? content.anchoredPosition.x : content.anchoredPosition.y;
            Distribute();
            return this;
        }

        // The extension's InitialiseChildObjectsFromScene + DistributePages: pages one page-size apart, content sized to hold them.
        void Distribute()
        {
            ChildObjects = content.Cast<Transform>().Select(t => t.gameObject).ToArray();
            var panel = ((RectTransform)transform).sizeDelta;
            for (int i = 0; i < ChildObjects.Length; i++)
            {
                var rt = ChildObjects[i].transform as RectTransform ?? ChildObjects[i].AddComponent<RectTransform>();
                rt.sizeDelta = panel;
                rt.anchoredPosition = Axis == 0 ? new Vector2(i * pageSize, 0f) : new Vector2(0f, i * pageSize);
            }
            float length = ChildObjects.Length * pageSize;
            content.sizeDelta = Axis == 0 ? new Vector2(length, content.sizeDelta.y) : new Vector2(content.sizeDelta.x, length);
            if (currentPage > ChildObjects.Length - 1) currentPage = Mathf.Max(0, ChildObjects.Length - 1);
            content.anchoredPosition = PositionFor(currentPage);
            lerp = false;
        }
    }

    public class HorizontalScrollSnap : ScrollSnapBase { protected override int Axis => 0; }
    public class VerticalScrollSnap : ScrollSnapBase { protected override int Axis => 1; }
}
