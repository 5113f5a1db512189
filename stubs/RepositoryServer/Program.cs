// Stand-in (test/dev only) for the online profile repository and update server, which can't be had
// here (the app names it https://api.controlprofiles.example/). It serves, from memory:
//  - the device configuration and hosted control profile endpoints AvaloniaRepositoryService calls,
//    with the DTOs of 002_AlvoTro/src/Api (JSON web defaults); the client is the X-Client header;
//    device packs are read from data/devices/<pack>/ (a DeviceImage .xml and its image);
//  - the launcher's update repository: versions/<channel>/ of a versions folder, which holds a folder
//    per update channel with its packages (GarviNex-<version>.tar.gz or .zip) and changelogs (<package>.txt).
// Start: dotnet run --project stubs/RepositoryServer -- --urls http://127.0.0.1:5080 [--versions DIR] [--devices DIR]
using System.IO.Compression;
using AlvoTro.Api.DTO;
using AlvoTro.Api.Models;
using AlvoTro.Device;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();
string DataDir(string key) => Path.GetFullPath(app.Configuration[key] ?? Path.Combine(AppContext.BaseDirectory, "data", key.ToLowerInvariant()));
var devicesDir = DataDir("Devices");
var versionsDir = DataDir("Versions");
Guid? Client(HttpContext ctx) => Guid.TryParse(ctx.Request.Headers["X-Client"], out var g) && g != Guid.Empty ? g : null;

// Device packs: one folder each, id = position in name order.
var packs = (Directory.Exists(devicesDir) ? Directory.GetDirectories(devicesDir) : []).Order(StringComparer.Ordinal)
    .Select((dir, i) => new Pack(i + 1, dir, DeviceImage.FromFile(Directory.GetFiles(dir, "*.xml").First()))).ToList();
DeviceConfigurationHeaderDTO DeviceHeader(Pack p) => new()
{
    DeviceConfigurationId = p.Id, ConfigurationName = p.Image.FirstProduct, Products = p.Image.Products,
    Thumbnail = p.Thumbnail, UpdateDate = p.UpdateDate, Downloads = p.Downloads, Version = 1
};

app.MapGet("Device/all", () => Results.Json(packs.Select(DeviceHeader).ToList()));
app.MapGet("Device/{id:int}/details", (int id) => packs.Find(p => p.Id == id) is { } p
    ? Results.Json(new DeviceConfigurationDetailsDTO
    {
        DeviceConfigurationId = p.Id, ConfigurationName = p.Image.FirstProduct, Products = p.Image.Products,
        Thumbnail = p.Thumbnail, UpdateDate = p.UpdateDate, Downloads = p.Downloads, ZipPath = p.Name + ".zip",
        Manufacturer = new() { ManufacturerName = "" }
    })
    : Results.NotFound());
app.MapGet("Device/{id:int}/zip", (int id) =>
{
    if (packs.Find(p => p.Id == id) is not { } p) return Results.NotFound();
    var ms = new MemoryStream();
    using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        foreach (var file in Directory.GetFiles(p.Dir)) zip.CreateEntryFromFile(file, Path.GetFileName(file));
    Interlocked.Increment(ref p.Downloads);
    return Results.File(ms.ToArray(), "application/zip", p.Name + ".zip");
});

// Hosted control profiles and their authors; the owner of a profile is its Author.ClientId.
var profiles = new SortedDictionary<int, HostedControlProfile>();
var authors = new Dictionary<Guid, ProfileAuthor>();
var lastId = 0;
void Seed(string name, string author, string scVersion, HostedControlProfileVisibility visibility, int downloads)
{
    var a = authors.Values.FirstOrDefault(x => x.Name == author) ?? new() { ProfileAuthorId = authors.Count + 1, Name = author, ClientId = Guid.NewGuid() };
    authors[a.ClientId] = a;
    profiles[++lastId] = new HostedControlProfile
    {
        HostedControlProfileId = lastId, ProfileName = name, Description = $"{name} for {scVersion}", Author = a,
        SCVersion = scVersion, Version = "1.0", Visibility = visibility, Downloads = downloads, LinkId = Guid.NewGuid(),
        CreatedDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow,
        XML = $"<ActionMaps version=\"1\" optionsVersion=\"2\" rebindVersion=\"2\" profileName=\"{name}\"><CustomisationUIHeader label=\"{name}\" description=\"{name} for {scVersion}\" image=\"\"><devices><keyboard instance=\"1\"/></devices></CustomisationUIHeader><actionmap name=\"spaceship_movement\"><action name=\"v_strafe_up\"><rebind input=\"kb1_space\"/></action></actionmap></ActionMaps>"
    };
}
Seed("Flight Basics", "Navigator", "4.5.0", HostedControlProfileVisibility.Public, 12);
Seed("Mining Layout", "RedPilot", "4.4.0", HostedControlProfileVisibility.Featured, 3);
Seed("Shared Tweaks", "RedPilot", "4.5.0", HostedControlProfileVisibility.LinkOnly, 0);

HostedControlProfileHeaderDTO Header(HostedControlProfile p)
{
    var dto = HostedControlProfileHeaderDTO.FromHostedControlProfile(p);
    dto.Author.ClientId = Guid.Empty; // an owner's client id is not given out
    return dto;
}

