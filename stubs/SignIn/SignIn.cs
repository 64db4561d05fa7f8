// Stand-in for the host application's sign-in service, which is not here: a /signin page that
// takes a user id, a role id and the pages the user may open, and stores USER_ID, ROLL_ID and
// UM_LIST in browser storage the way SwfForm, SwfReport and Pagination read them. It checks no
// password. It is compiled into the app (see peldeTec.csproj), since it calls the app's Common.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace peldeTec.Pages
{
    [Route("/signin")]
    public class SignIn : ComponentBase
    {
        [Inject] private IJSRuntime js { get; set; }
        [Inject] private IValbemexWebJS webJS { get; set; }

        private string userId = "", rollId = "1", pages = "/", message = "";

        protected override async Task OnInitializedAsync()
        {
            userId = await webJS.GetValue("LAST_USER");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h3");
            builder.AddContent(1, "Sign in");
            builder.CloseElement();
            AddInput(builder, 2, "siUser", "User id", userId, v => userId = v);
            AddInput(builder, 3, "siRole", "Role id", rollId, v => rollId = v);
            AddInput(builder, 4, "siPages", "Pages (comma separated, / for the example page)", pages, v => pages = v);
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "id", "siSignIn");
            builder.AddAttribute(7, "class", "btn btn-primary me-2");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignInClick));
            builder.AddContent(9, "Sign in");
            builder.CloseElement();
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "id", "siSignOut");
            builder.AddAttribute(12, "class", "btn btn-secondary");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOutClick));
            builder.AddContent(14, "Sign out");
            builder.CloseElement();
            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "id", "siMessage");
            builder.AddContent(17, message);
            builder.CloseElement();
        }

        private void AddInput(RenderTreeBuilder builder, int sequence, string id, string caption, string value, Action<string> set)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "d-block mb-2");
            builder.AddContent(2, caption);
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "id", id);
            builder.AddAttribute(5, "class", "form-control");
            builder.AddAttribute(6, "value", value);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, set, value));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A page is kept as the last part of its address, the way the pages compare it; UM_LIST
        /// holds them joined by "°" and encoded once more, since the pages decode it again after
        /// Common.GetValue.
        /// </summary>
        private void SignInClick()
        {
            var names = pages.Split(',').Select(p => p.Trim().Trim('/').Split('/').Last());
            Common.SetValue("USER_ID", userId, js);
            Common.SetValue("ROLL_ID", rollId, js);
            Common.SetValue("UM_LIST", Common.StringEncode(string.Join("°", names)), js);
            webJS.SetValue("LAST_USER", userId);
            message = "Signed in as user " + userId;
        }

        private void SignOutClick()
        {
            Common.ClearStorage(js);
            message = "Signed out";
        }
    }
}
