using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Simatic.HwConfiguration.Diagnostic.Online;
using Siemens.Automation.ObjectFrame;
using Siemens.MC.Drives.Edd.Common;
using Siemens.Automation.Edd.PE.ObjectAdapter.Core;
using Siemens.Simatic.SystemDiagnosis.Host.Classic;
using Siemens.Automation.Edd.Base.EddOMApiWrapper;
using Siemens.Automation.Edd.Base.EddlApiWrapper;
using Siemens.Automation.Edd.Base.EddlInterface;
using Siemens.Automation.Basics;
using Siemens.Simatic.HwConfiguration.Basics.Basics;
using Siemens.Automation.ObjectFrame.Meta;
using Siemens.Simatic.HwConfiguration.Model;
using Siemens.Automation.DomainServices;
using Siemens.Automation.Edd.PE.TiaAdapterService;
using Siemens.Automation.Edd.PE.TiaAdapterService.PE;
using Siemens.Automation.Edd.PE.TiaAdapterService.PE.Intf;
using Siemens.Automation.Edd.PE.TiaAdapterService.PE.Intf.AttributeSet;

namespace Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon
{
    /// <summary>
    /// Code-Addon for Diagnostics for the Unified service interface for Sinamics.
    /// Provides access to G120 control units EDD fuctions.
    /// </summary>
    #region coverage exclusion
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    #endregion
    internal class MCGenericNodeDlcSinamicsG : MCGenericNodeBasic, ISdalExtension, IBasicSdalExtension
    {
        #region IBasicSdalExtension Members

        /// <summary>
        /// Asynchronously gets the onlineCore attribute value.
        /// </summary>
        /// <param name="onlineCore">The onlineCore.</param>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="attributeEventHandler">The attribute event handler.</param>
        /// <exception cref="System.ArgumentException">
        /// onlineCore is null or empty - onlineCore
        /// or
        /// attributeName is null or empty - attributeName
        /// </exception>
        void IBasicSdalExtension.AsyncGetAttribute(ICoreObject onlineCore, string attributeName, EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler)
        {
            // Rejects a missing core object before any EDD lookup, so no handle is requested for
            // nothing.
            if (null == onlineCore)
            {
                throw new ArgumentException("onlineCore was null reference", "onlineCore");
            }
            if (String.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentException("attributeName was null reference", "attributeName");
            }
            // Get EDD handle
            uint eddOmHandle = ObjectBinder.Instance.GetEddOmHandle(onlineCore);
            // Retrieve data from EDD
            object dataVariant = null;
            // EDD variables carry a "v_" prefix on the attribute name, so "OwnCompareState" is
            // read as "v_OwnCompareState". A negative return marks a failed read and is mapped to
            // UnknownError below.
            int ret = CEddOMApiWrapper.EDD_GetAttribute(eddOmHandle, "v_" + attributeName, ref dataVariant);
            // Conversion runs even when the read failed, so the event still carries whatever the
            // EDD left in dataVariant, possibly null.
            object convertedValue = MCGenericNodeHelper.Instance.ConvertValue(dataVariant, attributeName);
            // create new EventArgs
            SdalMCEventArgs eventArgs = new SdalMCEventArgs(attributeName, convertedValue,
                                                            MCGenericNodeHelper.Instance.EventCounter,
                                                            (ret < 0) ? OnlineErrorState.UnknownError : OnlineErrorState.NoError,
                                                            AttributeOrigin.OnlineAccess, 0,
                                                            (Int32)AttributeCharacteristic.SupportingMultipleLanguages + (Int32)AttributeCharacteristic.SupportingModuleAttributes + (Int32)AttributeCharacteristic.SupportingParameter);

            // Fire event via a delegate
            AsynchGetAttributeUpdateCallback callback = this.AsynchGetAttributeEvent;
            // The callback is invoked synchronously on the calling thread, so the caller's handler
            // runs before this method returns.
            callback(eventArgs, attributeEventHandler);
        }

