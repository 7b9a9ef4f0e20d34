// Stand-in for Unity (UnityEngine) and TextMeshPro (TMPro), which can't be had here: only the types
// and members the plug-in and the game's stand-in use, doing their plain work. There is no renderer,
// so the texture members DecorIcons names only compile.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        // Every object made, so FindObjectsOfTypeAll finds them as Unity finds loaded ones
        private static readonly List<Object> all = new();
        private bool destroyed;
        public string name;

        public Object()
        {
            all.Add(this);
        }

        // The native object's address in the real engine; here a number no other object has
        public nint Pointer { get; private set; } = Il2CppInterop.Runtime.Pointers.Next();

        public T TryCast<T>() where T : class => this as T;

        /// <summary>
        /// Destruction takes effect at once in this stub, unlike Unity, which destroys the object
        /// only after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null) return;
            obj.destroyed = true;
            if (obj is GameObject go)
                foreach (var component in go.components) component.destroyed = true;
        }

        // A prefab GameObject comes back as a new one with new components of the same types;
        // anything else as a copy of its fields
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            // The copy keeps the prefab's name and gets new components with default fields and no
            // child objects, unlike Unity, which adds a (Clone) suffix to the name and copies
            // field values and children.
            if (original is GameObject prefab)
            {
                var copy = new GameObject(prefab.name);
                foreach (var component in prefab.components)
                    if (component is not Transform) copy.AddComponent(component.GetType());
                copy.transform.parent = parent;
                return (T)(Object)copy;
            }
            var clone = (T)original.MemberwiseClone();
            clone.Pointer = Il2CppInterop.Runtime.Pointers.Next();
            all.Add(clone);
            return clone;
        }

        internal static Object[] FindAll(Type type) => all.Where(o => !o.destroyed && type.IsInstanceOfType(o)).ToArray();

        // As in Unity, a destroyed object equals null
        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Transform parent;
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name = null)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault(c => c != null);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            return component;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindAll(type);
    }

    public static class Time
    {
        // Advanced by the host's frames
        public static float unscaledTime { get; set; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int RoundToInt(float value) => (int)Math.Round(value, MidpointRounding.ToEven);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public readonly record struct Vector2Int(int x, int y)
    {
        public override string ToString() => $"({x}, {y})";
    }

    public readonly record struct Vector3Int(int x, int y, int z)
    {
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// Gives #RRGGBB without alpha in this stub, unlike Unity, which gives RGBA(r, g, b, a)
        /// with decimal values.
        /// </summary>
        public override string ToString() => $"#{(int)(r * 255):X2}{(int)(g * 255):X2}{(int)(b * 255):X2}";
    }

    public static class ColorUtility
    {
        // "#RRGGBB" or "#RRGGBBAA"
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Only six or eight hex digits after # parse here, unlike Unity, which also takes
            // #RGB, #RGBA and colour names such as red.
            var hex = htmlString?.StartsWith("#") == true ? htmlString.Substring(1) : "";
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, null, out var value))
                return false;
            if (hex.Length == 6) value = value << 8 | 0xFF;
            color = new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }

    public enum RenderTextureFormat { ARGB32 }

    public enum TextureFormat { RGBA32 }

    public class Texture : Object
    {
        public int width, height;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new() { width = width, height = height };

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Copies no pixels in this stub, unlike Unity, which reads them from the active render
        /// texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Returns no bytes in this stub, where Unity gives the texture encoded as PNG.
        /// </summary>
        public static byte[] EncodeToPNG(Texture2D tex) => Array.Empty<byte>();
    }
}

namespace TMPro
{
    public class TMP_Dropdown
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text;
        }

        public List<OptionData> options = new();
        public int value;
        public string captionText;

        public void RefreshShownValue() => captionText = value < options.Count ? options[value].text : "";
    }
}
