namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
  /// <summary>
  /// OK must stay zero, and the later members count up from it.
  /// </summary>
  public enum CivilExportStatus
  {
    OK = 0,
    ErrParam,
    ErrPython,
    ErrConverter,
    WarnConverter
  };

  public enum FamilyGeometryType
  {
    eP3DGeometry,
    eCustomerGeometry,
    eCustomerPython
  }

  /// <summary>
  /// The numbers are explicit, so the order of members can change without changing what they mean.
  /// </summary>
  public enum FileSaveStatus
  {
    /// <summary>
    /// Continue
    /// </summary>
      eSave = 0,

    /// <summary>
    /// Doesn't save file, but continue (ie, no exception is thrown)
    /// </summary>
      eNoSave = 1,

    /// <summary>
    /// Cancel everything.
    /// </summary>
      eCancel = 2
  }

  public enum MainAreaType
  {
    eFamilyView = 0,
    eGroupTileView = 1,
    eGroupListView = 2
  };

  public enum PublishIconStyle
  {
    Good,
    Warning,
    Error,
  };

  public enum TemplateSubType
  {
    IsCategory = 0,
    IsPartsContext = 1,
    IsFamily = 2
  };
}
