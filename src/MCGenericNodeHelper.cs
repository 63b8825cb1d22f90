using System;
using System.Globalization;
using System.Threading;

namespace Siemens.MC.Drives.Edd.Common
{
    /// <summary>
    /// Helpers shared by the diagnosis nodes and items.
    /// </summary>
    public class MCGenericNodeHelper
    {
        #region Fields
        private static readonly MCGenericNodeHelper m_Instance = new MCGenericNodeHelper();
        private Int32 m_EventCounter;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the single instance.
        /// </summary>
        public static MCGenericNodeHelper Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Gets the next event number; each read gives a new one, from any thread.
        /// </summary>
        public Int32 EventCounter
        {
            get { return Interlocked.Increment(ref m_EventCounter); }
        }
        #endregion

        /// <summary>
        /// Turns a value read from the EDD into the value the host gets: the state attributes become an
        /// Int32 state code, null and any other attribute's value stay as they were read.
        /// </summary>
        /// <param name="value">The value read from the EDD.</param>
        /// <param name="attributeName">The attribute name.</param>
        /// <returns>The converted value.</returns>
        public object ConvertValue(object value, string attributeName)
        {
            if (null != value && (attributeName == "OwnCompareState" || attributeName == "DiagComponentStateDetail"))
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            return value;
        }
    }
}
