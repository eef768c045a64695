/*
 * Carries a repository error status in an exception and turns that status into a localized
 * message. Either constructor sets the status, with GeneralError as the default, and ErrorCode can
 * change it later. Message looks the status up on every read, so the text always follows the
 * current code. Neither constructor passes a message to the base Exception, so the overridden
 * Message is the only source of the text.
 */
using System;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Exception class that is used to throw exceptions in the
    /// PartsRepository namespace.
    /// </summary>
    public class PartRepositoryException : Exception
    {
        /// <summary>
        /// Error status behind Message; it is read on each Message call, not cached as text.
        /// </summary>
        ErrorStatus m_stat;

        /// <summary>
        /// A bare construction maps to GeneralError, so Message yields the general-error text
        /// rather than the no-error text.
        /// </summary>
        public PartRepositoryException () {
            m_stat = ErrorStatus.GeneralError;
        }

        /// <summary>
        /// Stores stat as given; any ErrorStatus value is accepted, including ones the Message
        /// switch has no case for.
        /// </summary>
        public PartRepositoryException (ErrorStatus stat) {
            m_stat = stat;
        }

        public ErrorStatus ErrorCode {
            get {
                return m_stat;
            }

            // Assigning ErrorCode after construction changes what Message returns on its next
            // read, because the text is looked up from m_stat at that point.
            set {
                m_stat = value;
            }
        }

        /// <summary>
        /// Picks a LocalResources string by matching m_stat in a switch; each case pairs an
        /// ErrorStatus member with the resource whose name ends in the same member name.
        /// </summary>
        public override string Message {
            get {
                // Fallback for any status without a matching case: such a value falls through the
                // switch and returns the no-error text, even from a thrown exception.
                string strError = LocalResources.IDS_ErrorStatus_NoError;

                switch (m_stat) {
                    case ErrorStatus.CannotModifyImmutablePart:
                        strError = LocalResources.IDS_ErrorStatus_CannotModifyImmutablePart;
                        break;
                    case ErrorStatus.DatabaseNotPartRepository:
                        strError = LocalResources.IDS_ErrorStatus_DatabaseNotPartRepository;
                        break;
                    case ErrorStatus.FailedToRemoveProperty:
                        strError = LocalResources.IDS_ErrorStatus_FailedToRemoveProperty;
                        break;
                    // GeneralError is also what the parameterless constructor sets, so new
                    // PartRepositoryException() reports this text.
                    case ErrorStatus.GeneralError:
                        strError = LocalResources.IDS_ErrorStatus_GeneralError;
                        break;
                    case ErrorStatus.HeaderLessThanBranch:
                        strError = LocalResources.IDS_ErrorStatus_HeaderLessThanBranch;
                        break;
                    case ErrorStatus.InvalidDatabaseTemplate:
                        strError = LocalResources.IDS_ErrorStatus_InvalidDatabaseTemplate;
                        break;
                    case ErrorStatus.InvalidNominalDiameterMapFile:
                        strError = LocalResources.IDS_ErrorStatus_InvalidNominalDiameterMapFile;
                        break;
                    case ErrorStatus.InvalidPartPropertyIndex:
                        strError = LocalResources.IDS_ErrorStatus_InvalidPartPropertyIndex;
                        break;
                    case ErrorStatus.InvalidPartPropertyName:
                        strError = LocalResources.IDS_ErrorStatus_InvalidPartPropertyName;
                        break;
                    case ErrorStatus.InvalidPortPropertyIndex:
                        strError = LocalResources.IDS_ErrorStatus_InvalidPortPropertyIndex;
                        break;
                    case ErrorStatus.InvalidPortPropertyName:
                        strError = LocalResources.IDS_ErrorStatus_InvalidPortPropertyName;
                        break;
                    case ErrorStatus.InvalidWallThicknessEntryPropertyName:
                        strError = LocalResources.IDS_ErrorStatus_InvalidWallThicknessEntryPropertyName;
                        break;
                    case ErrorStatus.MissingRepositoryDescriptor:
                        strError = LocalResources.IDS_ErrorStatus_MissingRepositoryDescriptor;
                        break;
                    case ErrorStatus.MustBeValveActuator:
                        strError = LocalResources.IDS_ErrorStatus_MustBeValveActuator;
                        break;
                    case ErrorStatus.MustBeValveBody:
                        strError = LocalResources.IDS_ErrorStatus_MustBeValveBody;
                        break;
                    case ErrorStatus.NoWallThicknessDefined:
                        strError = LocalResources.IDS_ErrorStatus_NoWallThicknessDefined;
                        break;
                    case ErrorStatus.NoWallThicknessTable:
                        strError = LocalResources.IDS_ErrorStatus_NoWallThicknessTable;
                        break;
                    case ErrorStatus.PartTypeNotExists:
                        strError = LocalResources.IDS_ErrorStatus_PartTypeNotExists;
                        break;
                    case ErrorStatus.PortAlreadyExist:
                        strError = LocalResources.IDS_ErrorStatus_PortAlreadyExist;
                        break;
                    case ErrorStatus.PropertyAlreadyDefined:
                        strError = LocalResources.IDS_ErrorStatus_PropertyAlreadyDefined;
                        break;
                    case ErrorStatus.PropertyAlreadyDefinedInDerivedClass:
                        strError = LocalResources.IDS_ErrorStatus_PropertyAlreadyDefinedInDerivedClass;
                        break;
                    case ErrorStatus.PropertyDoesNotExist:
                        strError = LocalResources.IDS_ErrorStatus_PropertyDoesNotExist;
                        break;
                    // A status added to ErrorStatus needs its own case in this switch; without one
                    // it falls back to the no-error text.
                    case ErrorStatus.PropertyLengthGtr255:
                        strError = LocalResources.IDS_ErrorStatus_PropertyLengthGtr255;
                        break;
                    case ErrorStatus.ReadOnlySpecification:
                        strError = LocalResources.IDS_ErrorStatus_ReadOnlySpecification;
                        break;
                    case ErrorStatus.RepositoryDoesNotExist:
                        strError = LocalResources.IDS_ErrorStatus_RepositoryDoesNotExist;
                        break;
                    case ErrorStatus.TypesMismatch:
                        strError = LocalResources.IDS_ErrorStatus_TypesMismatch;
                        break;
                    case ErrorStatus.WrongRepositoryType:
                        strError = LocalResources.IDS_ErrorStatus_WrongRepositoryType;
                        break;
                    // Case order in a switch does not affect which case matches, so PartNotExist
                    // sitting last changes nothing.
                    case ErrorStatus.PartNotExist:
                        strError = LocalResources.IDS_ErrorStatus_PartNotExist;
                        break;
                }
                // Returns the chosen resource string as is; no status code or other detail is
                // appended.
                return (strError);
            }
        }
    }
}
