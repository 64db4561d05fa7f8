using Microsoft.JSInterop;
using System;

namespace peldeTec
{
    // The BrowserService can provide components with the current browser dimensions. It gets those via JSInterop.
    // Each time it receives the dimensions, it raises a Resize event that other components can subscribe to in
    // order to change the display or take other action.

    public class BrowserService
    {
        /// <summary>
        /// Raised after every SetBrowserDimensions call, with null event args.
        /// </summary>
        public event EventHandler Resize;
        public int Width { get; set; }
        public int Height { get; set; }


        /// <summary>
        /// Called from JavaScript; Width and Height are updated before subscribers run, so handlers
        /// see the new size.
        /// </summary>
        [JSInvokable]
        public void SetBrowserDimensions(int jsBrowserWidth, int jsBrowserHeight)
        {
            Width = jsBrowserWidth;
            Height = jsBrowserHeight;
            Resize?.Invoke(this, null);
        }
    }
}
