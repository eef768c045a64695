using System.Reflection;
using Autodesk.InfrastructurePartsEditor;

[assembly: AssemblyCompany(AssemblyInformation.CompanyName)]
[assembly: AssemblyProduct(AssemblyInformation.ProductName)]
[assembly: AssemblyCopyright(AssemblyInformation.CopyrightNotice)]
[assembly: AssemblyDescription(AssemblyInformation.FileDescription)]
[assembly: AssemblyVersion(AssemblyInformation.ProductVersion)]
[assembly: AssemblyFileVersion(AssemblyInformation.FileVersion)]
[assembly: AssemblyInformationalVersion(AssemblyInformation.ProductVersion)]
