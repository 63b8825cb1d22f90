// Does the host application's part: builds a device tree bound to a stand-in drive, loads the
// add-on's node by its type name, hands it the working context and runs each job once.
using System;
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

internal static class Program
{
    private static int Main()
    {
        // The cast through int turns the model's Elements value (1 in the model enum) into the
        // RelationId that Link stores, so device, rack and control unit are chained device to rack
        // to control unit under that one relation.
        RelationId elements = (RelationId)(int)MainNonProgrammableTargetData.Elements;
        ProjectObject device = new ProjectObject("Sinamics.Device");
        ProjectObject rack = new ProjectObject("Sinamics.Rack");
        ProjectObject controlUnit = new ProjectObject("Sinamics.CU");
        device.Link(elements, rack);
        rack.Link(elements, controlUnit);

        // Each new EddInstance takes the next handle (count of instances plus one), so this first
        // drive gets handle 1.
        EddInstance drive = new EddInstance();
        // Variable names are "v_" plus the attribute name; the values keep the types given here
        // (byte, ushort, double) until something such as MCGenericNodeHelper.ConvertValue turns
        // the two state attributes into Int32.
        drive.Variables["v_OwnCompareState"] = (byte)1;
        drive.Variables["v_DiagComponentStateDetail"] = (ushort)0;
        drive.Variables["v_ActualSpeed"] = 1450.5;
        drive.Menus.Add(new EddMenu("mnu_lst_DiagParameter", "v_DiagComponentStateDetail", "v_OwnCompareState"));
        // Only the control unit is bound, so GetEddOmHandle gives 0 for the device and the rack.
        ObjectBinder.Instance.Bind(controlUnit, drive);

        WorkingContext context = new WorkingContext();
        // Load searches the already loaded assemblies for this full type name and throws
        // TypeLoadException when none holds it; the cast throws if the created object does not
        // derive from MCGenericNodeBasic.
        MCGenericNodeBasic node = (MCGenericNodeBasic)context.DlcManager.Load(
            "Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon.MCGenericNodeDlcSinamicsG");
        // The host hands over the context after loading, so it is set here before any extension
        // call.
        node.WorkingContext = context;
        IBasicSdalExtension basic = (IBasicSdalExtension)node;
        ISdalExtension sdal = (ISdalExtension)node;

        // NoSuchAttribute has no "v_" variable on the drive, so it shows the unsupported case next
        // to the two that exist.
        foreach (string name in new[] { "OwnCompareState", "ActualSpeed", "NoSuchAttribute" })
        {
            Console.WriteLine("SupportsAttribute({0}): {1}", name, basic.SupportsAttribute(controlUnit, name));
        }
        foreach (string name in new[] { "OwnCompareState", "NoSuchAttribute" })
        {
            object value;
            OnlineAccessResult result = basic.GetAttribute(controlUnit, name, out value);
            // An out value of null prints as "null".
            Console.WriteLine("GetAttribute({0}): {1}, {2}", name, value ?? "null", result.ResultCode);
        }
        basic.AsyncGetAttribute(controlUnit, "DiagComponentStateDetail", (sender, e) => Print("AsyncGetAttribute", e));
        basic.BeginSequence(controlUnit, "OwnCompareState");
        basic.EndSequence(controlUnit, "OwnCompareState");
        Console.WriteLine("BeginSequence and EndSequence: accepted");

        int cyclicEvents = 0;
        // The cookie is asked on the device, which has no bound drive itself and reaches the
        // control unit only through its Elements links.
        IOnlineAccessCookie cyclic = sdal.GetNewCookie(device, "DiagComponentStateDetail", (sender, e) =>
        {
            cyclicEvents++;
            Print("cyclic event", e);
        });
        Console.WriteLine("GetNewCookie(device, DiagComponentStateDetail): {0}", cyclic.CookieStatus);
        sdal.StartGetAttribute(cyclic);
        // RunReadCycle calls the matching notifications on this thread, and it calls them whether
        // or not a value changed; the second cycle after setting 3 shows the new value.
        drive.RunReadCycle();
        drive.Variables["v_DiagComponentStateDetail"] = (ushort)3;
        drive.RunReadCycle();

        // Kept so the one-shot handler can report whether it runs on a thread other than this one.
        int mainThread = Thread.CurrentThread.ManagedThreadId;
        using (ManualResetEvent arrived = new ManualResetEvent(false))
        {
            IOnlineAccessCookie once = sdal.GetNewCookie(device, "OwnCompareState", (sender, e) =>
            {
                Print("one-shot event", e);
                Console.WriteLine("  on another thread: {0}", Thread.CurrentThread.ManagedThreadId != mainThread);
                arrived.Set();
            });
            sdal.StartGetAttribute(once);
            // Waits at most 10 s for the handler to Set the event; on a timeout the program exits
            // with code 1.
            if (!arrived.WaitOne(TimeSpan.FromSeconds(10)))
            {
                Console.WriteLine("one-shot event: none within 10 s");
                return 1;
            }
            sdal.EndGetAttribute(once);
        }
        sdal.EndGetAttribute(cyclic);
        drive.Variables["v_DiagComponentStateDetail"] = (ushort)4;
        // cyclicEvents minus before counts only the events from the read cycle after
        // EndGetAttribute, with the value changed to 4.
        int before = cyclicEvents;
        drive.RunReadCycle();
        Console.WriteLine("EndGetAttribute for both cookies; a changed value's read cycle gave {0} events", cyclicEvents - before);
        return 0;
    }

    private static void Print(string what, AcfOnlineAccessEventArgsBase e)
    {
        Console.WriteLine("{0}: {1} = {2}, {3}, code {4}, event {5}", what, e.AttributeName, e.Value ?? "null", e.ErrorState, e.ErrorCode, e.EventCounter);
    }
}
