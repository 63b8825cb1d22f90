using System;

namespace Siemens.MC.Drives.Edd.HwConfiguration.Diagnostics.SDALGenericMCAddon
{
    /// <summary>
    /// The attributes for which diagnosis items are kept apart.
    /// </summary>
    public enum DiagnosisItemAttribute
    {
        None,
        OwnCompareState,
        DiagComponentStateDetail
    }

    /// <summary>
    /// Identifies a diagnosis item by its object and attribute; equal identifiers share one item.
    /// </summary>
    public class DiagnosisItemIdentifier
    {
        #region Fields
        private readonly string m_ObjectId;
        private readonly DiagnosisItemAttribute m_Attribute;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosisItemIdentifier"/> class.
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <param name="attribute">The attribute.</param>
        public DiagnosisItemIdentifier(string objectId, DiagnosisItemAttribute attribute)
        {
            m_ObjectId = objectId;
            m_Attribute = attribute;
        }

        /// <summary>
        /// Determines whether the other identifier names the same object and attribute.
        /// </summary>
        public override bool Equals(object obj)
        {
            DiagnosisItemIdentifier other = obj as DiagnosisItemIdentifier;
            return other != null && String.Equals(m_ObjectId, other.m_ObjectId) && m_Attribute == other.m_Attribute;
        }

        /// <summary>
        /// Returns a hash code over the object id and the attribute.
        /// </summary>
        public override int GetHashCode()
        {
            return ((m_ObjectId == null) ? 0 : m_ObjectId.GetHashCode()) * 31 + (Int32)m_Attribute;
        }
    }
}
