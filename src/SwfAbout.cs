/*
 * Renders a fixed about page at /swfAbout as three static heading lines of markup, with no
 * parameters, state or events.
 */
using Microsoft.AspNetCore.Components;

namespace peldeTec
{
    [Route("/swfAbout")]
    public class SwfAbout : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sequence numbers 0 to 2 let the renderer match these frames between renders.
            __builder.AddMarkupContent(0, "<h2>Example Studio</h2>\r\n");
            __builder.AddMarkupContent(1, "<h3>Sample Person</h3>\r\n");
            __builder.AddMarkupContent(2, "<h4>EMail:contact@mail.example,  Mobile: +00 00000 00000</h4>");
        }
    }
}
