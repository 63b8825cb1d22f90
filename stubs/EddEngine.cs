// Stand-in for the EDD engine and the drive behind it: a drive's EDD instance holds the drive's
// variables and menus; the engine's wrappers read them, keep read orders and change
// notifications, and RunReadCycle runs one read cycle of the engine. ObjectBinder binds a
// project object to a drive's EDD instance.
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Edd.Base.EddlInterface;
using Siemens.Automation.Edd.Base.EddOMApiWrapper;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.Edd.Base.EddOMApiWrapper
{
    /// <summary>A drive's EDD instance.</summary>
    public class EddInstance
    {
        private static readonly Dictionary<uint, EddInstance> s_Instances = new Dictionary<uint, EddInstance>();
        private static readonly List<object> s_Objects = new List<object>();
        internal readonly Dictionary<UIntPtr, List<string>> ReadOrders = new Dictionary<UIntPtr, List<string>>();
        internal readonly List<KeyValuePair<string, Action>> Notifications = new List<KeyValuePair<string, Action>>();
        internal uint LastReadOrder;

        public EddInstance()
        {
            lock (s_Instances)
            {
                Handle = (uint)s_Instances.Count + 1;
                s_Instances[Handle] = this;
            }
        }

        public uint Handle { get; }

        /// <summary>The drive's variables by name ("v_" + attribute name).</summary>
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();

        public List<EddMenu> Menus { get; } = new List<EddMenu>();

        /// <summary>Calls every change notification registered on a variable of an active read order.</summary>
        public void RunReadCycle()
        {
            List<Action> due;
            lock (this)
            {
                HashSet<string> read = new HashSet<string>(ReadOrders.Values.SelectMany(variables => variables));
                due = Notifications.Where(notification => read.Contains(notification.Key)).Select(notification => notification.Value).ToList();
            }
            due.ForEach(notify => notify());
        }

        internal static EddInstance Find(uint handle)
        {
            lock (s_Instances)
            {
                EddInstance found;
                return s_Instances.TryGetValue(handle, out found) ? found : null;
            }
        }

        /// <summary>The pointer under which the engine hands out an EDD object.</summary>
        internal static IntPtr ToPointer(object eddObject)
        {
            lock (s_Objects)
            {
                int index = s_Objects.IndexOf(eddObject);
                if (index < 0)
                {
                    s_Objects.Add(eddObject);
                    index = s_Objects.Count - 1;
                }
                return new IntPtr(index + 1);
            }
        }

        internal static object FromPointer(IntPtr pointer)
        {
            lock (s_Objects)
            {
                int index = pointer.ToInt32() - 1;
                return index >= 0 && index < s_Objects.Count ? s_Objects[index] : null;
            }
        }
    }

    /// <summary>A menu list of a drive's EDD, with the names of its menu references.</summary>
    public class EddMenu
    {
        public EddMenu(string name, params string[] items)
        {
            Name = name;
            Items = items.ToList();
        }

        public string Name { get; }
        public List<string> Items { get; }
    }

    public static class CEddOMApiWrapper
    {
        private const int UnknownHandle = -1;
        private const int NotFound = -2;

        public static int EDD_GetAttribute(uint handle, string name, ref object value)
        {
            EddInstance drive = EddInstance.Find(handle);
            if (drive == null)
            {
                return UnknownHandle;
            }
            lock (drive)
            {
                object read;
                if (!drive.Variables.TryGetValue(name, out read))
                {
                    return NotFound;
                }
                value = read;
                return 0;
            }
        }

        public static int EDD_GetEDDRoot(uint handle, ref IntPtr root)
        {
            EddInstance drive = EddInstance.Find(handle);
            if (drive == null)
            {
                return UnknownHandle;
            }
            root = EddInstance.ToPointer(drive);
            return 0;
        }

        /// <summary>Records a read order for <paramref name="variables"/> under a new id, or gives id zero when the drive lacks one of them.</summary>
        public static int EDD_StartRead(uint handle, List<string> variables, object userData, ref UIntPtr readOrderId)
        {
            EddInstance drive = EddInstance.Find(handle);
            if (drive == null)
            {
                return UnknownHandle;
            }
            lock (drive)
            {
                if (!variables.All(drive.Variables.ContainsKey))
                {
                    readOrderId = UIntPtr.Zero;
                    return NotFound;
                }
                readOrderId = new UIntPtr(++drive.LastReadOrder);
                drive.ReadOrders[readOrderId] = variables.ToList();
                return 0;
            }
        }

        public static int EDD_StopRead(uint handle, UIntPtr readOrderId)
        {
            EddInstance drive = EddInstance.Find(handle);
            if (drive == null)
            {
                return UnknownHandle;
            }
            lock (drive)
            {
                return drive.ReadOrders.Remove(readOrderId) ? 0 : NotFound;
            }
        }

        public static int EDD_RegisterAttributeChangedNotify(Action notify, uint handle, string variable)
        {
            EddInstance drive = EddInstance.Find(handle);
            if (drive == null)
            {
                return UnknownHandle;
            }
            lock (drive)
            {
                drive.Notifications.Add(new KeyValuePair<string, Action>(variable, notify));
                return 0;
            }
        }

        /// <summary>Removes the notification on <paramref name="variable"/> whose delegate equals <paramref name="notify"/>.</summary>
        public static int EDD_UnregisterAttributeChangedNotify(Action notify, uint handle, string variable)
        {
            EddInstance drive = EddInstance.Find(handle);
            if (drive == null)
            {
                return UnknownHandle;
            }
            lock (drive)
            {
                int index = drive.Notifications.FindIndex(notification => notification.Key == variable && notification.Value.Equals(notify));
                if (index < 0)
                {
                    return NotFound;
                }
                drive.Notifications.RemoveAt(index);
                return 0;
            }
        }
    }
}

