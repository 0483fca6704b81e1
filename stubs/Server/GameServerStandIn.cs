// Stand-in for the game's server at api.elvoza.example and for the ip-api.com country look-up
// (neither can be reached here). It is used as an HTTP proxy (http_proxy=http://127.0.0.1:PORT):
// the game's requests keep their own addresses and are told apart by host and path.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class GameServerStandIn
{
    private static readonly object fileLock = new object();

    public static void Main(string[] args)
    {
        IConfiguration config = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("appsettings.json", true)
            .AddCommandLine(args)
            .Build();
        int port = int.Parse(config["Port"] ?? "8765");
        string dataFolder = Path.GetFullPath(config["DataFolder"] ?? "data");
        using (WebApplication app = Start(port, dataFolder, config["Country"] ?? "Netherlands"))
        {
            app.WaitForShutdown();
        }
    }

    // Starts the server on 127.0.0.1:port; stop it with StopAsync/Dispose.
    public static WebApplication Start(int port, string dataFolder, string country)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        WebApplication app = builder.Build();
        app.Run(async ctx =>
        {
            await Handle(ctx, dataFolder, country);
            HttpRequest req = ctx.Request;
            Console.WriteLine("[Server] " + req.Method + " http://" + req.Host + req.Path + " -> " + ctx.Response.StatusCode);
        });
        app.Start();
        Console.WriteLine("[Server] listening on http://127.0.0.1:" + port + ", data in " + dataFolder + ", country " + country);
        return app;
    }

    private static async Task Handle(HttpContext ctx, string dataFolder, string country)
    {
        HttpRequest req = ctx.Request;
        string path = req.Path.Value ?? "/";
        bool get = HttpMethods.IsGet(req.Method), post = HttpMethods.IsPost(req.Method);
        if (req.Host.Host == "ip-api.com")
        {
            if (get && path == "/json")
            {
                await Json(ctx, new JsonObject { ["country"] = country }.ToJsonString());
                return;
            }
        }
        else if (post && (path == "/user" || path == "/feedback"))
        {
            string body = await new StreamReader(req.Body, Encoding.UTF8).ReadToEndAsync();
            string line = JsonNode.Parse(body).ToJsonString();
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(dataFolder, path == "/user" ? "users.jsonl" : "feedback.jsonl"), line + "\n");
            }
            await Json(ctx, "{}");
            return;
        }
        else if (get && path == "/games/drawshape/collection")
        {
            JsonArray list = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "collections.json"))).AsArray();
            foreach (JsonNode collection in list)
            {
                string bundle = (string)collection["BundleAndroid"];
                if (bundle != null && bundle == Path.GetFileName(bundle) && File.Exists(Path.Combine(dataFolder, "bundles", bundle)))
                {
                    collection["BundleAndroid"] = "http://" + req.Host + "/bundles/" + bundle;
                }
            }
            await Json(ctx, list.ToJsonString());
            return;
        }
        else if (get && path.StartsWith("/bundles/"))
        {
            string file = Path.Combine(dataFolder, "bundles", Path.GetFileName(path));
            if (File.Exists(file))
            {
                ctx.Response.ContentType = "application/octet-stream";
                await ctx.Response.Body.WriteAsync(await File.ReadAllBytesAsync(file));
                return;
            }
        }
        ctx.Response.StatusCode = 404;
    }

    private static Task Json(HttpContext ctx, string json)
    {
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(json);
    }
}
