// Stand-in for Unity: Resources (text assets and fonts from <dataPath>/Resources), TextAsset and ScriptableObject.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        // TextAsset from <path>.txt; Font when <path>.ttf exists; other kinds are not shipped (null).
        public static T Load<T>(string path) where T : Object
        {
            var basePath = Path.Combine(Application.dataPath, "Resources", path);
            // Only a .txt file yields a TextAsset here, while Unity also loads text assets from
            // other extensions such as .json, .bytes, .csv and .xml.
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && File.Exists(basePath + ".txt"))
                return (T)(Object)new TextAsset(File.ReadAllText(basePath + ".txt")) { name = Path.GetFileName(path) };
            if (typeof(T) == typeof(Font) && File.Exists(basePath + ".ttf"))
                return (T)(Object)new Font(Path.GetFileName(path));
            return null;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Font)) return (T)(Object)new Font("LegacyRuntime");
            if (typeof(T) == typeof(Sprite))
                return (T)(Object)Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);
            return null;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text ?? ""; }
        public string text { get; }
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        // Awake and OnEnable run at creation, as in Unity.
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + type.Name + " couldn't be created.");
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Invoke(so, "Awake");
            Engine.Invoke(so, "OnEnable");
            return so;
        }
    }
}
