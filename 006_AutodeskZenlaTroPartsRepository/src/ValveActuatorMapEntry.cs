using System;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// The class ValveActuatorMapEntry is the mapping between valve body and actuator
    /// </summary>
    public class ValveActuatorMapEntry
    {
        /// <summary>
        /// The range is stored as given; nothing checks that ndFrom is not larger than ndTo, and
        /// null diameters are accepted.
        /// </summary>
        public ValveActuatorMapEntry (Guid valveFamilyId, Guid actuatorSizeRecordId,
            NominalDiameter ndFrom, NominalDiameter ndTo) 
        {
            m_valveFamilyId = valveFamilyId;
            m_actuatorSizeRecordId = actuatorSizeRecordId;
            m_ndFrom = ndFrom;
            m_ndTo = ndTo;
        }

        /// <summary>
        /// Valve body family id
        /// </summary>
        public Guid ValveBodyFamilyId {
            get {
                return (m_valveFamilyId);
            }
        }

        /// <summary>
        /// Actuator size record id
        /// </summary>
        public Guid ActuatorSizeRecordId {
            get {
                return (m_actuatorSizeRecordId);
            }
        }

        /// <summary>
        /// Nominal diameter from
        /// </summary>
        public NominalDiameter NdFrom {
            get {
                return (m_ndFrom);
            }
        }

        /// <summary>
        /// Nominal diameter to
        /// </summary>
        public NominalDiameter NdTo {
            get {
                return (m_ndTo);
            }
        }

        /// <summary>
        /// Fields are set only in the constructor, so an entry does not change after creation.
        /// </summary>
        private Guid m_valveFamilyId;
        private Guid m_actuatorSizeRecordId;
        private NominalDiameter m_ndFrom;
        private NominalDiameter m_ndTo; 
    }
}
