using System;
using System.Diagnostics;
using System.Web;



namespace Welbeza.MediaProcessors {
    /// <summary>
    /// Process object to help with threadding.
    /// </summary>
    public class ProcessEx:Process
    {
        /// <summary>
        /// Holds any caller-supplied object alongside the process, so it can be read back wherever
        /// the process is handled, such as in exit or output event handlers on another thread. It
        /// is a plain field with no locking, so each thread sees whatever was last assigned.
        /// </summary>
        public Object ThreadObj;
    }
}
