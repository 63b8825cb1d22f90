using System;
using Siemens.Simatic.HwConfiguration.Diagnostic.Online;

namespace Siemens.MC.Drives.Edd.Common
{
    /// <summary>
    /// The event arguments with which the add-on reports an attribute value to the host.
    /// </summary>
    public class SdalMCEventArgs : AcfOnlineAccessEventArgsBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SdalMCEventArgs"/> class.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="value">The value.</param>
        /// <param name="eventCounter">The event counter.</param>
        /// <param name="errorState">The error state.</param>
        /// <param name="origin">The attribute origin.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="characteristics">The attribute characteristics.</param>
        public SdalMCEventArgs(string attributeName, object value, Int32 eventCounter, OnlineErrorState errorState,
                               AttributeOrigin origin, Int32 errorCode, Int32 characteristics)
            : base(attributeName, value, eventCounter, errorState, origin, errorCode, characteristics)
        {
        }
    }
}
