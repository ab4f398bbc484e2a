// Stand-in for the log collector the app uploads its log archives to (LogUploaderService):
// POST bulk/{token}/tag/{tags}/ with the archive as a text body. Each archive is kept as a file in
// the log folder, and one line goes to the console.
namespace ApiServer
{
    public static class LogCollectorEndpoints
    {
        public static void Map(WebApplication app, string folder)
        {
            app.MapPost("bulk/{token}/tag/{tags}/", async (string tags, HttpRequest request) =>
            {
                string body = await new StreamReader(request.Body).ReadToEndAsync();
                Directory.CreateDirectory(folder);
                string name = $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{string.Concat(tags.Select(c => char.IsLetterOrDigit(c) ? c : '_'))}.txt";
                string path = Path.GetFullPath(Path.Combine(folder, name));
                await File.WriteAllTextAsync(path, body);
                Console.WriteLine($"LC:B {tags}: {body.Length} characters kept in {path}");
                return Results.Ok(new { response = "ok" });
            });
        }
    }
}
