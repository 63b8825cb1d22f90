using System;
using Siemens.Simatic.HwConfiguration.Diagnostic.Online;

namespace Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon
{
    /// <summary>
    /// The cookie of one subscription: joins the host's event handler to a diagnosis item.
    /// </summary>
    public class SDALMCOnlineAccessCookie : IOnlineAccessCookie
    {
        #region Fields
        private readonly IDiagnosisItem m_DiagnosisItem;
        private readonly CookieStatus m_CookieStatus;
        private readonly string m_AttributeName;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SDALMCOnlineAccessCookie"/> class.
        /// </summary>
        /// <param name="diagnosisItem">The diagnosis item.</param>
        /// <param name="cookieStatus">The cookie status.</param>
        /// <param name="attributeName">The attribute name.</param>
        public SDALMCOnlineAccessCookie(IDiagnosisItem diagnosisItem, CookieStatus cookieStatus, string attributeName)
        {
            m_DiagnosisItem = diagnosisItem;
            m_CookieStatus = cookieStatus;
            m_AttributeName = attributeName;
        }

        #region Properties
        /// <summary>
        /// Gets or sets the event handler of the subscriber.
        /// </summary>
        public EventHandler<AcfOnlineAccessEventArgsBase> CookieEventHandler { get; set; }

        /// <summary>
        /// Gets or sets the key of this cookie.
        /// </summary>
        public string DiagKey { get; set; }

        /// <summary>
        /// Gets the diagnosis item.
        /// </summary>
        public IDiagnosisItem DiagnosisItem
        {
            get { return m_DiagnosisItem; }
        }

        /// <summary>
        /// Gets the cookie status.
        /// </summary>
        public CookieStatus CookieStatus
        {
            get { return m_CookieStatus; }
        }

        /// <summary>
        /// Gets the attribute name.
        /// </summary>
        public string AttributeName
        {
            get { return m_AttributeName; }
        }
        #endregion

        /// <summary>
        /// Registers the event handler with the diagnosis item and starts its reading.
        /// </summary>
        public void StartRead()
        {
            m_DiagnosisItem.AddEventHandler(CookieEventHandler);
            m_DiagnosisItem.StartReading();
        }

        /// <summary>
        /// Removes the event handler from the diagnosis item and stops its reading.
        /// </summary>
        public void StopRead()
        {
            m_DiagnosisItem.RemoveEventHandler(CookieEventHandler);
            m_DiagnosisItem.StopReading();
        }
    }
}
