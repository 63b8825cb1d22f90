using System;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Simatic.HwConfiguration.Diagnostic.Online;

namespace Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon
{
    /// <summary>
    /// A subscribed diagnosis item, shared by the cookies of one object and attribute.
    /// </summary>
    public interface IDiagnosisItem
    {
        /// <summary>
        /// Initializes the diagnostic item.
        /// </summary>
        void Init(ICoreObject onlineCore, string attributeName, IWorkingContext workingcontext);

        /// <summary>
        /// Registers a new cookie with this diagnosis item.
        /// </summary>
        /// <returns>True if at least one handler is registered</returns>
        bool AddEventHandler(EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler);

        /// <summary>
        /// Unregisters a cookie from this diagnosis item.
        /// </summary>
        /// <returns>True if clients still depend on this item</returns>
        bool RemoveEventHandler(EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler);

        /// <summary>
        /// Releases the diagnosis item.
        /// </summary>
        bool Dispose();

        /// <summary>
        /// Starts reading this diagnosis item.
        /// </summary>
        bool StartReading();

        /// <summary>
        /// Stops reading this diagnosis item.
        /// </summary>
        bool StopReading();

        /// <summary>
        /// Sets the identifier.
        /// </summary>
        void SetIdentifier(DiagnosisItemIdentifier diagnosisItemIdentifier);

        /// <summary>
        /// Returns the unique (per hardware object) item identifier.
        /// </summary>
        DiagnosisItemIdentifier GetIdentifier();

        /// <summary>
        /// Tells whether any event handler is registered.
        /// </summary>
        bool HasClients();
    }
}