        /// <summary>
        /// Not supported in this implementation. Signals the start of a sequence used for performing repeated synchronous accesses to the hardware object.
        /// </summary>
        /// <param name="onlineCore">The onlineCore.</param>
        /// <param name="attributeName">The attribute name.</param>
        /// <exception cref="System.ArgumentException">
        /// onlineCore is null or empty - onlineCore
        /// or
        /// attributeName is null or empty - attributeName
        /// </exception>
        void IBasicSdalExtension.BeginSequence(ICoreObject onlineCore, string attributeName)
        {
            // Sequences are not supported, so only the arguments are checked and nothing else
            // happens.
            if (null == onlineCore)
            {
                throw new ArgumentException("onlineCore was null reference", "onlineCore");
            }
            if (String.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentException("attributeName was null reference", "attributeName");
            }
        }

        /// <summary>
        /// Not supported in this implementation. Signals the end of a sequence used for performing repeated synchronous accesses to the hardware object.
        /// </summary>
        /// <param name="onlineCore">The onlineCore.</param>
        /// <param name="attributeName">The attribute name.</param>
        /// <exception cref="System.ArgumentException">
        /// onlineCore is null or empty - onlineCore
        /// or
        /// attributeName is null or empty - attributeName
        /// </exception>
        void IBasicSdalExtension.EndSequence(ICoreObject onlineCore, string attributeName)
        {
            // As in BeginSequence, only the arguments are validated and no state changes.
            if (null == onlineCore)
            {
                throw new ArgumentException("onlineCore was null reference", "onlineCore");
            }
            if (String.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentException("attributeName was null reference", "attributeName");
            }
        }

        /// <summary>
        /// Synchronously gets the attribute value of the online hardware object.
        /// </summary>
        /// <param name="onlineCore">The onlineCore.</param>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="value">The value.</param>
        /// <returns>OnlineAccessResult</returns>
        /// <exception cref="System.ArgumentException">
        /// onlineCore is null or empty - onlineCore
        /// or
        /// attributeName is null or empty - attributeName
        /// </exception>
        OnlineAccessResult IBasicSdalExtension.GetAttribute(ICoreObject onlineCore, string attributeName, out object value)
        {
            if (null == onlineCore)
            {
                throw new ArgumentException("onlineCore was null reference", "onlineCore");
            }
            if (String.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentException("attributeName was null reference", "attributeName");
            }

            // A fresh result starts from its default code and is always overwritten below.
            OnlineAccessResult result = new OnlineAccessResult();

            // Get EDD handle
            uint eddOmHandle = ObjectBinder.Instance.GetEddOmHandle(onlineCore);

            // Retrieve data from EDD
            object dataVariant = null;
            // Any negative return from the EDD counts as a failure. Zero and positive values count
            // as success.
            if (CEddOMApiWrapper.EDD_GetAttribute(eddOmHandle, "v_" + attributeName, ref dataVariant) < 0)
            {
                result.ResultCode = OnlineErrorState.UnknownError;
            }
            else
            {
                result.ResultCode = OnlineErrorState.NoError;
            }

            // The out value is assigned even on failure, so callers must check ResultCode before
            // trusting it.
            value = MCGenericNodeHelper.Instance.ConvertValue(dataVariant, attributeName);
            return result;
        }

        /// <summary>
        /// Determines whether modules support the specified online core object.
        /// </summary>
        /// <param name="onlineCore">The onlineCore.</param>
        /// <param name="attributeName">The attribute name.</param>
        /// <returns>
        /// true if the specified online core supports the attribute; otherwise, false.
        /// </returns>
        bool IBasicSdalExtension.SupportsAttribute(ICoreObject onlineCore, string attributeName)
        {
            // check whether arguments are valid?
            bool result = false;
            // Invalid arguments yield false here instead of throwing as the other members do.
            if (null != onlineCore && !string.IsNullOrEmpty(attributeName))
            {
                switch (attributeName)
                {
                    // These two attributes are accepted without asking the EDD, because
                    // GetNewCookie maps them to dedicated diagnosis item attributes.
                    case "OwnCompareState":
                        result = true;
                        break;
                    case "DiagComponentStateDetail":
                        result = true;
                        break;
                    // Any other name is supported only if the EDD can currently read "v_" plus the
                    // name. This costs one EDD read per query.
                    default:
                        // Get EDD handle
                        uint eddOmHandle = ObjectBinder.Instance.GetEddOmHandle(onlineCore);
                        // Retrieve data from EDD
                        object dataVariant = null;
                        if (CEddOMApiWrapper.EDD_GetAttribute(eddOmHandle, "v_" + attributeName, ref dataVariant) >= 0)
                        {
                            result = true;
                        }
                        break;
                }
            }
            return result;
        }
        #endregion

