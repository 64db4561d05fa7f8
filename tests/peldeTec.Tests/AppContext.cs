using Blazored.Toast;
using Microsoft.Extensions.DependencyInjection;
using peldeTec;

namespace peldeTec.Tests
{
    /// <summary>
    /// A bUnit context with the services that Program.cs registers.
    /// </summary>
    public abstract class AppContext : BunitContext
    {
        protected AppContext()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddBlazoredToast();
            Services.AddLocalization();
            Services.AddScoped<IValbemexWebJS, SwfWebJS>();
            Services.AddScoped<BrowserService>();
        }
    }
}
