namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Error codes of PartRepositoryException; each has an IDS_ErrorStatus_* text in LocalResources.
    /// </summary>
    public enum ErrorStatus
    {
        NoError,
        GeneralError,
        CannotModifyImmutablePart,
        DatabaseNotPartRepository,
        FailedToRemoveProperty,
        HeaderLessThanBranch,
        InvalidDatabaseTemplate,
        InvalidNominalDiameterMapFile,
        InvalidPartPropertyIndex,
        InvalidPartPropertyName,
        InvalidPortPropertyIndex,
        InvalidPortPropertyName,
        InvalidWallThicknessEntryPropertyName,
        MissingRepositoryDescriptor,
        MustBeValveActuator,
        MustBeValveBody,
        NoWallThicknessDefined,
        NoWallThicknessTable,
        PartTypeNotExists,
        PortAlreadyExist,
        PropertyAlreadyDefined,
        PropertyAlreadyDefinedInDerivedClass,
        PropertyDoesNotExist,
        PropertyLengthGtr255,
        ReadOnlySpecification,
        RepositoryDoesNotExist,
        TypesMismatch,
        WrongRepositoryType,
        PartNotExist
    }

    /// <summary>
    /// State of a filter tree node while FilterData splits a condition into port-qualified and
    /// unqualified parts.
    /// </summary>
    internal enum NodeState
    {
        None,
        NotQualfied,
        Qualfied,
        Decomposed
    }

    /// <summary>
    /// Nominal size units. Undefined (the same as None) means "no conversion".
    /// </summary>
    public enum Units
    {
        None,
        Undefined = None,
        Mm,
        Inch
    }

    /// <summary>
    /// Operation codes written by RepositoryOperationSerializer.
    /// </summary>
    public enum OpCodes : short
    {
        OperationOccurred = RepositoryOperationOccurredEventArgs.DatabaseOp
    }

    /// <summary>
    /// Operation codes of RepositoryOperationOccurredEventArgs raised by the repository.
    /// </summary>
    public enum RepositoryOpCodes : short
    {
        DatabaseOperationPassthrough = RepositoryOperationOccurredEventArgs.DatabaseOp
    }

    public delegate void RepositoryOperationOccurredEventHandler(object sender, RepositoryOperationOccurredEventArgs e);

    /// <summary>
    /// Which side of a PartsMerger comparison receives the merged values.
    /// </summary>
    public enum CompareTarget
    {
        Target1,
        Target2
    }

    /// <summary>
    /// A valve sub type: body type and alignment (written "body::::alignment").
    /// </summary>
    public class ValveSubTypeInfo
    {
        public ValveSubTypeInfo(string valveBodyType, string valveAlignment)
        {
            ValveBodyType = valveBodyType;
            ValveAlignment = valveAlignment;
        }

        public string ValveBodyType { get; private set; }
        public string ValveAlignment { get; private set; }
    }
}
