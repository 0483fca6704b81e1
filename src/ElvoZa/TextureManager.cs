/*
 * Supplies textures by URL from three tiers: an in-memory dictionary, PNG files under the
 * persistent data path, and a network download. GetTexture checks them in that order. Files are
 * named by the MD5 hex digest of the URL, so CalculateMD5Hash and FilePath always go together. A
 * disk load adds the texture to the memory cache, while a download only writes the file, so the
 * next request for that URL loads it from disk. CacheTexture inserts a texture the caller already
 * holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace ElvoZa
{
    public class TextureManager : Singleton<TextureManager>
    {
        #region sparse textures:
        Dictionary<string, Texture2D> texturesCached = new Dictionary<string, Texture2D>();
        #endregion sparse textures


        public void GetTexture(string url, Action<Texture2D> finishCallback)
        {
            // With a null callback nothing is loaded or downloaded.
            if (finishCallback == null)
                return;

            if (texturesCached.ContainsKey(url))
            {
                finishCallback(texturesCached[url]);
            }
            else
            {
                // Memory and disk hits call the callback synchronously; a download completes on a
                // later frame through the coroutine.
                if (File.Exists(FilePath(CalculateMD5Hash(url))))
                {
                    LoadTextureFromFile(url, finishCallback);
                }
                else
                {
                    StartCoroutine(DownloadTexture(url, finishCallback));
                }
            }

        }

        public bool ContainsTexture(string url)
        {
            return texturesCached.ContainsKey(url);
        }

        public void CacheTexture(string url, Texture2D texture)
        {
            // An already cached URL is left untouched and an existing file is never overwritten,
            // so the first texture stored for a URL wins.
            if (!texturesCached.ContainsKey(url))
            {
                texturesCached[url] = texture;
                string md5 = CalculateMD5Hash(url);
                if (!File.Exists(FilePath(md5)))
                {
                    Directory.CreateDirectory(SavePath());
                    File.WriteAllBytes(FilePath(md5), texture.EncodeToPNG());
                }
            }
        }

        void LoadTextureFromFile(string url, Action<Texture2D> finishCallback)
        {
            try
            {
                string md5 = CalculateMD5Hash(url);
                byte[] cached = File.ReadAllBytes(FilePath(md5));
                if (cached != null)
                {
                    // The 2x2 size is only initial; LoadImage resizes the texture to the decoded
                    // image's dimensions.
                    Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    tex.LoadImage(cached);
                    texturesCached.Add(url, tex);
                    finishCallback(tex);
                }
                else
                    finishCallback(null);
            }
            catch (Exception ex)
            {
                // Any read or decode failure is logged and reported as a null texture instead of
                // being thrown.
                Debug.LogError(ex.Message);
                finishCallback(null);
            }
        }

        IEnumerator DownloadTexture(string url, Action<Texture2D> finishCallback)
        {
            WWW request = new WWW(url);
            yield return request;

            // On a request error the callback gets null and nothing is written to disk.
            if (request.isDone && string.IsNullOrEmpty(request.error))
            {
                try
                {
                    string md5 = CalculateMD5Hash(url);
                    Directory.CreateDirectory(SavePath());
                    Texture2D texture = request.texture;
                    // The download is re-encoded as PNG whatever its source format, and it is not
                    // added to texturesCached.
                    File.WriteAllBytes(FilePath(md5), texture.EncodeToPNG());

                    finishCallback(texture);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.Message);
                    finishCallback(null);
                }
            }
            else
                finishCallback(null);
            request.Dispose();
        }

        public static string FilePath(string url)
        {
            // Callers pass the hex digest here, whose characters 0-9 and A-F pass through escaping
            // unchanged.
            return System.IO.Path.Combine(SavePath(), WWW.EscapeURL(url));
        }

        public static string SavePath()
        {
            return System.IO.Path.Combine(Application.persistentDataPath, "Images");
        }

        public static string CalculateMD5Hash(string input)
        {
            MD5 md5 = MD5.Create();
            // ASCII encoding turns every non-ASCII character into '?', so URLs that differ only in
            // such characters share one hash and one file.
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Each of the 16 hash bytes becomes two uppercase hex digits, giving a
                // 32-character name; for example, byte 10 becomes 0A.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }

}
