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
        /// <summary>
        /// Null means no row is currently in edit mode; it is public so markup and callers outside
        /// this class can read or set it.
        /// </summary>
        public TItem? editingRow;
        
        private bool lShowMenu;
        private bool lExl_Prnt;
        private bool lColumSetup;
        private bool dgColSetExist;
        private bool columnSetDone;

        private short userId;

        public bool ReFormate;

        public bool isCellValid;
        private int listLeft;
        private int listTop;
        private int nPadLeft;
        private int mTotCols;
        private int mTableWidth;
        private TItem? prevRow;
        private TItem? lastEditingRow;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so any handler that touches
        /// component state or rendering must marshal back through InvokeAsync.
        /// </summary>
        private System.Timers.Timer? _typingTimer;
        private bool lfocFlag;
    }
}
