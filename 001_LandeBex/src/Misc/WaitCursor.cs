using System;
using System.Windows.Input;

namespace LandeBex.Misc {
    /// <summary>
    /// Shows the wait cursor until it is disposed: using(new WaitCursor()) { ... }
    /// </summary>
    public class WaitCursor : IDisposable {
        private readonly Cursor previousCursor;

        public WaitCursor() {
            previousCursor=Mouse.OverrideCursor;
            Mouse.OverrideCursor=Cursors.Wait;
        }

        public void Dispose() {
            Mouse.OverrideCursor=previousCursor;
        }
    }
}
