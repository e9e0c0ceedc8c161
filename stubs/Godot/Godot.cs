// Stand-in for the Godot 4 engine's C# API (GodotSharp), whose real package needs the native
// engine. Only the members that BattleWear, example/ and tests/ call, doing their plain work.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public sealed record StringName(string Name)
    {
        public static implicit operator StringName(string s) => new(s);
        public override string ToString() => Name;
    }

    public record struct Vector2(float X, float Y)
    {
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
        public override string ToString() => $"({X}, {Y})";
    }

    public record struct Rect2(Vector2 Position, Vector2 Size)
    {
        public bool HasPoint(Vector2 p) => p.X >= Position.X && p.Y >= Position.Y
            && p.X < Position.X + Size.X && p.Y < Position.Y + Size.Y;
    }

    public readonly record struct Callable(Delegate Delegate)
    {
        public static Callable From(Action action) => new(action);
    }

    public readonly struct Variant : IDisposable
    {
        public enum Type { Nil, String, Object, Callable, Array }
        private readonly object? _value;
        private Variant(object? value) => _value = value;

        public Type VariantType => _value switch
        {
            null => Type.Nil, string => Type.String, GodotObject => Type.Object,
            Callable => Type.Callable, _ => Type.Array,
        };
        public GodotObject? AsGodotObject() => _value as GodotObject;
        public Collections.Array AsGodotArray() => (Collections.Array)_value!;
        public Callable AsCallable() => (Callable)_value!;
        public T As<T>() => (T)_value!;
        public void Dispose() { }

        public static implicit operator Variant(GodotObject? o) => new(o);
        public static implicit operator Variant(Collections.Array a) => new(a);
        public static implicit operator Variant(Callable c) => new(c);
        public static implicit operator Variant(string s) => new(s);
    }

    public class GodotObject
    {
        private readonly Dictionary<string, Variant> _properties = new();
        private readonly List<(StringName Signal, Callable Callable)> _connections = new();
        internal string? ClassName;
        private bool _freed;

        public string GetClass() => ClassName ?? GetType().Name;
        public Variant Get(string property) => _properties.GetValueOrDefault(property);
        public void Set(string property, Variant value) => _properties[property] = value;
        /// <summary>
        /// Free only sets a flag here, and the object, its children and its connections stay
        /// usable. Godot frees the object and its children at once.
        /// </summary>
        public void Free() => _freed = true;
        public static bool IsInstanceValid(GodotObject? o) => o is { _freed: false };

        /// <summary>
        /// Connecting the same callable twice stores it twice here, and disconnecting one that
        /// isn't connected does nothing. Godot reports an error in both cases.
        /// </summary>
        public void Connect(StringName signal, Callable callable) => _connections.Add((signal, callable));
        public void Disconnect(StringName signal, Callable callable) => _connections.Remove((signal, callable));

        private Callable[] ConnectedTo(StringName signal) =>
            _connections.Where(c => c.Signal == signal).Select(c => c.Callable).ToArray();

        public List<Collections.Dictionary> GetSignalConnectionList(StringName signal) =>
            ConnectedTo(signal).Select(c => new Collections.Dictionary { ["callable"] = c }).ToList();

        /// <summary>
        /// Handlers get no arguments here, whereas Godot passes the signal's arguments.
        /// </summary>
        public void EmitSignal(StringName signal)
        {
            foreach (var c in ConnectedTo(signal)) c.Delegate.DynamicInvoke();
        }
    }

    public class Node : GodotObject
    {
        public enum ProcessModeEnum { Inherit, Pausable, WhenPaused, Always, Disabled }
        private readonly List<Node> _children = new();
        private Node? _parent;
        internal bool InTree;

        public StringName Name { get; set; } = "";
        public ProcessModeEnum ProcessMode { get; set; }

        public virtual void _Ready() { }

        /// <summary>
        /// Nothing checks for an existing parent or a clashing name here. Godot refuses a child
        /// that already has a parent and renames a duplicate name.
        /// </summary>
        public void AddChild(Node child)
        {
            child._parent = this;
            _children.Add(child);
            if (InTree) child.EnterTree();
        }

        // Children are ready before their parent, as in the engine.
        private void EnterTree()
        {
            InTree = true;
            foreach (var child in _children.ToArray()) child.EnterTree();
            // _Ready runs every time the node enters the tree here. Godot runs it only on the
            // first entry unless it is requested again.
            _Ready();
        }

        public Node? GetParent() => _parent;
        public Node[] GetChildren() => _children.ToArray();
        public int GetChildCount() => _children.Count;

        public void MoveChild(Node child, int toIndex)
        {
            _children.Remove(child);
            _children.Insert(toIndex, child);
        }

        /// <summary>
        /// Only relative child-name paths resolve here. Godot also accepts absolute paths and "..".
        /// </summary>
        public Node? GetNodeOrNull(string path) => path.Split('/').Aggregate((Node?)this,
            (node, name) => node?._children.FirstOrDefault(c => c.Name.ToString() == name));
        public T? GetNodeOrNull<T>(string path) where T : class => GetNodeOrNull(path) as T;
        public bool HasNode(string path) => GetNodeOrNull(path) != null;
        public Viewport? GetViewport() => this as Viewport ?? _parent?.GetViewport();
    }

    public class Viewport : Node
    {
        /// <summary>The topmost visible control under the mouse that doesn't ignore it.</summary>
        public Control? GuiGetHoveredControl()
        {
            Control? top = null;
            void Visit(Node node)
            {
                foreach (var child in node.GetChildren())
                {
                    if (child is Control c && c.IsVisibleInTree() && c.MouseFilter != Control.MouseFilterEnum.Ignore
                        && c.GetGlobalRect().HasPoint(Input.MousePosition)) top = c;
                    Visit(child);
                }
            }
            Visit(this);
            return top;
        }
    }

    public class SceneTree
    {
        public Viewport Root { get; } = new() { InTree = true };
    }

    public class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;
        public bool IsVisibleInTree() => Visible && (GetParent() as CanvasItem)?.IsVisibleInTree() != false;
        public Vector2 GetGlobalMousePosition() => Input.MousePosition;
    }

    public class Node2D : CanvasItem { }

    public class Control : CanvasItem
    {
        public class SignalName
        {
            public static readonly StringName GuiInput = "gui_input", MouseExited = "mouse_exited";
        }
        public enum MouseFilterEnum { Stop, Pass, Ignore }
        public enum LayoutPreset { FullRect = 15 }
        private bool _fullRect;

        public MouseFilterEnum MouseFilter { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 Size { get; set; }

        /// <summary>
        /// Only FullRect is kept, and any other preset just clears it. Godot sets the anchors of
        /// each preset.
        /// </summary>
        public void SetAnchorsPreset(LayoutPreset preset) => _fullRect = preset == LayoutPreset.FullRect;

        public Rect2 GetGlobalRect()
        {
            var parent = GetParent() as Control;
            if (_fullRect && parent != null) return parent.GetGlobalRect();
            return new Rect2((parent?.GetGlobalRect().Position ?? default) + Position, Size);
        }
    }

    // No clock runs here: the host emits Timeout itself.
    public class Timer : Node
    {
        public class SignalName { public static readonly StringName Timeout = "timeout"; }
        public enum TimerProcessCallback { Physics, Idle }

        public double WaitTime { get; set; }
        public bool OneShot { get; set; }
        public bool Autostart { get; set; }
        public TimerProcessCallback ProcessCallback { get; set; }

        public event Action Timeout
        {
            add => Connect(SignalName.Timeout, Callable.From(value));
            remove => Disconnect(SignalName.Timeout, Callable.From(value));
        }

        public void Start() { }
    }

    public class Resource : GodotObject
    {
        public string ResourcePath { get; private set; } = "";
        public void TakeOverPath(string path) => ResourceLoader.Cache[ResourcePath = path] = this;
    }

    public static class ResourceLoader
    {
        internal static readonly Dictionary<string, Resource> Cache = new();
        public static bool Exists(string path) => Cache.ContainsKey(path);
        /// <summary>
        /// Only resources registered through TakeOverPath are found here. Godot also loads from
        /// files.
        /// </summary>
        public static Resource? Load(string path) => Cache.GetValueOrDefault(path);
    }

    public class Texture2D : Resource
    {
        public Vector2 Size { get; set; }
        public int GetWidth() => (int)Size.X;
        public int GetHeight() => (int)Size.Y;
    }

    public class PlaceholderTexture2D : Texture2D { }

    public static class ClassDB
    {
        /// <summary>
        /// Any class name gives a bare Node2D here. Godot creates the named class.
        /// </summary>
        public static Variant Instantiate(string className) => new Node2D { ClassName = className };
    }

    public enum MouseButton { None, Left, Right, Middle }

    public class InputEventMouseButton : Resource
    {
        public MouseButton ButtonIndex { get; set; }
        public bool Pressed { get; set; }
        public Vector2 Position { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<MouseButton> Down = new();
        internal static Vector2 MousePosition;

        public static bool IsMouseButtonPressed(MouseButton button) => Down.Contains(button);

        public static void ParseInputEvent(InputEventMouseButton e)
        {
            MousePosition = e.Position;
            if (e.Pressed) Down.Add(e.ButtonIndex); else Down.Remove(e.ButtonIndex);
        }
    }
}

namespace Godot.Collections
{
    public class Array : List<Variant> { }
    public class Dictionary : Dictionary<string, Variant> { }
}
