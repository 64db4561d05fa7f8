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
/// Concrete grid type; it draws the grid it derives from.
/// </summary>
public class ValbemexDataGrid<TItem> : DataGridComponent<TItem>
{
}
