namespace Autodesk.ZenlaTro.PartsRepository {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings (LocalResources.resx).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocalResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Autodesk.ZenlaTro.PartsRepository.LocalResources", typeof(LocalResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string IDS_SPECSHEETSETTING_DELIMITER {
            get { return ResourceManager.GetString("IDS_SPECSHEETSETTING_DELIMITER", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_NoError {
            get { return ResourceManager.GetString("IDS_ErrorStatus_NoError", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_CannotModifyImmutablePart {
            get { return ResourceManager.GetString("IDS_ErrorStatus_CannotModifyImmutablePart", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_DatabaseNotPartRepository {
            get { return ResourceManager.GetString("IDS_ErrorStatus_DatabaseNotPartRepository", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_FailedToRemoveProperty {
            get { return ResourceManager.GetString("IDS_ErrorStatus_FailedToRemoveProperty", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_GeneralError {
            get { return ResourceManager.GetString("IDS_ErrorStatus_GeneralError", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_HeaderLessThanBranch {
            get { return ResourceManager.GetString("IDS_ErrorStatus_HeaderLessThanBranch", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_InvalidDatabaseTemplate {
            get { return ResourceManager.GetString("IDS_ErrorStatus_InvalidDatabaseTemplate", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_InvalidNominalDiameterMapFile {
            get { return ResourceManager.GetString("IDS_ErrorStatus_InvalidNominalDiameterMapFile", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_InvalidPartPropertyIndex {
            get { return ResourceManager.GetString("IDS_ErrorStatus_InvalidPartPropertyIndex", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_InvalidPartPropertyName {
            get { return ResourceManager.GetString("IDS_ErrorStatus_InvalidPartPropertyName", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_InvalidPortPropertyIndex {
            get { return ResourceManager.GetString("IDS_ErrorStatus_InvalidPortPropertyIndex", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_InvalidPortPropertyName {
            get { return ResourceManager.GetString("IDS_ErrorStatus_InvalidPortPropertyName", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_InvalidWallThicknessEntryPropertyName {
            get { return ResourceManager.GetString("IDS_ErrorStatus_InvalidWallThicknessEntryPropertyName", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_MissingRepositoryDescriptor {
            get { return ResourceManager.GetString("IDS_ErrorStatus_MissingRepositoryDescriptor", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_MustBeValveActuator {
            get { return ResourceManager.GetString("IDS_ErrorStatus_MustBeValveActuator", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_MustBeValveBody {
            get { return ResourceManager.GetString("IDS_ErrorStatus_MustBeValveBody", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_NoWallThicknessDefined {
            get { return ResourceManager.GetString("IDS_ErrorStatus_NoWallThicknessDefined", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_NoWallThicknessTable {
            get { return ResourceManager.GetString("IDS_ErrorStatus_NoWallThicknessTable", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_PartTypeNotExists {
            get { return ResourceManager.GetString("IDS_ErrorStatus_PartTypeNotExists", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_PortAlreadyExist {
            get { return ResourceManager.GetString("IDS_ErrorStatus_PortAlreadyExist", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_PropertyAlreadyDefined {
            get { return ResourceManager.GetString("IDS_ErrorStatus_PropertyAlreadyDefined", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_PropertyAlreadyDefinedInDerivedClass {
            get { return ResourceManager.GetString("IDS_ErrorStatus_PropertyAlreadyDefinedInDerivedClass", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_PropertyDoesNotExist {
            get { return ResourceManager.GetString("IDS_ErrorStatus_PropertyDoesNotExist", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_PropertyLengthGtr255 {
            get { return ResourceManager.GetString("IDS_ErrorStatus_PropertyLengthGtr255", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_ReadOnlySpecification {
            get { return ResourceManager.GetString("IDS_ErrorStatus_ReadOnlySpecification", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_RepositoryDoesNotExist {
            get { return ResourceManager.GetString("IDS_ErrorStatus_RepositoryDoesNotExist", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_TypesMismatch {
            get { return ResourceManager.GetString("IDS_ErrorStatus_TypesMismatch", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_WrongRepositoryType {
            get { return ResourceManager.GetString("IDS_ErrorStatus_WrongRepositoryType", resourceCulture); }
        }
        internal static string IDS_ErrorStatus_PartNotExist {
            get { return ResourceManager.GetString("IDS_ErrorStatus_PartNotExist", resourceCulture); }
        }
    }
}
