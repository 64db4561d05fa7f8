/*
 * Renders a single static heading at /swfTest; the component has no parameters, state or event
 * handlers.
 */
using Microsoft.AspNetCore.Components;
using RenderTreeBuilder = Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder;


namespace peldeTec
{
    [Route("/swfTest")]
    public class SwfTest : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h2>Test Page</h2>");
        }
    }
}
