// Stand-in for the game's server at api.elvoza.example and for the ip-api.com country look-up
// (neither can be reached here). It is used as an HTTP proxy (http_proxy and https_proxy =
// http://127.0.0.1:PORT): the game's requests keep their own addresses and are told apart by host and
// path. Plain http requests come as they are; for https the client sends CONNECT, and the stand-in
// answers it and does the TLS itself, as api.elvoza.example, with a certificate it makes at start and
// writes to DataFolder/server-cert.pem (the engine stand-in trusts it when EXTRA_CA_CERTS names it).
using System;
using System.IO;
using System.IO.Pipelines;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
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
        X509Certificate2 cert = MakeCertificate("api.elvoza.example");
        File.WriteAllText(Path.Combine(dataFolder, "server-cert.pem"), cert.ExportCertificatePem() + "\n");
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port, listen =>
        {
            ConnectionDelegate plain = null;
            listen.Use(tls => c => Connect(c, tls, plain));
            listen.UseHttps(cert);
            listen.Use(next => plain = next);
        }));
        WebApplication app = builder.Build();
        app.Run(async ctx =>
        {
            await Handle(ctx, dataFolder, country);
            HttpRequest req = ctx.Request;
            Console.WriteLine("[Server] " + req.Method + " " + req.Scheme + "://" + req.Host + req.Path + " -> " + ctx.Response.StatusCode);
        });
        app.Start();
        Console.WriteLine("[Server] listening on http://127.0.0.1:" + port + ", data in " + dataFolder + ", country " + country);
        return app;
    }

    // Self-signed, for that host name; the key goes through PFX so that every platform's TLS takes it.
    private static X509Certificate2 MakeCertificate(string host)
    {
        using (RSA key = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName(host);
            request.CertificateExtensions.Add(san.Build());
            using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
            {
                return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
            }
        }
    }

    // A connection that opens with CONNECT is answered and goes on through TLS; any other is plain HTTP.
    private static async Task Connect(ConnectionContext c, ConnectionDelegate tls, ConnectionDelegate plain)
    {
        PipeReader input = c.Transport.Input;
        ReadResult read = await input.ReadAsync();
        string head = Encoding.ASCII.GetString(read.Buffer);
        while (head.StartsWith("CONNECT ") && !head.Contains("\r\n\r\n") && !read.IsCompleted)
        {
            input.AdvanceTo(read.Buffer.Start, read.Buffer.End);
            read = await input.ReadAsync();
            head = Encoding.ASCII.GetString(read.Buffer);
        }
        if (!head.StartsWith("CONNECT ") || !head.Contains("\r\n\r\n"))
        {
            input.AdvanceTo(read.Buffer.Start);
            await plain(c);
            return;
        }
        input.AdvanceTo(read.Buffer.GetPosition(head.IndexOf("\r\n\r\n") + 4));
        await c.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
        await tls(c);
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
                    collection["BundleAndroid"] = req.Scheme + "://" + req.Host + "/bundles/" + bundle;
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
