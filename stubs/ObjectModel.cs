// Stand-in for the host application's project object model and its services: project objects
// with a subtype and an id, linked to each other under relations. Only what the add-on calls,
// plus ProjectObject with which the example and tests build their device tree.
using System.Collections.Generic;
using System.Threading;
using Siemens.Automation.Edd.PE.TiaAdapterService.PE.Intf;
using Siemens.Automation.Edd.PE.TiaAdapterService.PE.Intf.AttributeSet;
using Siemens.Automation.ObjectFrame.Meta;

namespace Siemens.Automation.ObjectFrame
{
    public interface ICoreObject
    {
    }

    public interface ICoreObjectCollection
    {
        int Count { get; }
        ICoreObject GetAt(int index);
    }
}

namespace Siemens.Automation.ObjectFrame.Meta
{
    public enum RelationId
    {
    }
}

namespace Siemens.Simatic.HwConfiguration.Model
{
    public enum MainNonProgrammableTargetData
    {
        Elements = 1
    }
}

namespace Siemens.Automation.Edd.PE.TiaAdapterService
{
    using Siemens.Automation.ObjectFrame;

    public class PEServiceFactory
    {
        public static PEServiceFactory Instance { get; } = new PEServiceFactory();

        /// <summary>The service <typeparamref name="T"/> of a project object, or null.</summary>
        public T GetService<T>(ICoreObject coreObject) where T : class
        {
            return coreObject as T;
        }
    }
}

namespace Siemens.Automation.Edd.PE.TiaAdapterService.PE
{
}

namespace Siemens.Automation.Edd.PE.TiaAdapterService.PE.Intf
{
    using Siemens.Automation.ObjectFrame;

    public interface ICoreObjectService
    {
        ICoreObject CoreObject { get; }
        long Id { get; }
        T GetAttributeSet<T>(bool create) where T : class;
        ICoreObjectCollection GetLinkedObjects(RelationId relation);
    }
}

namespace Siemens.Automation.Edd.PE.TiaAdapterService.PE.Intf.AttributeSet
{
    public interface ICoreAttributesService
    {
        string Subtype { get; }
    }
}

namespace Siemens.Automation.DomainServices
{
    using Siemens.Automation.ObjectFrame;

    /// <summary>A project object: its own core object, object service and attribute set.</summary>
    public class ProjectObject : ICoreObject, ICoreObjectService, ICoreAttributesService
    {
        private static long s_LastId;
        private readonly Dictionary<RelationId, CoreObjectCollection> m_Links = new Dictionary<RelationId, CoreObjectCollection>();

        public ProjectObject(string subtype)
        {
            Subtype = subtype;
            Id = Interlocked.Increment(ref s_LastId);
        }

        public string Subtype { get; }
        public long Id { get; }
        public ICoreObject CoreObject => this;

        /// <summary>Links <paramref name="target"/> under <paramref name="relation"/>.</summary>
        public void Link(RelationId relation, ICoreObject target)
        {
            if (!m_Links.ContainsKey(relation))
            {
                m_Links[relation] = new CoreObjectCollection();
            }
            m_Links[relation].Add(target);
        }

        public ICoreObjectCollection GetLinkedObjects(RelationId relation)
        {
            CoreObjectCollection linked;
            return m_Links.TryGetValue(relation, out linked) ? linked : new CoreObjectCollection();
        }

        public T GetAttributeSet<T>(bool create) where T : class
        {
            return this as T;
        }

        private class CoreObjectCollection : List<ICoreObject>, ICoreObjectCollection
        {
            public ICoreObject GetAt(int index) => this[index];
        }
    }
}
