using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Blazored.Toast.Services;
using Blazored.Toast.Configuration;
using Microsoft.JSInterop;
using Microsoft.VisualBasic.FileIO;

using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;

namespace peldeTec.Controls;

/// <summary>
/// Concrete grid type. Its empty BuildRenderTree overrides the base one, so this type renders no
/// markup of its own.
/// </summary>
public class ValbemexDataGrid<TItem> : DataGridComponent<TItem>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }
}
