using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using ElvoZa;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, in a data folder of its own, with its log captured. The
/// game's web requests go to a closed local port unless a test points them at the server stand-in.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "drawshape-tests", Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
        Console.SetOut(Log);
    }

    /// <summary>
    /// Loads the scene and lets the start settle: bundles cached, list built, premium popup shown.
    /// </summary>
    protected void Start()
    {
        Scene.Load(Data);
        EngineHost.Run(2f);
    }

    /// <summary>
    /// Starts the server stand-in on a free port with that data folder, as the game's proxy, its
    /// certificate trusted.
    /// </summary>
    protected static WebApplication Serve(string folder, string country)
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
        Environment.SetEnvironmentVariable("EXTRA_CA_CERTS", Path.Combine(folder, "server-cert.pem"));
        return GameServerStandIn.Start(port, folder, country);
    }

    protected void Run(params string[] commands)
    {
        foreach (var command in commands)
        {
            Assert.True(Program.Run(command));
        }
    }

    protected static GameObject Find(string path)
    {
        var found = Program.Find(path);
        Assert.True(found != null, "no object at " + path);
        return found;
    }

    protected static bool Shown(string path)
    {
        return Find(path).activeInHierarchy;
    }

    protected static string TextOf(string path)
    {
        return Find(path).GetComponent<Text>().text;
    }

    protected static int Money => GameDataManager.SharedInstance.Money;

    protected int Count(string text) => Log.ToString().Split(text).Length - 1;

    /// <summary>
    /// The rows the collection list shows, top first.
    /// </summary>
    protected static UICollectionItem[] Rows()
    {
        var content = UICollectionManager.SharedInstance.RecycleScrollRect.content;
        return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<UICollectionItem>())
            .Where(r => r != null && r.gameObject.activeSelf).ToArray();
    }

    /// <summary>
    /// Marks levels as cleared with 3 stars, as plays of them would.
    /// </summary>
    protected static void Cleared(int collectionId, int levels)
    {
        GameDataManager.SharedInstance.UnlockCollection(collectionId);
        for (int i = 0; i < levels; i++)
        {
            GameDataManager.SharedInstance.ClearLevel(collectionId, i, 3, 100f);
        }
    }

    public virtual void Dispose()
    {
        Console.SetOut(console);
        EngineHost.Reset();
        try
        {
            Directory.Delete(Data, true);
        }
        catch (IOException)
        {
        }
    }
}
