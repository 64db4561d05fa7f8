/*
 * Builds a tab strip and a single content pane from TabItem children that register themselves with
 * it. The container cascades itself to its ChildContent, so each TabItem calls RegisterTab when it
 * initializes and UnregisterTab when disposed. Both methods re-render the strip. The strip holds
 * one button per visible tab, and the pane shows only the ChildContent of ActiveTab. Clicks and
 * Enter or Space change ActiveTab through ActivateTab, which reports the new Id through
 * ActiveTabChanged. Arrow, Home and End keys only move browser focus, through a script call, and
 * do not change the active tab.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace peldeTec.Controls
{
    public class TabContainer : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        [Parameter] public string Height { get; set; } = "100px";

        [Parameter] public string InitialActiveTabId { get; set; }

        [Parameter] public EventCallback<string> ActiveTabChanged { get; set; }

        /// <summary>
        /// Stays null until the first tab registers. It is also null after the last tab is removed,
        /// and then the pane is left empty.
        /// </summary>
        internal TabItem ActiveTab { get; private set; }

        [Inject] private IJSRuntime _js { get; set; }

        /// <summary>
        /// Registration order sets the order of the strip buttons and the indexes used for keyboard
        /// movement.
        /// </summary>
        private readonly List<TabItem> _tabs = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The container passes itself as the cascading value, and TabItem.Container receives
            // it.
            builder.OpenComponent<CascadingValue<TabContainer>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "valbemex-tab-container");
                content.AddAttribute(5, "style", "height:" + Height);
                content.OpenElement(6, "ul");
                content.AddAttribute(7, "class", "nav nav-tabs valbemex-tabs");
                content.AddAttribute(8, "role", "tablist");
                foreach (var tab in _tabs)
                {
                    // Hidden tabs get no button but stay in _tabs, so they keep their index.
                    if (tab.Visible)
                    {
                        bool isActive = tab == ActiveTab;
                        content.OpenElement(9, "li");
                        content.AddAttribute(10, "class", "nav-item");
                        content.OpenElement(11, "button");
                        content.AddAttribute(12, "type", "button");
                        content.AddAttribute(13, "role", "tab");
                        content.AddAttribute(14, "aria-selected", isActive);
                        // For an enabled active tab the class is "nav-link valbemex-tab-link
                        // active " followed by an empty disabled part.
                        content.AddAttribute(15, "class", "nav-link valbemex-tab-link " + (isActive ? "active" : "") + " " + (tab.Disabled ? "disabled" : ""));
                        // Each lambda captures its own loop variable, so a click or key press acts
                        // on the tab of that button.
                        content.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActivateTab(tab)));
                        content.AddAttribute(17, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => OnKeyDown(e, tab)));
                        content.AddAttribute(18, "tabindex", "0");
                        content.AddAttribute(19, "disabled", tab.Disabled);
                        // The button id is the tab Id, and FocusTab passes that Id to the script
                        // to find the element.
                        content.AddAttribute(23, "id", tab.Id);
                        if (!string.IsNullOrWhiteSpace(tab.IconCss))
                        {
                            content.OpenElement(20, "i");
                            content.AddAttribute(21, "class", tab.IconCss + " me-1");
                            content.CloseElement();
                        }
                        content.AddContent(22, tab.Title);
                        content.CloseElement();
                        content.CloseElement();
                    }
                }
                content.CloseElement();
                content.OpenElement(24, "div");
                content.AddAttribute(25, "class", "tab-pane-wrapper");
                content.AddAttribute(26, "style", "height:" + Height);
                if (ActiveTab != null)
                {
                    // Only the active tab's content is rendered, so inactive tab content is taken
                    // out of the render tree.
                    content.AddContent(27, ActiveTab.ChildContent);
                }
                content.CloseElement();
                // ChildContent holds the TabItem components themselves. They produce no markup of
                // their own, but they must be rendered here so they initialize and register.
                content.AddContent(29, ChildContent);
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        internal void RegisterTab(TabItem tab)
        {
            if (!_tabs.Contains(tab))
            {
                _tabs.Add(tab);
                // The first tab to register becomes active. A later tab whose Id equals
                // InitialActiveTabId replaces it. Example: tabs a, b and c with InitialActiveTabId
                // "b" give a, then b, and c leaves b in place.
                if (ActiveTab is null ||
                    (!string.IsNullOrWhiteSpace(InitialActiveTabId) &&
                     tab.Id == InitialActiveTabId))
                {
                    ActiveTab = tab;
                }
                // The strip is drawn before the tabs register, so it is drawn again.
                StateHasChanged();
            }
        }

        internal void UnregisterTab(TabItem tab)
        {
            // Removing the active tab falls back to the first remaining tab, or to null if none
            // remain.
            if (_tabs.Remove(tab) && ActiveTab == tab)
            {
                ActiveTab = _tabs.FirstOrDefault();
            }
            // The strip was drawn with the removed tab, so it is drawn again.
            StateHasChanged();
        }

        private async Task ActivateTab(TabItem tab)
        {
            // A disabled tab cannot become active, whether by click or by key.
            if (tab.Disabled) return;

            ActiveTab = tab;

            if (ActiveTabChanged.HasDelegate)
            {
                // The callback is awaited before the re-render, so the parent sees the new Id
                // first.
                await ActiveTabChanged.InvokeAsync(tab.Id);
            }

            StateHasChanged();
        }

        private void OnKeyDown(KeyboardEventArgs e, TabItem current)
        {
            // Indexes cover every registered tab, and FocusTab passes over hidden ones. The arrow
            // keys wrap around: with 3 tabs, Left from 0 goes to 2.
            int index = _tabs.IndexOf(current);
            if (index < 0) return;

            switch (e.Key)
            {
                case "ArrowLeft":
                    FocusTab(index == 0 ? _tabs.Count - 1 : index - 1);
                    break;
                case "ArrowRight":
                    FocusTab(index == _tabs.Count - 1 ? 0 : index + 1);
                    break;
                case "Home":
                    FocusTab(0);
                    break;
                case "End":
                    FocusTab(_tabs.Count - 1);
                    break;
                case "Enter":
                case " ":
                case "Spacebar":
                    // The task is discarded, so the key handler returns without waiting for
                    // activation and its callback.
                    _ = ActivateTab(current);
                    break;
            }
        }

        /// <summary>
        /// A disabled or hidden tab is skipped by moving forward, wrapping to 0. Focus is set
        /// through the page script function valbemexTabs.focusTabById.
        /// </summary>
        private void FocusTab(int index)
        {
            var tab = _tabs[index];
            if (tab.Disabled || !tab.Visible)
            {
                FocusTab(index == _tabs.Count - 1 ? 0 : index + 1);
                return;
            }
            // The returned task is discarded, so focusing does not wait for the script call to
            // finish.
            _ = _js.InvokeAsync<object>("valbemexTabs.focusTabById", tab.Id);
        }
    }
}
