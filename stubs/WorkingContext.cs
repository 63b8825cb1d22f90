// Stand-in for the host application's working context, its loader of code add-ons and its
// hardware configuration facade.
using System;
using System.Linq;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.Basics
{
    public interface IWorkingContext
    {
    }
}

namespace Siemens.Automation.Edd.PE.ObjectAdapter.CustomAddOn
{
    using Siemens.Automation.Basics;
    using Siemens.Automation.BaseHwpeInterface;

    public class WorkingContext : IWorkingContext
    {
        public DlcManager DlcManager { get; } = new DlcManager();
    }
}

namespace Siemens.Automation.BaseHwpeInterface
{
    public class DlcManager
    {
        /// <summary>Creates the class of that full name from the loaded assemblies, public or not.</summary>
        public object Load(string typeName)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(typeName))
                .FirstOrDefault(found => found != null);
            if (type == null)
            {
                throw new TypeLoadException("No loaded assembly holds " + typeName);
            }
            return Activator.CreateInstance(type, nonPublic: true);
        }
    }
}

namespace Siemens.Simatic.HwConfiguration.Basics.Basics
{
    public interface IHwcnBasicsFacade
    {
        object GetConfigObject(ICoreObject coreObject);
    }

    public class HwcnBasicsFacade : IHwcnBasicsFacade
    {
        /// <summary>A project object here is its own configuration object.</summary>
        public object GetConfigObject(ICoreObject coreObject)
        {
            return coreObject;
        }
    }
}
