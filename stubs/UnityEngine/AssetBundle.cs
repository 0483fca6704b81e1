// Stand-in for UnityEngine's AssetBundle, AssetBundleRequest and Resources (Unity can't be had here).
// A bundle is the stand-in's plain JSON of one ScriptableObject: Sprite fields as {"width","height"},
// List<GameObject> fields as level objects (Image, PolygonCollider2D, RectTransform).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        JObject data;
        Object built;
        readonly List<GameObject> objects = new List<GameObject>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                return new AssetBundle { data = JObject.Parse(Encoding.UTF8.GetString(binary)) };
            }
            catch (JsonReaderException)
            {
                Debug.LogError("Failed to read data for the AssetBundle.");
                return null;
            }
        }

        // The bundle's one asset, built on the first load and the same on later ones.
        public T[] LoadAllAssets<T>() where T : Object
        {
            // Unlike Unity, which returns an empty array when the bundle holds nothing of type T,
            // this stub always builds one T from the JSON, and asking for a different type
            // replaces the earlier asset.
            if (!(built is T))
            {
                var asset = ScriptableObject.CreateInstance(typeof(T));
                foreach (var prop in data.Properties())
                {
                    FieldInfo field = typeof(T).GetField(prop.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field == null)
                        continue;
                    if (field.FieldType == typeof(Sprite))
                        field.SetValue(asset, MakeSprite(prop.Value));
                    else if (field.FieldType == typeof(List<GameObject>))
                        field.SetValue(asset, prop.Value.Select(MakeLevel).ToList());
                }
                built = asset;
            }
            return new[] { (T)built };
        }

        /// <summary>
        /// The load runs to completion before the request is returned, so isDone is already true,
        /// whereas Unity loads the assets over later frames.
        /// </summary>
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object => new AssetBundleRequest(LoadAllAssets<T>());

        // unloadAllLoadedObjects destroys the objects made from the bundle; false leaves them alive.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                objects.ForEach(Destroy);
            }
            objects.Clear();
            built = null;
            data = null;
        }

        static Sprite MakeSprite(JToken size)
        {
            int w = (int)size["width"], h = (int)size["height"];
            return Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
        }

        GameObject MakeLevel(JToken level)
        {
            var go = new GameObject((string)level["name"]);
            go.transform.SetParent(EngineHost.AssetRoot.transform, false);
            var image = go.AddComponent<UnityEngine.UI.Image>();
            image.sprite = MakeSprite(level["image"]);
            image.material = new Material(Shader.Find((string)level["image"]["material"]));
            go.AddComponent<PolygonCollider2D>().points = level["points"].Select(p => new Vector2((float)p[0], (float)p[1])).ToArray();
            var rt = go.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(image.sprite.rect.width, image.sprite.rect.height);
            rt.anchoredPosition = new Vector2((float)level["anchoredPosition"][0], (float)level["anchoredPosition"][1]);
            float s = (float)level["localScale"];
            rt.localScale = new Vector3(s, s, s);
            objects.Add(go);
            return go;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public AssetBundleRequest(Object[] assets) { allAssets = assets; }
        public Object[] allAssets { get; private set; }
        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;
    }

    public static class Resources
    {
        /// <summary>
        /// Frees nothing in this stub and returns an operation that is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}
