// Stand-in for UnityEngine's WWW (Unity can't be had here). Synchronous: the request is done when the
// constructor returns. http(s) goes out through HttpClient (the environment's proxy, 10 s timeout),
// file:// reads the file. As on a device with a user-installed CA, a PEM file named by EXTRA_CA_CERTS
// (read at each request) holds roots trusted besides the system's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        Texture2D tex;
        AssetBundle bundle;

        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone => true;
        public string text => bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
        public override bool keepWaiting => !isDone;

        public WWW(string url) : this(url, null, null) { }

        // POST when postData is given, GET otherwise.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    if (File.Exists(uri.LocalPath))
                    {
                        bytes = File.ReadAllBytes(uri.LocalPath);
                    }
                    else
                    {
                        Fail("Couldn't open file " + uri.LocalPath);
                    }
                    return;
                }
                var handler = new SocketsHttpHandler();
                string extraRoots = Environment.GetEnvironmentVariable("EXTRA_CA_CERTS");
                if (!string.IsNullOrEmpty(extraRoots))
                {
                    handler.SslOptions.RemoteCertificateValidationCallback = (sender, cert, chain, errors) =>
                        errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateChainErrors && BuildsTo(extraRoots, cert, chain);
                }
                using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) })
                using (var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri))
                {
                    string contentType = "application/x-www-form-urlencoded";
                    if (headers != null)
                    {
                        foreach (var h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                                contentType = h.Value;
                            else
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    using (HttpResponseMessage response = client.Send(request))
                    using (var body = new MemoryStream())
                    {
                        response.Content.ReadAsStream().CopyTo(body);
                        bytes = body.ToArray();
                        if (!response.IsSuccessStatusCode)
                        {
                            error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e) // WWW never throws: every failure ends in error, as in Unity
            {
                Fail(e.Message);
            }
        }

        WWW() { }

        // The server's chain, with the certificates it sent, ends at a root in that file.
        static bool BuildsTo(string rootsFile, X509Certificate cert, X509Chain sent)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.ImportFromPemFile(rootsFile);
                foreach (X509ChainElement e in sent.ChainElements)
                {
                    chain.ChainPolicy.ExtraStore.Add(e.Certificate);
                }
                return chain.Build(new X509Certificate2(cert));
            }
        }

        void Fail(string message)
        {
            error = message;
            bytes = new byte[0];
        }

        public Texture2D texture
        {
            get
            {
                if (tex == null)
                {
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(bytes);
                }
                return tex;
            }
        }

        public AssetBundle assetBundle => bundle ?? (bundle = AssetBundle.LoadFromMemory(bytes));

        public void Dispose()
        {
            bytes = null;
            tex = null;
            bundle = null;
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        // Cached as persistentDataPath/BundleCache/<last path segment>_<version>; a later call with the
        // same last segment and version is served from there without touching the URL.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string name = url.Split('?')[0];
            name = name.Substring(name.LastIndexOf('/') + 1);
            string path = Path.Combine(Application.persistentDataPath, "BundleCache", name + "_" + version);
            if (File.Exists(path))
            {
                return new WWW { bytes = File.ReadAllBytes(path) };
            }
            WWW www = new WWW(url);
            if (www.error == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, www.bytes);
            }
            return www;
        }
    }
}
