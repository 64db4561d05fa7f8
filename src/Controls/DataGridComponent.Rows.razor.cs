using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using peldeTec.Components;

namespace peldeTec.Controls
{
    public partial class DataGridComponent<TItem> : ValbemexBase, iValbemexControl
    {
        private short userId;

        public bool ReFormate;

        private TItem? prevRow;
        private TItem? lastEditingRow;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so any handler that touches
        /// component state or rendering must marshal back through InvokeAsync.
        /// </summary>
        private System.Timers.Timer? _typingTimer;
    }
}
