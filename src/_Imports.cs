using peldeTec.Controls;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using System.Resources;
using Microsoft.AspNetCore.Http;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using Blazored.Toast;
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using peldeTec;
using Microsoft.AspNetCore.Identity;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using Microsoft.IdentityModel.Tokens;
using System.Data.Common;
using System.Net.Mail;
using swfDataAccessLib;
using peldeTec.Model;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Components;
using System.Text.Json;
using System.Linq.Expressions;
using System.Threading.Channels;

namespace peldeTec
{
    /// <summary>
    /// Holds the namespace-wide using directives for the peldeTec components. Execute is empty, so
    /// the class adds no behaviour of its own.
    /// </summary>
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