namespace Siemens.Automation.Edd.Base.EddlInterface
{
    public enum EDDL_ATTRID
    {
        MENUS,
        MENU_ITEMS
    }

    public enum EDDL_CLASSID
    {
        IsMenuList,
        IsMenuRef
    }
}

namespace Siemens.Automation.Edd.Base.EddlApiWrapper
{
    public static class CEddlApiWrapper
    {
        /// <summary>The objects of that class under that attribute of an object: the root's menus, a menu's items.</summary>
        public static int EDDL_GetObjectList(IntPtr eddObject, EDDL_ATTRID attribute, EDDL_CLASSID classId, uint handle, ref List<IntPtr> objects)
        {
            object parent = EddInstance.FromPointer(eddObject);
            IEnumerable<object> children = Enumerable.Empty<object>();
            if (attribute == EDDL_ATTRID.MENUS && classId == EDDL_CLASSID.IsMenuList && parent is EddInstance drive && drive.Handle == handle)
            {
                children = drive.Menus;
            }
            else if (attribute == EDDL_ATTRID.MENU_ITEMS && classId == EDDL_CLASSID.IsMenuRef && parent is EddMenu menu)
            {
                children = menu.Items;
            }
            objects = children.Select(EddInstance.ToPointer).ToList();
            return 0;
        }

        public static string EDDL_GetObjectName(IntPtr eddObject)
        {
            object found = EddInstance.FromPointer(eddObject);
            return (found as EddMenu)?.Name ?? (string)found;
        }
    }
}

namespace Siemens.Automation.Edd.PE.ObjectAdapter.Core
{
    public class ObjectBinder
    {
        private readonly Dictionary<ICoreObject, EddInstance> m_Bound = new Dictionary<ICoreObject, EddInstance>();

        public static ObjectBinder Instance { get; } = new ObjectBinder();

        public void Bind(ICoreObject coreObject, EddInstance drive)
        {
            lock (m_Bound)
            {
                m_Bound[coreObject] = drive;
            }
        }

        /// <summary>The handle of the EDD instance bound to that object, 0 for none.</summary>
        public uint GetEddOmHandle(ICoreObject coreObject)
        {
            lock (m_Bound)
            {
                EddInstance drive;
                return m_Bound.TryGetValue(coreObject, out drive) ? drive.Handle : 0;
            }
        }
    }
}
