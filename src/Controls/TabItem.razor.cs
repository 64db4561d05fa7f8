/*
 * Declares one tab: it holds the title, icon, flags and content, and registers itself with the
 * cascaded TabContainer on init and removes itself on dispose. The container renders the button
 * and content for it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;

namespace peldeTec.Controls
{
    public class TabItem : ComponentBase, IDisposable
    {
        [CascadingParameter] internal TabContainer Container { get; set; }

        [Parameter, EditorRequired] public string Id { get; set; }

        [Parameter, EditorRequired] public string Title { get; set; }

        [Parameter] public string IconCss { get; set; }

        [Parameter] public bool Disabled { get; set; }

        [Parameter] public bool Visible { get; set; } = true;

        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void OnInitialized()
        {
            // Without a cascaded container there is nothing to register with, so use outside a
            // TabContainer fails at init.
            if (Container is null)
                throw new InvalidOperationException("TabItem must be used inside a TabContainer.");

            Container.RegisterTab(this);
        }

        /// <summary>
        /// The null-conditional call keeps Dispose from throwing when Container was never set.
        /// </summary>
        public void Dispose() => Container?.UnregisterTab(this);
    }
}
