/*
 * Tests the generic drive diagnostic node through its two host interfaces: direct reads (blocking
 * or with a callback) and a cookie path where clients start and end subscriptions on project
 * objects. Each test builds a new device, rack and control unit chain linked by the Elements
 * relation. It binds the control unit to a drive instance holding three variables and one menu,
 * then loads the node by type name through the working context's loader. Events the node raises go
 * into a blocking queue, so tests can wait for one with a timeout or check that none arrived. Read
 * cycles run only when a test calls RunReadCycle on the drive.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Siemens.Automation.DomainServices;
using Siemens.Automation.Edd.Base.EddOMApiWrapper;
using Siemens.Automation.Edd.PE.ObjectAdapter.Core;
using Siemens.Automation.Edd.PE.ObjectAdapter.CustomAddOn;
using Siemens.Automation.ObjectFrame.Meta;
using Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon;
using Siemens.Simatic.HwConfiguration.Diagnostic.Online;
using Siemens.Simatic.HwConfiguration.Model;
using Siemens.Simatic.SystemDiagnosis.Host.Classic;
using Xunit;

/// <summary>The node as the host loads it, on a device → rack → control unit tree bound to a stand-in drive.</summary>
public class NodeTests
{
    private readonly ProjectObject m_Device = new ProjectObject("Sinamics.Device");
    private readonly ProjectObject m_ControlUnit = new ProjectObject("Sinamics.CU");
    private readonly EddInstance m_Drive = new EddInstance();
    private readonly MCGenericNodeBasic m_Node;
    private readonly IBasicSdalExtension m_Basic;
    private readonly ISdalExtension m_Sdal;
    /// <summary>
    /// Collect fills this queue. NextEvent waits up to 10 s for an item, while Assert.Empty and
    /// Assert.Single only look at what is queued at that moment.
    /// </summary>
    private readonly BlockingCollection<AcfOnlineAccessEventArgsBase> m_Events = new BlockingCollection<AcfOnlineAccessEventArgsBase>();

    public NodeTests()
    {
        // The enum value is cast through int to build a RelationId. The same relation links device
        // to rack and rack to control unit, and GetNewCookie later walks that chain from the
        // device.
        RelationId elements = (RelationId)(int)MainNonProgrammableTargetData.Elements;
        ProjectObject rack = new ProjectObject("Sinamics.Rack");
        m_Device.Link(elements, rack);
        rack.Link(elements, m_ControlUnit);
        // Drive variables carry a "v_" prefix, but the node is asked for names without it. For
        // example, "OwnCompareState" reads v_OwnCompareState and yields 2.
        m_Drive.Variables["v_OwnCompareState"] = (byte)2;
        m_Drive.Variables["v_DiagComponentStateDetail"] = (ushort)5;
        m_Drive.Variables["v_ActualSpeed"] = 1450.5;
        // The menu lists v_DiagComponentStateDetail. In the tests below that attribute gets a
        // lasting read order, while OwnCompareState, which is not in the menu, is read once.
        m_Drive.Menus.Add(new EddMenu("mnu_lst_DiagParameter", "v_DiagComponentStateDetail"));
        // Only the control unit is bound. A device cookie reaches the drive through the rack, and
        // an unbound object of the same type gets an OpenFailed cookie.
        ObjectBinder.Instance.Bind(m_ControlUnit, m_Drive);

        WorkingContext context = new WorkingContext();
        m_Node = (MCGenericNodeBasic)context.DlcManager.Load(
            "Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon.MCGenericNodeDlcSinamicsG");
        m_Node.WorkingContext = context;
        // Both interface fields refer to the same node object, so calls through either one share
        // its state.
        m_Basic = (IBasicSdalExtension)m_Node;
        m_Sdal = (ISdalExtension)m_Node;
    }

    private void Collect(object sender, AcfOnlineAccessEventArgsBase e)
    {
        m_Events.Add(e);
    }

    /// <summary>
    /// Fails the test if no event arrives within 10 seconds, so a missing callback shows up as a
    /// failure instead of a hang.
    /// </summary>
    private AcfOnlineAccessEventArgsBase NextEvent()
    {
        AcfOnlineAccessEventArgsBase next;
        Assert.True(m_Events.TryTake(out next, TimeSpan.FromSeconds(10)), "no event within 10 s");
        return next;
    }

    /// <summary>
    /// The cookie gets Collect as its handler and is started at once. A cyclic attribute sends
    /// nothing until the drive runs a read cycle, while a one-shot attribute sends its event from
    /// the start.
    /// </summary>
    private IOnlineAccessCookie StartCookie(ProjectObject onlineCore, string attributeName)
    {
        IOnlineAccessCookie cookie = m_Sdal.GetNewCookie(onlineCore, attributeName, Collect);
        m_Sdal.StartGetAttribute(cookie);
        return cookie;
    }

    [Fact]
    public void GetAttributeReadsTheDrivesValueAsStateCode()
    {
        object value;
        Assert.Equal(OnlineErrorState.NoError, m_Basic.GetAttribute(m_ControlUnit, "OwnCompareState", out value).ResultCode);
        Assert.Equal<object>(2, value);
    }

    [Fact]
    public void AsyncGetAttributeHandsTheEventToTheHandlerBeforeReturning()
    {
        object sender = null;
        int handlerThread = 0;
        m_Basic.AsyncGetAttribute(m_ControlUnit, "DiagComponentStateDetail", (s, e) =>
        {
            sender = s;
            handlerThread = Thread.CurrentThread.ManagedThreadId;
            Collect(s, e);
        });
        // Matching thread ids show the handler ran on the caller's thread. So the event is already
        // queued when AsyncGetAttribute returns, and Assert.Single does not need to wait.
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, handlerThread);
        Assert.Same(m_Node, sender);
        AcfOnlineAccessEventArgsBase received = Assert.Single(m_Events);
        Assert.Equal<object>(5, received.Value);
        Assert.Equal(OnlineErrorState.NoError, received.ErrorState);
    }

    [Fact]
    public void SupportsAttributeKnowsTheStateAttributesAndAsksTheDriveForOthers()
    {
        // A new, unbound control-unit object still supports OwnCompareState. ActualSpeed is
        // supported and NoSuchAttribute is not, which follows the bound drive's variables.
        Assert.True(m_Basic.SupportsAttribute(new ProjectObject("Sinamics.CU"), "OwnCompareState"));
        Assert.True(m_Basic.SupportsAttribute(m_ControlUnit, "ActualSpeed"));
        Assert.False(m_Basic.SupportsAttribute(m_ControlUnit, "NoSuchAttribute"));
    }

    [Fact]
    public void SequencesCheckTheirArguments()
    {
        m_Basic.BeginSequence(m_ControlUnit, "OwnCompareState");
        m_Basic.EndSequence(m_ControlUnit, "OwnCompareState");
        // A null object or an empty attribute name throws ArgumentException for both BeginSequence
        // and EndSequence. A valid pair passes without error.
        Assert.Throws<ArgumentException>(() => m_Basic.BeginSequence(null, "OwnCompareState"));
        Assert.Throws<ArgumentException>(() => m_Basic.BeginSequence(m_ControlUnit, ""));
        Assert.Throws<ArgumentException>(() => m_Basic.EndSequence(null, "OwnCompareState"));
        Assert.Throws<ArgumentException>(() => m_Basic.EndSequence(m_ControlUnit, ""));
    }

    [Fact]
    public void GetNewCookieResolvesADeviceThroughItsRackToTheControlUnit()
    {
        // The device's Elements chain leads to the bound control unit, so the cookie opens
        // read-only and the first cycle delivers the current value 5.
        IOnlineAccessCookie cookie = StartCookie(m_Device, "DiagComponentStateDetail");
        Assert.Equal(CookieStatus.OpenedReadOnly, cookie.CookieStatus);
        m_Drive.RunReadCycle();
        Assert.Equal<object>(5, NextEvent().Value);
    }

    [Fact]
    public void StartGetAttributeReadsCyclicallyOrOnce()
    {
        StartCookie(m_ControlUnit, "DiagComponentStateDetail");
        m_Drive.RunReadCycle();
        Assert.Equal<object>(5, NextEvent().Value);
        m_Drive.Variables["v_DiagComponentStateDetail"] = (ushort)7;
        m_Drive.RunReadCycle();
        Assert.Equal<object>(7, NextEvent().Value);

        StartCookie(m_ControlUnit, "OwnCompareState");
        // OwnCompareState produces an event without any read cycle. It adds no read order, so the
        // single order left is the one for DiagComponentStateDetail.
        AcfOnlineAccessEventArgsBase once = NextEvent();
        Assert.Equal("OwnCompareState", once.AttributeName);
        Assert.Equal<object>(2, once.Value);
        Assert.Equal(OnlineErrorState.NoError, once.ErrorState);
        Assert.Single(m_Drive.ReadOrders);
    }

    [Fact]
    public void ARefusedReadOrderIsRetriedOnTheNextStart()
    {
        // With the variable gone, starting gives no notification. After the variable is restored,
        // a second start registers exactly one read order and one notification.
        m_Drive.Variables.Remove("v_DiagComponentStateDetail");
        StartCookie(m_ControlUnit, "DiagComponentStateDetail");
        Assert.Empty(m_Drive.Notifications);
        m_Drive.Variables["v_DiagComponentStateDetail"] = (ushort)5;
        StartCookie(m_ControlUnit, "DiagComponentStateDetail");
        Assert.Single(m_Drive.ReadOrders);
        Assert.Single(m_Drive.Notifications);
    }

    [Fact]
    public void EndGetAttributeOfTheLastClientStopsTheReadOrder()
    {
        IOnlineAccessCookie cookie = StartCookie(m_ControlUnit, "DiagComponentStateDetail");
        Assert.Single(m_Drive.ReadOrders);
        // Ending the only cookie removes both the read order and its notification from the drive.
        m_Sdal.EndGetAttribute(cookie);
        Assert.Empty(m_Drive.ReadOrders);
        Assert.Empty(m_Drive.Notifications);
    }

    [Fact]
    public void MissingArgumentsThrowOrAreNotSupported()
    {
        object value;
        // A null object, an empty or null name, or a null handler throws. SupportsAttribute
        // returns false instead of throwing.
        Assert.Throws<ArgumentException>(() => m_Basic.GetAttribute(null, "OwnCompareState", out value));
        Assert.Throws<ArgumentException>(() => m_Basic.GetAttribute(m_ControlUnit, "", out value));
        Assert.Throws<ArgumentException>(() => m_Basic.AsyncGetAttribute(null, "OwnCompareState", Collect));
        Assert.Throws<ArgumentException>(() => m_Basic.AsyncGetAttribute(m_ControlUnit, null, Collect));
        Assert.Throws<ArgumentException>(() => m_Sdal.GetNewCookie(null, "OwnCompareState", Collect));
        Assert.Throws<ArgumentException>(() => m_Sdal.GetNewCookie(m_ControlUnit, "", Collect));
        Assert.Throws<ArgumentException>(() => m_Sdal.GetNewCookie(m_ControlUnit, "OwnCompareState", null));
        Assert.False(m_Basic.SupportsAttribute(null, "OwnCompareState"));
        Assert.False(m_Basic.SupportsAttribute(m_ControlUnit, ""));
    }

    [Fact]
    public void AFailedReadGivesUnknownError()
    {
        object value;
        // An unknown attribute gives UnknownError both as a result code and in the event that
        // AsyncGetAttribute queues.
        Assert.Equal(OnlineErrorState.UnknownError, m_Basic.GetAttribute(m_ControlUnit, "NoSuchAttribute", out value).ResultCode);
        m_Basic.AsyncGetAttribute(m_ControlUnit, "NoSuchAttribute", Collect);
        Assert.Equal(OnlineErrorState.UnknownError, NextEvent().ErrorState);

        StartCookie(m_ControlUnit, "DiagComponentStateDetail");
        m_Drive.RunReadCycle();
        NextEvent();
        // Removing the variable after a successful cycle makes the next cycle deliver an event
        // with UnknownError and a negative ErrorCode, rather than no event.
        m_Drive.Variables.Remove("v_DiagComponentStateDetail");
        m_Drive.RunReadCycle();
        AcfOnlineAccessEventArgsBase cyclic = NextEvent();
        Assert.Equal(OnlineErrorState.UnknownError, cyclic.ErrorState);
        Assert.True(cyclic.ErrorCode < 0);

        // A one-shot read of a missing variable also reports UnknownError with a negative
        // ErrorCode.
        m_Drive.Variables.Remove("v_OwnCompareState");
        StartCookie(m_ControlUnit, "OwnCompareState");
        AcfOnlineAccessEventArgsBase once = NextEvent();
        Assert.Equal(OnlineErrorState.UnknownError, once.ErrorState);
        Assert.True(once.ErrorCode < 0);
    }

    [Fact]
    public void AnObjectWithoutEddInstanceGetsAnOpenFailedCookie()
    {
        Assert.Equal(CookieStatus.OpenFailed, m_Sdal.GetNewCookie(new ProjectObject("Sinamics.CU"), "OwnCompareState", Collect).CookieStatus);
    }

    [Fact]
    public void TwoCookiesShareOneItemSoEndingOneKeepsTheOtherReading()
    {
        IOnlineAccessCookie first = StartCookie(m_ControlUnit, "DiagComponentStateDetail");
        // The device cookie resolves to the same control unit and attribute, so both cookies share
        // one read order. After the first cookie ends, one cycle yields exactly one event, for the
        // remaining cookie.
        StartCookie(m_Device, "DiagComponentStateDetail");
        Assert.Single(m_Drive.ReadOrders);
        m_Sdal.EndGetAttribute(first);
        Assert.Single(m_Drive.ReadOrders);
        m_Drive.RunReadCycle();
        Assert.Equal<object>(5, NextEvent().Value);
        Assert.Empty(m_Events);
    }

    [Fact]
    public void AReadCycleWithAnUnchangedValueFiresNoEvent()
    {
        StartCookie(m_ControlUnit, "DiagComponentStateDetail");
        m_Drive.RunReadCycle();
        NextEvent();
        // The value stays 5, so this cycle adds nothing to the queue. Events follow changes, as 5
        // to 7 shows in the cyclic test.
        m_Drive.RunReadCycle();
        Assert.Empty(m_Events);
    }

    [Fact]
    public void ARestartAfterAnEndDeliversEventsAgain()
    {
        IOnlineAccessCookie cookie = StartCookie(m_ControlUnit, "DiagComponentStateDetail");
        m_Sdal.EndGetAttribute(cookie);
        // The same cookie object is started again after EndGetAttribute, and the next cycle
        // reaches its handler.
        m_Sdal.StartGetAttribute(cookie);
        m_Drive.RunReadCycle();
        Assert.Equal<object>(5, NextEvent().Value);
    }
}
