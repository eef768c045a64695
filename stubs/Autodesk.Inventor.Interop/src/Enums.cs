// Stand-in for the CAD host's interop assembly: enumerations, members as the callers in parts 014 and 010 name them.
namespace Inventor
{
    /// <summary>
    /// Here the members count up from zero (BrowserNodeDisplayStateEnum from 1), and several
    /// enumerations hold only a few of the host's members, so the numbers do not match Inventor's
    /// own values.
    /// </summary>
    public enum BrowserNodeDisplayStateEnum { kDefaultDisplayState = 1, kLocked, kSickDisplayState }
    public enum CurveTypeEnum { kUnknownCurve, kLineCurve, kLineSegmentCurve, kCircleCurve, kCircularArcCurve, kEllipseFullCurve, kEllipticalArcCurve, kEllipseHalfCurve, kHelixCurve, kHelixCurve2d, kHelixCurveApprox, kNurbsCurve, kNurbsCurve2d, kCubicSplineCurve, kPolylineCurve }
    public enum WorkPointDefinitionEnum { kCentroidWorkPoint, kCurveAndEntityWorkPoint, kLineAndFaceWorkPoint, kMidPointWorkPoint, kPointWorkPoint, kThreePlanesWorkPoint, kTorusCenterPointWorkPoint, kSphereCenterPointWorkPoint, kTwoLinesWorkPoint, kFixedWorkPoint }
    public enum SurfaceTypeEnum { kPlaneSurface, kSphereSurface, kTorusSurface }
    public enum ValueTypeEnum { kStringType, kSafeArrayOfByteType }
    public enum InferredTypeEnum { kNoInference }
    public enum ObjectTypeEnum { kMateiMateDefinitionObject, kAngleiMateDefinitionObject, kCompositeiMateDefinitionObject }
    public enum UnitsTypeEnum { kDefaultDisplayLengthUnits, kMillimeterLengthUnits, kCentimeterLengthUnits, kKilometerLengthUnits, kMicrometerLengthUnits, kInchLengthUnits, kFootLengthUnits, kMileLengthUnits, kNauticalMileLengthUnits, kRadianAngleUnits, kDegreeAngleUnits, kGradianAngleUnits, kBooleanUnits, kTextUnits, kUnitlessUnits, kKilogramMassUnits, kLbMassMassUnits }
    public enum DocumentTypeEnum { kPartDocumentObject, kAssemblyDocumentObject }
    public enum AngleConstraintSolutionTypeEnum { kReferenceVectorSolution }
    public enum LightTypeEnum { kPointLight }
    public enum LightDefinitionTypeEnum { kViewLightDefinition }
    public enum ShadowDirectionEnum { kShadowDirectionTopRight }
    public enum AssetValueTypeEnum { kAssetValueTypeColor, kAssetValueTypeTexture, kAssetValueTypeString, kAssetValueTypeFilename }
    public enum AssetTextureTypeEnum { kAssetTextureTypeMaterialMap }
}
