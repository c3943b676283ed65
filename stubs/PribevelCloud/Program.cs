// Stand-in for the Pribevel cloud server that Pribevel.Shared.IO.Classes.Client talks to: sign-in
// against the accounts of a seed file, the user context tree (workspaces, datasets, imagery
// types, image types), profiles and survey stations from the seed, and collections, imagery,
// images and attributes stored as they are sent. Searches are answered from what it holds.
//
// Start: dotnet PribevelCloud.dll --urls http://127.0.0.1:5080 [--seed seed.json] [--data folder]
// (or PRIBEVEL_CLOUD_SEED / PRIBEVEL_CLOUD_DATA). The seed defaults to seed.json beside the dll,
// the data folder to a new temporary folder.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using PribevelCloud;

var builder = WebApplication.CreateBuilder(args);
var seedPath = builder.Configuration["seed"] ?? Environment.GetEnvironmentVariable("PRIBEVEL_CLOUD_SEED")
    ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var dataFolder = builder.Configuration["data"] ?? Environment.GetEnvironmentVariable("PRIBEVEL_CLOUD_DATA")
    ?? Path.Combine(Path.GetTempPath(), "pribevel-cloud-" + Guid.NewGuid().ToString("N"));

var store = new CloudStore(seedPath, dataFolder);
var app = builder.Build();

IResult Error(int status, string error, string message) => Results.Json(new { error, message }, statusCode: status);

// Every route but sign-in needs the bearer token handed out at sign-in.
app.Use(async (context, next) =>
{
    if (context.Request.Path != "/api/signin")
    {
        var header = context.Request.Headers.Authorization.ToString();
        var account = header.StartsWith("Bearer ") ? store.AccountOf(header.Substring(7)) : null;
        if (account == null)
        {
            await Error(401, "NotSignedIn", "No valid session.").ExecuteAsync(context);
            return;
        }
    }
    await next();
});

app.MapPost("/api/signin", (SignInRequest request) =>
{
    var (token, account) = store.SignIn(request.UserName, request.Password);
    return account == null
        ? Error(401, "NoPermissions", "Wrong user name or password.")
        : Results.Json(new { token, userId = account.UserId, userName = account.UserName });
});

app.MapPost("/api/signout", (HttpContext context) =>
{
    store.SignOut(context.Request.Headers.Authorization.ToString().Substring(7));
    return Results.Json(new { });
});

app.MapGet("/api/session", () => Results.Json(new { valid = true }));

app.MapGet("/api/usercontext", () => Results.Json(new { workspaces = store.Seed.Workspaces }));

app.MapPost("/api/collections/search", (CollectionQuery query) =>
{
    var (dataset, error) = store.FindDataset(query.WorkspaceName, query.DatasetName);
    return dataset == null ? Error(404, error, "Not found.") : Results.Json(store.SearchCollections(dataset, query.Name, query.Match));
});

app.MapPost("/api/collections", (CollectionUpdate update) =>
{
    var (dataset, error) = store.FindDataset(update.WorkspaceName, update.DatasetName);
    return dataset == null ? Error(404, error, "Not found.") : Results.Json(store.AddCollection(dataset, update.Name));
});

app.MapPost("/api/imagery/search", (ImageryQuery query) =>
{
    var (imagery, error) = store.SearchImagery(query);
    return imagery == null ? Error(404, error, "Not found.") : Results.Json(imagery.Select(store.ToReply));
});

app.MapPost("/api/imagery", (ImageryUpdate update) =>
{
    var (imagery, error) = store.UpdateImagery(update);
    return imagery == null ? Error(404, error, "Not found.") : Results.Json(store.ToReply(imagery));
});

app.MapPost("/api/images", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    if (file == null || !form.ContainsKey("parameters"))
    {
        return Error(400, "DecodeError", "A parameters field and a file are needed.");
    }
    var parameters = JsonSerializer.Deserialize<ImageUpload>(form["parameters"].ToString(), JsonSerializerOptions.Web);
    using var stream = file.OpenReadStream();
    var (image, error) = await store.AddImage(parameters, file.ContentType, stream);
    return image == null ? Error(404, error, "Not found.") : Results.Json(new { imageId = image.Id });
});

app.MapPut("/api/images/{imageId:guid}/attributes/{group}", async (Guid imageId, string group, HttpRequest request) =>
{
    JsonNode attributes;
    try
    {
        attributes = await JsonNode.ParseAsync(request.Body);
    }
    catch (JsonException ex)
    {
        return Error(400, "DecodeError", ex.Message);
    }
    return store.SetImageAttributes(imageId, group, attributes) ? Results.Json(new { }) : Error(404, "NoImageFound", "Not found.");
});

app.MapGet("/api/images/{imageId:guid}/properties", (Guid imageId) =>
{
    var image = store.FindImage(imageId);
    return image == null ? Error(404, "NoImageFound", "Not found.") : Results.Json(new { fileSize = image.FileSize, checksum = image.Checksum });
});

app.MapGet("/api/imagery/{imageryId:guid}/images/{imageTypeId:guid}", (Guid imageryId, Guid imageTypeId) =>
{
    var image = store.FindImage(imageryId, imageTypeId);
    return image == null ? Error(404, "NoImageFound", "Not found.") : Results.File(store.ImagePath(image.Id), image.MimeType, image.FileName);
});

app.MapPost("/api/surveystations/search", (SurveyStationQuery query) =>
    Results.Json(store.Seed.SurveyStations.Where(s =>
        string.Equals(s.Workspace, query.WorkspaceName, StringComparison.OrdinalIgnoreCase)
        && (string.IsNullOrEmpty(query.Category) || string.Equals(s.Category, query.Category, StringComparison.OrdinalIgnoreCase)))));

// The profile list: {"profiles":[{"id","name","definition"}]}, only those whose definition has
// the filter as its version when a filter is given.
app.MapGet("/api/profiles", (string filter = null) =>
    Results.Json(new
    {
        profiles = store.Seed.Profiles.Where(p => string.IsNullOrEmpty(filter) || (string)p.Definition?["version"] == filter)
    }));

app.MapPost("/integrate/2/support/package", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    await store.SaveSupportPackage(form["message"].ToString(), form.Files["file"]);
    return Results.Json(new { });
});

app.Run();
