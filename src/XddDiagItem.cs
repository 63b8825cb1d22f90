using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Edd.Base.EddOMApiWrapper;
using Siemens.MC.Drives.Edd.Common;
using Siemens.Automation.Edd.PE.ObjectAdapter.CustomAddOn;
using Siemens.Automation.Edd.Base.EddlApiWrapper;
using Siemens.Automation.Edd.Base.EddlInterface;
using Siemens.Simatic.HwConfiguration.Diagnostic.Online;
using Siemens.Automation.ObjectFrame;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Automation.Basics;
using Siemens.Automation.BaseHwpeInterface;
using Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon;
using Siemens.Automation.DomainServices;

namespace Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon
{
    /// <summary>
    /// Class for managing discrete Diagnosis items and its connected cookies
    /// </summary>
    #region coverage exclusion
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    #endregion
    internal class XddDiagItem : IDiagnosisItem
    {
        #region Fields
        /// <summary>
        /// The handle is fixed at construction. Init does not change it.
        /// </summary>
        private readonly uint m_EDDHandle;
        private event EventHandler<AcfOnlineAccessEventArgsBase> AttributeChangedEvent;
        private String m_AttributeName;
        private WorkingContext m_Workingcontext;
        private object m_CachedAttributeValue;
        private DateTime m_LastUpdateTimestamp = DateTime.UtcNow;

        /// <summary>
        /// Set by StopReading and cleared by StartReading, this suppresses events from callbacks
        /// that still arrive after a stop.
        /// </summary>
        private bool m_UpdateEnd;
        private bool m_IsReading;
        /// <summary>
        /// Zero after EDD_StartRead is taken as a failed start.
        /// </summary>
        private UIntPtr m_ReadOrderID;
        #endregion


        #region Local delegates
        // delegate: retrieve variants
        private delegate Object EddGetData();
        // delegate: fire an update event
        private delegate void FireJustOneUpdateEvent(SdalMCEventArgs args);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="XddDiagItem"/> class.
        /// </summary>
        public XddDiagItem(uint xDdHandle, ICoreObject onlineCore, string attributeName, IWorkingContext workingcontext, DiagnosisItemIdentifier diagnosisItemIdentifier)
        {
            if (null == onlineCore)
            {
                throw new ArgumentNullException("onlineCore", "onlineCore not set");
            }
            if (string.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentNullException("attributeName", "attributeName not set");
            }
            if (null == workingcontext)
            {
                throw new ArgumentNullException("workingcontext", "workingcontext not set");
            }
            m_Workingcontext = (WorkingContext)workingcontext;
            // The return value is discarded. The call only forces the facade to load through the
            // working context.
            HwcnBasicsFacade.GetConfigObject(onlineCore);
            // Get EDD handle
            m_EDDHandle = xDdHandle;
            m_DiagnosisItemIdentifier = diagnosisItemIdentifier;
            this.m_AttributeName = attributeName;
        }

        /// <summary>
        /// Retrieves data from Xdd
        /// </summary>
        /// <returns></returns>
        private object GetAttributeData()
        {
            object ret = null;
            // The error code is stored in a field so the next event can report it. Reads from
            // different threads overwrite each other.
            m_ErrorCode = CEddOMApiWrapper.EDD_GetAttribute(this.m_EDDHandle, "v_" + this.m_AttributeName, ref ret);
            return ret;
        }

