// Stand-in for the gallery web service at www.watermark-gallery.example, reached through http_proxy.
// Usage: WatermarkGallery --urls http://127.0.0.1:PORT --account NAME:PASSWORD --store FOLDER
// The licence page never grants the program's use; the sign-in knows the one account it was started
// with; an upload of that account is stored as FOLDER/NAME/FILENAME.jpg.
var app = WebApplication.Create(args);
string account = app.Configuration["account"] ?? "";
string store = app.Configuration["store"] ?? Path.Combine(Path.GetTempPath(), "watermark-gallery");

bool SignedIn(HttpRequest request) => request.Query["username"] + ":" + request.Query["password"] == account;

app.MapGet("/myoindex.php", () => Results.Content("<html><head><title>Watermark gallery</title></head><body></body></html>", "text/html"));
app.MapGet("/social-galleries/index.php/login2/", (HttpRequest request) => SignedIn(request) ? "success" : "failed");
app.MapPost("/social-galleries/index.php/upload/", async (HttpRequest request) =>
{
    if (!SignedIn(request))
    {
        return Results.Text("failed", statusCode: 403);
    }
    string user = request.Query["username"].ToString(), name = Path.GetFileName(request.Query["filename"].ToString()) + ".jpg";
    Directory.CreateDirectory(Path.Combine(store, user));
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    await File.WriteAllBytesAsync(Path.Combine(store, user, name), Convert.FromBase64String(body));
    return Results.Text("http://www.watermark-gallery.example/social-galleries/" + Uri.EscapeDataString(user) + "/" + name);
});
app.Run();
