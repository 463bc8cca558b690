// Stand-in for the game's replay server: ReplayUploader posts .sfr files here and ReplayBrowser fetches
// them back by id. POST {base} (multipart, Bearer upload secret) stores the file as DIR/<id>.sfr and
// answers {"id":N}; GET {base}/<id> (Bearer read secret) returns the stored bytes.
// dotnet run --project stubs/ReplayServer -- --port 5080 --dir DIR [--upload-secret S] [--read-secret S]
public static class ReplayServer
{
    // The path of ReplayUploader's default URL, served on 127.0.0.1.
    public const string BasePath = "/dradavex/api/replays";

    public static void Main(string[] args)
    {
        var config = new ConfigurationBuilder().AddCommandLine(args).Build();
        var app = Start(int.Parse(config["port"] ?? "5080"), config["dir"] ?? "replay-server",
            config["upload-secret"], config["read-secret"]);
        app.WaitForShutdown();
    }

    // The secrets default to ReplayUploader.UploadSecret / ReadSecret as the game is built.
    public static WebApplication Start(int port, string dir, string uploadSecret = null, string readSecret = null)
    {
        uploadSecret ??= "<UPLOAD_SECRET>";
        readSecret ??= "<READ_SECRET>";
        Directory.CreateDirectory(dir);
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");
        object idLock = new object();

        app.MapPost(BasePath, async (HttpRequest req) =>
        {
            if (req.Headers.Authorization != $"Bearer {uploadSecret}") return Results.Unauthorized();
            if (!req.HasFormContentType) return Results.BadRequest("multipart form expected");
            var form = await req.ReadFormAsync();
            var file = form.Files["file"];
            if (file == null) return Results.BadRequest("no file");
            var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            int id;
            lock (idLock)
            {
                // Ids go on from the files already stored, so a restarted server keeps counting.
                id = Directory.GetFiles(dir, "*.sfr")
                    .Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out int n) ? n : 0)
                    .DefaultIfEmpty(0).Max() + 1;
                File.WriteAllBytes(Path.Combine(dir, $"{id}.sfr"), ms.ToArray());
            }
            Console.WriteLine($"[ReplayServer] stored {id}.sfr ({ms.Length} bytes) from {file.FileName}: " +
                string.Join(", ", form.Where(kv => kv.Key != "file").Select(kv => $"{kv.Key}={kv.Value}")));
            return Results.Json(new { id });
        });

        app.MapGet(BasePath + "/{id:int}", (int id, HttpRequest req) =>
        {
            if (req.Headers.Authorization != $"Bearer {readSecret}") return Results.Unauthorized();
            string path = Path.Combine(dir, $"{id}.sfr");
            if (!File.Exists(path)) return Results.NotFound();
            Console.WriteLine($"[ReplayServer] sent {id}.sfr");
            return Results.File(File.ReadAllBytes(path), "application/octet-stream", $"{id}.sfr");
        });

        app.Start();
        Console.WriteLine($"[ReplayServer] listening on http://127.0.0.1:{port}{BasePath}, files in {Path.GetFullPath(dir)}");
        return app;
    }
}
