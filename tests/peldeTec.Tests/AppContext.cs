using Blazored.Toast;
using DataAccessLib;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using peldeTec;

namespace peldeTec.Tests
{
    /// <summary>
    /// A bUnit context with the services that Program.cs registers, the data layer on a SQLite
    /// file of its own made from schema.sql.
    /// </summary>
    public abstract class AppContext : BunitContext
    {
        protected readonly string DbFile = Path.Combine(Path.GetTempPath(), "peldeTec-" + Guid.NewGuid().ToString("N") + ".db");

        protected AppContext()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            JSInterop.Setup<int[]>("getBrowserDimension").SetResult(new[] { 900, 1200 });
            var config = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:peldeTec"] = "Data Source=" + DbFile + ";Pooling=False" })
                .Build();
            Services.AddSingleton<IConfiguration>(config);
            Services.AddBlazoredToast();
            Services.AddLocalization();
            Services.AddScoped<ISqlDataAccess, SqlDataAccess>();
            Services.AddScoped<ISqlDB, SqlDB>();
            Services.AddScoped<IValbemexWebJS, SwfWebJS>();
            Services.AddScoped<BrowserService>();
        }

        protected ISqlDB Db => Services.GetRequiredService<ISqlDB>();

        /// <summary>
        /// Browser storage as the sign-in stand-in leaves it: what Common.SetValue wrote, read back
        /// by localStorage.getItem.
        /// </summary>
        protected void SignedIn(string userId, string pages)
        {
            var signIn = Render<peldeTec.Pages.SignIn>();
            signIn.Find("#siUser").Change(userId);
            signIn.Find("#siPages").Change(pages);
            signIn.Find("#siSignIn").Click();
            foreach (var call in JSInterop.Invocations["localStorage.setItem"])
                JSInterop.Setup<string>("localStorage.getItem", (string)call.Arguments[0]).SetResult((string)call.Arguments[1]);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            File.Delete(DbFile);
        }
    }
}