app.MapGet("ControlProfile/search", (string? profileName, string? limit, string? scVersion) =>
{
    lock (profiles)
    {
        var found = profiles.Values.Where(p => !p.Hidden && p.Visibility is not (HostedControlProfileVisibility.Hidden
            or HostedControlProfileVisibility.Owner or HostedControlProfileVisibility.LinkOnly));
        if (!string.IsNullOrEmpty(profileName)) found = found.Where(p => p.ProfileName.Contains(profileName, StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrEmpty(scVersion)) found = found.Where(p => p.SCVersion == scVersion);
        if (int.TryParse(limit, out var n) && n > 0) found = found.Take(n);
        return Results.Json(found.Select(Header).ToList());
    }
});
app.MapGet("ControlProfile/header/{id:int}", (int id) =>
{
    lock (profiles) return profiles.TryGetValue(id, out var p) ? Results.Json(Header(p)) : Results.NotFound();
});
app.MapGet("ControlProfile/get/{id:int}", (int id) =>
{
    lock (profiles)
    {
        if (!profiles.TryGetValue(id, out var p)) return Results.NotFound();
        p.Downloads++;
        var dto = HostedControlProfileDTO.FromHostedControlProfile(p);
        dto.Author.ClientId = Guid.Empty;
        return Results.Json(dto);
    }
});
app.MapPost("ControlProfile/save", (HttpContext ctx, HostedControlProfileDTO dto) =>
{
    if (Client(ctx) is not Guid client) return Results.Unauthorized();
    try
    {
        new StoreControlProfileDTO
        {
            ProfileName = dto.ProfileName, Author = ProfileAuthorDTO.ToProfileAuthor(dto.Author ?? new()), SCVersion = dto.SCVersion,
            XML = dto.XML, UpdateDate = dto.UpdateDate, CreatedDate = dto.CreatedDate
        }.Validate();
    }
    catch (InvalidModelException e)
    {
        return Results.BadRequest(e.Message);
    }
    lock (profiles)
    {
        HostedControlProfile? p;
        if (dto.HostedControlProfileId != 0)
        {
            if (!profiles.TryGetValue(dto.HostedControlProfileId, out p)) return Results.NotFound();
            if (p.Author.ClientId != client) return Results.StatusCode(StatusCodes.Status403Forbidden);
            p.Revision++;
        }
        else
        {
            if (!authors.TryGetValue(client, out var author))
                authors[client] = author = new() { ProfileAuthorId = authors.Count + 1, ClientId = client };
            p = profiles[++lastId] = new HostedControlProfile
            {
                HostedControlProfileId = lastId, Author = author, CreatedDate = DateTime.UtcNow, LinkId = Guid.NewGuid()
            };
        }
        // The name an upload carries becomes the client's author name.
        p.Author.Name = dto.Author!.Name;
        p.ProfileName = dto.ProfileName;
        p.Description = dto.Description;
        p.SCVersion = dto.SCVersion;
        p.Version = dto.Version;
        p.Visibility = dto.Visibility;
        p.Hidden = dto.Hidden;
        p.XML = dto.XML;
        p.UpdateDate = DateTime.UtcNow;
        return Results.Json(Header(p));
    }
});
app.MapGet("ControlProfile/link/{id:int}", (HttpContext ctx, int id) =>
{
    lock (profiles)
        return profiles.TryGetValue(id, out var p)
            ? Results.Json($"{ctx.Request.Scheme}://{ctx.Request.Host}/profile/{p.LinkId}")
            : Results.NotFound();
});
app.MapGet("ControlProfile/author", (HttpContext ctx) =>
{
    lock (profiles)
        return Client(ctx) is Guid client && authors.TryGetValue(client, out var a)
            ? Results.Json(ProfileAuthorDTO.ToProfileAuthorDTO(a))
            : Results.NotFound();
});
app.MapDelete("ControlProfile/remove/{id:int}", (HttpContext ctx, int id) =>
{
    if (Client(ctx) is not Guid client) return Results.Unauthorized();
    lock (profiles)
    {
        if (!profiles.TryGetValue(id, out var p)) return Results.NotFound();
        if (p.Author.ClientId != client) return Results.StatusCode(StatusCodes.Status403Forbidden);
        profiles.Remove(id);
        return Results.Json(true);
    }
});

// Update repository: <versions>/<channel>/<package file> with its changelog <package file>.txt beside it.
app.MapGet("versions/{channel}", (HttpContext ctx, string channel) =>
{
    var dir = Path.Combine(versionsDir, channel);
    var root = $"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.PathBase}/versions/{Uri.EscapeDataString(channel)}/";
    var files = (Directory.Exists(dir) ? Directory.GetFiles(dir) : []).Select(f => Path.GetFileName(f))
        .Where(f => !f.EndsWith(".txt") && !f.StartsWith('.')).Order(StringComparer.Ordinal);
    return Results.Text(string.Concat(files.Select(f => root + Uri.EscapeDataString(f) + "\n")), "text/plain; charset=utf-8");
});
app.MapGet("versions/{channel}/{file}", (string channel, string file) =>
{
    var path = Path.Combine(versionsDir, channel, file);
    return File.Exists(path)
        ? Results.File(path, file.EndsWith(".txt") ? "text/plain; charset=utf-8" : "application/octet-stream")
        : Results.NotFound();
});

app.Run();

class Pack(int id, string dir, DeviceImage image)
{
    public int Id = id;
    public string Dir = dir;
    public string Name = Path.GetFileName(dir);
    public DeviceImage Image = image;
    public string Thumbnail = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, image.Image)));
    public DateTime UpdateDate = Directory.GetLastWriteTimeUtc(dir);
    public int Downloads;
}
