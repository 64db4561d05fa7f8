/*
 * Builds an interactive-server Blazor app with toast messages, localization and four scoped
 * services, each made once per circuit, then maps its components and static assets.
 */
using Blazored.Toast;
using DataAccessLib;
using Microsoft.Extensions.FileProviders;
using peldeTec;
using peldeTec.Components;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
builder.Services.AddBlazoredToast();
builder.Services.AddLocalization();
builder.Services.AddScoped<ISqlDataAccess, SqlDataAccess>();
builder.Services.AddScoped<ISqlDB, SqlDB>();
builder.Services.AddScoped<IValbemexWebJS, SwfWebJS>();
builder.Services.AddScoped<BrowserService>();

var app = builder.Build();

// Serves the node_modules folder under /lib, so /lib/a/b.js maps to node_modules/a/b.js.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib"
});
app.UseAntiforgery();

app.MapStaticAssets();

app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();

public partial class Program
{
}
