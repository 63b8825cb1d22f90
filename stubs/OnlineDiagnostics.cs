// Stand-in for the host application's online diagnostics API, through which the host calls
// the add-on's node and reads its cookies and events.
using System;
using Siemens.Automation.ObjectFrame;
using Siemens.Simatic.HwConfiguration.Diagnostic.Online;

namespace Siemens.Simatic.HwConfiguration.Diagnostic.Online
{
    public interface IOnlineAccessCookie
    {
        CookieStatus CookieStatus { get; }
        string AttributeName { get; }
    }

    public abstract class AcfOnlineAccessEventArgsBase : EventArgs
    {
        protected AcfOnlineAccessEventArgsBase(string attributeName, object value, int eventCounter, OnlineErrorState errorState,
                                               AttributeOrigin origin, int errorCode, int characteristics)
        {
            AttributeName = attributeName;
            Value = value;
            EventCounter = eventCounter;
            ErrorState = errorState;
            Origin = origin;
            ErrorCode = errorCode;
            Characteristics = characteristics;
        }

        public string AttributeName { get; }
        public object Value { get; }
        public int EventCounter { get; }
        public OnlineErrorState ErrorState { get; }
        public AttributeOrigin Origin { get; }
        public int ErrorCode { get; }
        public int Characteristics { get; }
    }

    public class OnlineAccessResult
    {
        public OnlineErrorState ResultCode { get; set; }
    }

    public enum OnlineErrorState
    {
        NoError,
        UnknownError
    }

    public enum CookieStatus
    {
        OpenedReadOnly,
        OpenFailed
    }

    public enum AttributeOrigin
    {
        OnlineAccess
    }

    [Flags]
    public enum AttributeCharacteristic
    {
        SupportingMultipleLanguages = 1,
        SupportingModuleAttributes = 2,
        SupportingParameter = 4
    }
}

namespace Siemens.Simatic.SystemDiagnosis.Host.Classic
{
    public interface IBasicSdalExtension
    {
        void AsyncGetAttribute(ICoreObject onlineCore, string attributeName, EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler);
        void BeginSequence(ICoreObject onlineCore, string attributeName);
        void EndSequence(ICoreObject onlineCore, string attributeName);
        OnlineAccessResult GetAttribute(ICoreObject onlineCore, string attributeName, out object value);
        bool SupportsAttribute(ICoreObject onlineCore, string attributeName);
    }

    public interface ISdalExtension
    {
        IOnlineAccessCookie GetNewCookie(ICoreObject onlineCore, string attributeName, EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler);
        void StartGetAttribute(IOnlineAccessCookie cookie);
        void EndGetAttribute(IOnlineAccessCookie cookie);
    }
}
