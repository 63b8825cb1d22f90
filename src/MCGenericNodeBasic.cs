using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.MC.Drives.Edd.Common;
using Siemens.Simatic.HwConfiguration.Diagnostic.Online;

namespace Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon
{
    /// <summary>
    /// Hands an attribute event to the event handler of the caller.
    /// </summary>
    /// <param name="eventArgs">The event arguments.</param>
    /// <param name="attributeEventHandler">The attribute event handler.</param>
    public delegate void AsynchGetAttributeUpdateCallback(SdalMCEventArgs eventArgs, EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler);

    /// <summary>
    /// Base class of the diagnosis nodes: keeps the working context, the diagnosis items and the cookie counter.
    /// </summary>
    public abstract class MCGenericNodeBasic
    {
        #region Fields
        private readonly Dictionary<DiagnosisItemIdentifier, IDiagnosisItem> m_DiagnosisItems = new Dictionary<DiagnosisItemIdentifier, IDiagnosisItem>();
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the working context, which the host hands the node after loading it.
        /// </summary>
        public IWorkingContext WorkingContext { get; set; }

        /// <summary>
        /// Gets the registered diagnosis items by their identifier.
        /// </summary>
        protected Dictionary<DiagnosisItemIdentifier, IDiagnosisItem> DiagnosisItems
        {
            get { return m_DiagnosisItems; }
        }

        /// <summary>
        /// Gets or sets the number of cookies handed out so far.
        /// </summary>
        protected Int32 CookieCounter { get; set; }
        #endregion

        /// <summary>
        /// Hands the event to the event handler, with this node as sender, on the calling thread.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        /// <param name="attributeEventHandler">The attribute event handler.</param>
        protected void AsynchGetAttributeEvent(SdalMCEventArgs eventArgs, EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler)
        {
            attributeEventHandler(this, eventArgs);
        }
    }
}