        /// <summary>
        /// Reads all variables from the 'DiagParameter'-menu.
        /// </summary>
        /// <returns>A list containing the variable names</returns>
        private List<string> GetDiagAttributes()
        {
            List<string> ret = new List<string>();
            IntPtr root = IntPtr.Zero;
            List<IntPtr> objList = new List<IntPtr>();
            List<IntPtr> attList = new List<IntPtr>();
            CEddOMApiWrapper.EDD_GetEDDRoot(this.m_EDDHandle, ref root);
            CEddlApiWrapper.EDDL_GetObjectList(root, EDDL_ATTRID.MENUS, EDDL_CLASSID.IsMenuList, this.m_EDDHandle, ref objList);
            for (int i = 0; i < objList.Count; i++)
            {
                // Only the first menu with this name is used. If no menu matches, the list is
                // empty and StartReading falls back to a one-shot read.
                if (CEddlApiWrapper.EDDL_GetObjectName(objList[i]).Equals("mnu_lst_DiagParameter"))
                {
                    CEddlApiWrapper.EDDL_GetObjectList(objList[i], EDDL_ATTRID.MENU_ITEMS, EDDL_CLASSID.IsMenuRef, this.m_EDDHandle, ref attList);
                    for (int j = 0; j < attList.Count; j++)
                    {
                        ret.Add(CEddlApiWrapper.EDDL_GetObjectName(attList[j]));
                    }
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Prepares asynchronous reading of attribute changes.
        /// </summary>
        private void CallbackAttributeChanged()
        {
            CalculateAndFireEventFromCyclicCallback();
        }

        /// <summary>
        /// Compares the attribute data with the cached one and fires an event in case they are different or the cache is older than 5 seconds.
        /// This function is always called from a cyclic Eddl callback.
        /// </summary>
        private void CalculateAndFireEventFromCyclicCallback()
        {
            // The value is read even after a stop, but no event fires then.
            object attributeData = MCGenericNodeHelper.Instance.ConvertValue(GetAttributeData(), m_AttributeName);

            // Only fire events when reading was not closed by client
            if (!m_UpdateEnd)
            {
                // Example: if the last event fired 6 seconds ago, deltaT.TotalSeconds is 6, which
                // is more than 5. The event is sent again even though the value is unchanged,
                // which acts as a heartbeat.
                TimeSpan deltaT = DateTime.UtcNow - m_LastUpdateTimestamp;

                if (!Object.Equals(attributeData, m_CachedAttributeValue) || deltaT.TotalSeconds > 5)
                {
                    // Without subscribers, the cache and timestamp are not updated, so the first
                    // subscriber gets an event on the next callback.
                    EventHandler<AcfOnlineAccessEventArgsBase> attributeChanged = AttributeChangedEvent;
                    if (attributeChanged != null)
                    {
                        SdalMCEventArgs eventArgs = null;
                        // A failed read still sends the converted value, together with
                        // UnknownError and the raw EDD code.
                        if (m_ErrorCode >= 0)
                        {
                            eventArgs = new SdalMCEventArgs(m_AttributeName, attributeData,
                                                            MCGenericNodeHelper.Instance.EventCounter, OnlineErrorState.NoError,
                                                            AttributeOrigin.OnlineAccess, 0,
                                                            (Int32)AttributeCharacteristic.SupportingMultipleLanguages +
                                                            (Int32)AttributeCharacteristic.SupportingModuleAttributes +
                                                            (Int32)AttributeCharacteristic.SupportingParameter);
                        }
                        else
                        {
                            eventArgs = new SdalMCEventArgs(m_AttributeName, attributeData,
                                                            MCGenericNodeHelper.Instance.EventCounter, OnlineErrorState.UnknownError,
                                                            AttributeOrigin.OnlineAccess, m_ErrorCode,
                                                            (Int32)AttributeCharacteristic.SupportingMultipleLanguages +
                                                            (Int32)AttributeCharacteristic.SupportingModuleAttributes +
                                                            (Int32)AttributeCharacteristic.SupportingParameter);
                        }
                        attributeChanged(this, eventArgs);
                        // The cache is updated only after the handlers return, so a throwing
                        // handler leaves the cache stale and the event fires again next cycle.
                        m_CachedAttributeValue = attributeData;
                        m_LastUpdateTimestamp = DateTime.UtcNow;
                    }
                }
            }
        }

        private void FireSingleEvent(SdalMCEventArgs args)
        {
            EventHandler<AcfOnlineAccessEventArgsBase> attributeChanged = AttributeChangedEvent;
            if (attributeChanged != null && args != null)
            {
                attributeChanged(this, args);
            }
        }
        #region IDiagnosisItem Members

        /// <summary>
        /// Initializes the diagnostic item.
        /// </summary>
        /// <param name="onlineCore">The online core object.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="workingcontext">The workingcontext.</param>
        void IDiagnosisItem.Init(ICoreObject onlineCore, string attributeName, IWorkingContext workingcontext)
        {
            m_AttributeName = attributeName;
            m_Workingcontext = (WorkingContext)workingcontext;
        }

        /// <summary>
        /// Registers a new cookie with this diagnosis item.
        /// </summary>
        /// <param name="attributeEventHandler">The attribute event handler.</param>
        /// <returns>True if at least one handler is registered</returns>
        bool IDiagnosisItem.AddEventHandler(EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler)
        {
            if (attributeEventHandler != null)
            {
                AttributeChangedEvent += attributeEventHandler;
            }
            // The return value reports whether any handler is registered after the add, not
            // whether this add succeeded.
            return AttributeChangedEvent != null;
        }

        /// <summary>
        /// Unregisters an cookie from this diagnosis item
        /// </summary>
        /// <param name="attributeEventHandler"></param>
        /// <returns>True if clients still depend on this item</returns>
        bool IDiagnosisItem.RemoveEventHandler(EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler)
        {
            if (attributeEventHandler != null)
            {
                AttributeChangedEvent -= attributeEventHandler;
            }
            // Removing a handler that was never added is a no-op. The result still shows whether
            // other clients remain.
            return AttributeChangedEvent != null;
        }

        /// <summary>
        /// Since DiagnosisItems are never reused a deregistration is sufficient.
        /// </summary>
        bool IDiagnosisItem.Dispose()
        {
            // Nothing is released here. EDD reading is stopped only in StopReading.
            return true;
        }

        /// <summary>
        /// Starts reading this diagnosis item
        /// </summary>
        /// <returns>Always true</returns>
        bool IDiagnosisItem.StartReading()
        {
            // set this to null so that we update it - maybe it changed since the last stop reading.
            m_CachedAttributeValue = null;

            // The menu is looked up on every start, which costs EDD calls each time.
            List<String> diagAttributes = GetDiagAttributes();
            // OwnCompareState, or a missing DiagParameter menu, never starts a cyclic read.
            // Instead, one event is fired asynchronously.
            if (diagAttributes.Count > 0 && m_AttributeName != "OwnCompareState")
            {
                // The guard keeps repeated starts from registering a second EDD read order and
                // notification.
                if (!m_IsReading)
                {
                    CEddOMApiWrapper.EDD_StartRead(this.m_EDDHandle, diagAttributes, null, ref this.m_ReadOrderID);
                    // A single retry. If it fails too, nothing is registered and the next start tries
                    // again.
                    if (this.m_ReadOrderID == System.UIntPtr.Zero)
                    {
                        // second try
                        CEddOMApiWrapper.EDD_StartRead(this.m_EDDHandle, diagAttributes, null, ref this.m_ReadOrderID);
                    }

                    if (this.m_ReadOrderID != System.UIntPtr.Zero)
                    {
                        // The notification is tied to the first menu variable only, and StopReading
                        // must unregister that same variable.
                        CEddOMApiWrapper.EDD_RegisterAttributeChangedNotify(CallbackAttributeChanged, this.m_EDDHandle, diagAttributes[0]);
                        m_IsReading = true;
                    }
                }
            }
            else
            {
                // maybe data is not yet initiated. In this case, we evaluate it directly
                if (m_CachedAttributeValue == null)
                {
                    // The cache was cleared above, so a fresh value is always read here.
                    m_CachedAttributeValue = MCGenericNodeHelper.Instance.ConvertValue(GetAttributeData(), m_AttributeName);
                }
                // create new EventArgs and fire event
                SdalMCEventArgs diagEventArgs = new SdalMCEventArgs(m_AttributeName, m_CachedAttributeValue,
                                                                MCGenericNodeHelper.Instance.EventCounter,
                                                                (m_ErrorCode >= 0) ? OnlineErrorState.NoError : OnlineErrorState.UnknownError,
                                                                AttributeOrigin.OnlineAccess, (m_ErrorCode >= 0) ? 0 : m_ErrorCode,
                                                                (Int32)AttributeCharacteristic.SupportingMultipleLanguages +
                                                                (Int32)AttributeCharacteristic.SupportingModuleAttributes +
                                                                (Int32)AttributeCharacteristic.SupportingParameter);

                // The event is fired on a thread-pool thread through BeginInvoke, so a caller that
                // subscribes right after StartReading still receives it.
                FireJustOneUpdateEvent fireEvent = new FireJustOneUpdateEvent(FireSingleEvent);
                // Fire event via a delegate
                fireEvent.BeginInvoke(diagEventArgs, null, null);
            }
            // Clearing this flag lets cyclic callbacks deliver events again after an earlier stop.
            m_UpdateEnd = false;
            return true;
        }

        /// <summary>
        /// Stops this diagnosis item reading - and closes the EDD subscription if no more clients exists
        /// </summary>
        /// <returns>Always true</returns>
        bool IDiagnosisItem.StopReading()
        {
            List<String> diagAttributes = GetDiagAttributes();
            // nobody else is reading
            if (m_IsReading && AttributeChangedEvent == null && m_AttributeName != "OwnCompareState" && diagAttributes.Count > 0)
            {
                // Unregistering uses the same first variable that StartReading registered, which
                // relies on the menu being unchanged between the two calls.
                CEddOMApiWrapper.EDD_UnregisterAttributeChangedNotify(CallbackAttributeChanged, this.m_EDDHandle, diagAttributes[0]);
                CEddOMApiWrapper.EDD_StopRead(this.m_EDDHandle, m_ReadOrderID);
                m_IsReading = false;
                m_CachedAttributeValue = null;
                m_UpdateEnd = true;
            }
            return true;
        }

        /// <summary>
        /// Sets the identifier.
        /// </summary>
        /// <param name="diagnosisItemIdentifier">The diagnosis item identifier.</param>
        void IDiagnosisItem.SetIdentifier(DiagnosisItemIdentifier diagnosisItemIdentifier)
        {
            this.m_DiagnosisItemIdentifier = diagnosisItemIdentifier;
        }

        /// <summary>
        /// Returns the unique (per hardware object) item identifier.
        /// </summary>
        /// <returns>
        /// The identifier.
        /// </returns>
        DiagnosisItemIdentifier IDiagnosisItem.GetIdentifier()
        {
            return this.m_DiagnosisItemIdentifier;
        }

        bool IDiagnosisItem.HasClients()
        {
            return (this.AttributeChangedEvent != null);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the hwcn basics facade.
        /// </summary>
        /// <value>
        /// The hwcn basics facade.
        /// </value>
        private Siemens.Simatic.HwConfiguration.Basics.Basics.IHwcnBasicsFacade HwcnBasicsFacade
        {
            get
            {
                // The facade is loaded on first access and cached. It stays null while there is no
                // working context.
                if (null == m_HwcnBasicsFacade && m_Workingcontext != null)
                {
                    m_HwcnBasicsFacade = (IHwcnBasicsFacade)m_Workingcontext.DlcManager.Load("Siemens.Simatic.HwConfiguration.Basics.Basics.HwcnBasicsFacade");
                }
                return m_HwcnBasicsFacade;
            }
        }
        #endregion

        #region Diagnostic item identifier
        private Siemens.Simatic.HwConfiguration.Basics.Basics.IHwcnBasicsFacade m_HwcnBasicsFacade;
        private DiagnosisItemIdentifier m_DiagnosisItemIdentifier;
        private Int32 m_ErrorCode;

        #endregion
    }
}