        #region ISdalExtension Members
        /// <summary>
        /// Retrievs a DiagnosisItem and its multiplexor
        /// If no registered diagnosis item is found, a new one is created
        /// </summary>
        /// <param name="onlineCore">The CoreObject which</param>
        /// <param name="attributeName">Currently G120 supports only 'OwnCompareState'as attributeName</param>
        /// <param name="attributeEventHandler">Callback EventHandler which will be invoked for subscription to DiagItem.AttributeChanged()  </param>
        /// <returns>Intially open cookie</returns>
        /// <exception cref="System.ArgumentException">
        /// onlineCore is null or empty - onlineCore
        /// or
        /// attributeName is null or empty - attributeName
        /// or
        /// attributeEventHandler == null - attributeEventHandler
        /// </exception>
        IOnlineAccessCookie ISdalExtension.GetNewCookie(
                ICoreObject onlineCore,
                string attributeName,
                EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler)
        {
            // All three arguments are required, because the handler is stored on the returned
            // cookie.
            if (null == onlineCore)
            {
                throw new ArgumentException("onlineCore was null reference", "onlineCore");
            }
            if (string.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentException("attributeName was null reference", "attributeName");
            }
            if (null == attributeEventHandler)
            {
                throw new ArgumentException("attributeEventHandler was null reference", "attributeEventHandler");
            }
            ICoreObjectService coreObjectService;
            uint eddOmHandle;
            IDiagnosisItem diagItem;
            CookieStatus cookieStatus = CookieStatus.OpenedReadOnly;
            string objectSubtype = "Unknown";

            coreObjectService = PEServiceFactory.Instance.GetService<ICoreObjectService>(onlineCore);
            ICoreAttributesService tempAttrs = coreObjectService.GetAttributeSet<ICoreAttributesService>(false);
            // Subtype stays null when the attribute set is missing, and then neither branch below
            // matches, so the object passed in is used as is.
            objectSubtype = tempAttrs?.Subtype;

            // A device is narrowed to its first linked rack. If no rack is linked, the device
            // itself is kept.
            if (objectSubtype == "Sinamics.Device")
            {
                ICoreObjectCollection coreObjectCol = coreObjectService.GetLinkedObjects((RelationId)(int)MainNonProgrammableTargetData.Elements);
                for (Int32 i = 0; i < coreObjectCol.Count; i++)
                {
                    ICoreObject coreObject = coreObjectCol.GetAt(i);
                    ICoreObjectService linkedCoreObjectService = PEServiceFactory.Instance.GetService<ICoreObjectService>(coreObject);
                    ICoreAttributesService linkedAttrs = linkedCoreObjectService.GetAttributeSet<ICoreAttributesService>(false);
                    string linkedSubtype = linkedAttrs?.Subtype;
                    if (linkedSubtype == "Sinamics.Rack")
                    {
                        coreObjectService = linkedCoreObjectService;
                        objectSubtype = linkedSubtype;
                        break;
                    }
                }
            }
            // This runs after the device step, so a device resolves through its rack to the
            // control unit in one pass. Without a linked CU, the rack itself is kept.
            if (objectSubtype == "Sinamics.Rack")
            {
                ICoreObjectCollection coreObjectCol = coreObjectService.GetLinkedObjects((RelationId)(int)MainNonProgrammableTargetData.Elements);
                for (Int32 i = 0; i < coreObjectCol.Count; i++)
                {
                    ICoreObject coreObject = coreObjectCol.GetAt(i);
                    ICoreObjectService linkedCoreObjectService = PEServiceFactory.Instance.GetService<ICoreObjectService>(coreObject);
                    ICoreAttributesService linkedAttrs = linkedCoreObjectService.GetAttributeSet<ICoreAttributesService>(false);
                    string linkedSubtype = linkedAttrs?.Subtype;
                    if (linkedSubtype == "Sinamics.CU")
                    {
                        coreObjectService = linkedCoreObjectService;
                        objectSubtype = linkedSubtype;
                        break;
                    }
                }
            }

            // The subtype is reread from whichever object was finally selected.
            tempAttrs = coreObjectService.GetAttributeSet<ICoreAttributesService>(false);
            objectSubtype = tempAttrs?.Subtype;
            // The handle comes from the resolved object, so every read targets the control unit
            // when one was found.
            eddOmHandle = ObjectBinder.Instance.GetEddOmHandle(coreObjectService.CoreObject);

            DiagnosisItemAttribute diagnosisItemAttribute;
            // Unknown attribute names share the None slot, so all of them on one object map to a
            // single identifier and reuse the same diagnosis item.
            switch (attributeName)
            {
                case "OwnCompareState":
                    diagnosisItemAttribute = DiagnosisItemAttribute.OwnCompareState;
                    break;
                case "DiagComponentStateDetail":
                    diagnosisItemAttribute = DiagnosisItemAttribute.DiagComponentStateDetail;
                    break;
                default:
                    diagnosisItemAttribute = DiagnosisItemAttribute.None;
                    break;
            }

            // The key is the resolved object's id plus the attribute kind. Two cookies for the
            // same pair therefore share one diagnosis item.
            DiagnosisItemIdentifier diagnosisItemIdentifier = new DiagnosisItemIdentifier(coreObjectService.Id.ToString(), diagnosisItemAttribute);

            // A cached item is reused. Its EDD handle and attribute name stay as they were when it
            // was created.
            if (DiagnosisItems.ContainsKey(diagnosisItemIdentifier))
            {
                diagItem = DiagnosisItems[diagnosisItemIdentifier];
            }
            else
            {
                // The item is created and registered even when the handle is invalid, so it
                // remains in the dictionary until EndGetAttribute removes it.
                diagItem = new XddDiagItem(eddOmHandle, coreObjectService.CoreObject, attributeName, this.WorkingContext, diagnosisItemIdentifier);
                this.DiagnosisItems.Add(diagnosisItemIdentifier, diagItem);
            }

            // A zero handle still produces a cookie, but one marked OpenFailed.
            if (eddOmHandle <= 0)
            {
                // OCMS is Seldom, invalid handle is convert into cookieStatus open failed
                cookieStatus = CookieStatus.OpenFailed;
            }

            SDALMCOnlineAccessCookie retCookie = new SDALMCOnlineAccessCookie(diagItem, cookieStatus, attributeName);
            // The counter is incremented before use, so DiagKey values start at "1" and are unique
            // for this node instance.
            ++this.CookieCounter;
            retCookie.CookieEventHandler = attributeEventHandler;
            retCookie.DiagKey = this.CookieCounter.ToString();
            return retCookie;
        }

        /// <summary>
        /// Starts the asynchronous diagnosis item read.
        /// </summary>
        /// <param name="cookie">The cookie.</param>
        void ISdalExtension.StartGetAttribute(IOnlineAccessCookie cookie)
        {
            // Cookies of other types are ignored silently.
            if (null != cookie && cookie is SDALMCOnlineAccessCookie)
            {
                ((SDALMCOnlineAccessCookie)cookie).StartRead();
            }
        }

        /// <summary>
        /// Ends the asynchronous reading of a diagnosis item.
        /// </summary>
        /// <param name="cookie">The cookie.</param>
        void ISdalExtension.EndGetAttribute(IOnlineAccessCookie cookie)
        {
            if (null != cookie && cookie is SDALMCOnlineAccessCookie)
            {
                var mcCookie = (SDALMCOnlineAccessCookie)cookie;
                mcCookie.StopRead();
                // The item is dropped from the cache and disposed only after its last event
                // handler is gone. This keeps items shared between cookies alive.
                if (!mcCookie.DiagnosisItem.HasClients())
                {
                    DiagnosisItems.Remove(mcCookie.DiagnosisItem.GetIdentifier());
                    mcCookie.DiagnosisItem.Dispose();
                }

            }
        }
        #endregion
    }
}
