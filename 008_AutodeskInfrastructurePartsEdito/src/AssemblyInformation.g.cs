namespace Autodesk.InfrastructurePartsEditor
{
    public class AssemblyInformation
    {
        public const string BuildTag = "";
        public const string Comments = "";
        public const string CompanyName = "Autodesk, Inc.";
        public const string ProductName = "Autodesk Infrastructure Parts Editor";
        public const string ProductVersion = "27.0.0.0";
        public const string LegalTrademarks = "";
        public const string CopyrightNotice = "Copyright (C) 2026 by Autodesk, Inc.";
        public const string FileDescription = "Component of Autodesk Infrastructure Parts Editor";
        public const string FileVersion = "27.0.0.0";
    }
}
