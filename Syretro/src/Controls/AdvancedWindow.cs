/*
 * Extends the WPF window with a closed flag, optional hiding instead of closing, and tracking of
 * the last non-minimized state. Activate uses that state to restore a minimized window and bring
 * it forward.
 */
using System;
using System.Windows;

namespace Syretro.Controls
{
    public class AdvancedWindow : Window
    {
        /// <summary>
        /// Set once in OnClosed. A closed WPF window cannot be shown again, so callers check this
        /// before reusing the window.
        /// </summary>
        private bool _IsClosed;
        /// <summary>
        /// Last state other than Minimized, which Activate restores. It starts as Normal, the enum
        /// default.
        /// </summary>
        private WindowState _PreviousNormalState;
        private WindowState _LastState;
        private WindowState _LastPreviousState;
        private bool _HideOnClosing;

        public AdvancedWindow() { }

        public bool IsClosed { get { return this._IsClosed; } }

        public bool HideOnClosing
        {
            get { return this._HideOnClosing; }
            set { this._HideOnClosing = value; }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            if (this._HideOnClosing)
            {
                // Cancelling, then hiding at Background priority, lets the current close handling
                // finish first. OnClosed never runs in this case, so IsClosed stays false.
                e.Cancel = true;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(this.Hide));
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            this._IsClosed = true;

            base.OnClosed(e);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Example: going from Maximized to minimized leaves WindowState Minimized and
            // _LastState Maximized, so _PreviousNormalState becomes Maximized and Activate later
            // restores Maximized.
            if (this._LastState != this.WindowState)
            {
                this._LastPreviousState = this._LastState;

                if (this.WindowState != WindowState.Minimized)
                    this._PreviousNormalState = this.WindowState;
                else if (this._LastState != WindowState.Minimized)
                    this._PreviousNormalState = this._LastState;

                this._LastState = this.WindowState;
            }

            base.OnStateChanged(e);
        }

        /// <summary>
        /// Declared with new, so only calls through an AdvancedWindow-typed reference reach it; a
        /// Window-typed reference runs the base Activate.
        /// </summary>
        public new void Activate()
        {
            bool topmost = this.Topmost;

            if (this.WindowState == WindowState.Minimized)
                this.WindowState = this._PreviousNormalState;

            // Forcing Topmost briefly raises the window above others while it activates;
            // afterwards the caller's Topmost value is put back.
            this.Topmost = true;
            base.Activate();
            this.Topmost = topmost;
        }
    }
}
