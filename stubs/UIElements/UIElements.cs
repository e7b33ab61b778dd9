// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): visual elements with styles, classes,
// focus and events, buttons and labels, and UIDocument with a VisualTreeAsset read from a UXML file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }

    public struct StyleBackground
    {
        public Texture2D texture { get; }
        public Sprite sprite { get; }
        public StyleBackground(Texture2D texture) { this.texture = texture; sprite = null; }
        public StyleBackground(Sprite sprite) { texture = null; this.sprite = sprite; }
        public static implicit operator StyleBackground(Texture2D texture) => new StyleBackground(texture);
        public static bool operator ==(StyleBackground a, StyleBackground b) =>
            ReferenceEquals(a.texture, b.texture) && ReferenceEquals(a.sprite, b.sprite);
        public static bool operator !=(StyleBackground a, StyleBackground b) => !(a == b);
    }

    public interface IStyle
    {
        DisplayStyle display { get; set; }
        Visibility visibility { get; set; }
        StyleBackground backgroundImage { get; set; }
    }

    public class FocusController
    {
        public VisualElement focusedElement { get; internal set; }
    }

    public abstract class EventBase { }

    public class TransitionEndEvent : EventBase
    {
        public List<string> stylePropertyNames { get; } = new List<string>();
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class VisualElement
    {
        class Style : IStyle
        {
            public DisplayStyle display { get; set; }
            public Visibility visibility { get; set; }
            public StyleBackground backgroundImage { get; set; }
        }

        readonly List<VisualElement> _children = new List<VisualElement>();
        readonly HashSet<string> _classes = new HashSet<string>();
        readonly List<(Type type, Delegate callback)> _callbacks = new List<(Type, Delegate)>();
        FocusController _focusController;

        public string name { get; set; }
        public IStyle style { get; } = new Style();
        public bool focusable { get; set; }
        public VisualElement parent { get; private set; }

        public void Add(VisualElement child)
        {
            child.parent = this;
            _children.Add(child);
        }

        public IEnumerable<VisualElement> Children() => _children;

        public T Q<T>(string name = null) where T : VisualElement
        {
            if (this is T self && (name == null || this.name == name)) return self;
            return _children.Select(c => c.Q<T>(name)).FirstOrDefault(x => x != null);
        }

        public void AddToClassList(string className) => _classes.Add(className);
        public bool ClassListContains(string className) => _classes.Contains(className);
        public void ToggleInClassList(string className) => EnableInClassList(className, !_classes.Contains(className));

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) _classes.Add(className); else _classes.Remove(className);
        }

        bool Displayed => style.display != DisplayStyle.None && (parent == null || parent.Displayed);
        public bool canGrabFocus => focusable && Displayed;

        public FocusController focusController => parent == null ? _focusController ??= new FocusController() : parent.focusController;

        public void Focus()
        {
            if (canGrabFocus) focusController.focusedElement = this;
        }

        public void Blur()
        {
            if (focusController.focusedElement == this) focusController.focusedElement = null;
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase =>
            _callbacks.Add((typeof(TEventType), callback));

        /// <summary>Host hook: delivers an event to this element's callbacks.</summary>
        public void SendEvent(EventBase e)
        {
            // Callbacks run at once and only on this element; Unity's SendEvent goes through the
            // panel's dispatcher with trickle-down and bubble-up through the ancestors.
            foreach (var (type, callback) in _callbacks.ToList())
                if (type.IsInstanceOfType(e)) callback.DynamicInvoke(e);
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public event Action clicked;
        public Button() { focusable = true; }

        /// <summary>Host hook: a click on the button.</summary>
        public void Click() => clicked?.Invoke();
    }

    public class VisualTreeAsset : ScriptableObject
    {
        XElement _root;

        /// <summary>Host hook: reads a UXML file.</summary>
        public static VisualTreeAsset FromFile(string path)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset._root = XDocument.Load(path).Root;
            asset.name = System.IO.Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        public VisualElement CloneTree()
        {
            var root = new VisualElement { name = name + "-container" };
            foreach (var e in _root.Elements()) { var c = Build(e); if (c != null) root.Add(c); }
            return root;
        }

        static VisualElement Build(XElement e)
        {
            VisualElement v;
            switch (e.Name.LocalName)
            {
                case "VisualElement": v = new VisualElement(); break;
                case "Button": v = new Button(); break;
                case "Label": v = new Label(); break;
                // Any other element type, a ScrollView or TextField for example, is dropped with
                // its whole subtree, where Unity would build it.
                default: return null;
            }
            v.name = (string)e.Attribute("name");
            if (v is TextElement t) t.text = (string)e.Attribute("text");
            foreach (var c in ((string)e.Attribute("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)) v.AddToClassList(c);
            if (e.Attribute("focusable") != null) v.focusable = (bool)e.Attribute("focusable");
            // Only display:none is read from an inline style and no style sheets are applied,
            // whereas Unity applies every inline property and USS.
            if (((string)e.Attribute("style") ?? "").Replace(" ", "").Contains("display:none")) v.style.display = DisplayStyle.None;
            foreach (var child in e.Elements()) { var c = Build(child); if (c != null) v.Add(c); }
            return v;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        public VisualTreeAsset visualTreeAsset;
        VisualElement _root;

        public VisualElement rootVisualElement => _root ??= visualTreeAsset != null ? visualTreeAsset.CloneTree() : new VisualElement();
    }
}
