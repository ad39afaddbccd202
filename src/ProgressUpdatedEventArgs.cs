using System;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    /// <summary>
    /// Provides progress information about block load and compare
    /// operations.
    /// </summary>
    public class ProgressUpdatedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Used for initial progress display purposes.
        /// </summary>
        public int CurrentProgress { get; internal set; }

        /// <summary>
        /// Maximum progress value.
        /// </summary>
        public int MaxProgress { get; internal set; }

        /// <summary>
        /// Set to true if the operation should stop.
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="current"></param>
        /// <param name="max"></param>
        internal ProgressUpdatedEventArgs(int current, int max)
        {
            // Cancel starts false on every instance; a handler sets it to ask the running
            // operation to stop, and the caller reads it back after raising the event.
            this.CurrentProgress = current;
            this.MaxProgress = max;
            this.Cancel = false;
        }
    }
}
