using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Text;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;
using Xunit;

namespace Tests
{
    /// <summary>Part 007's start: its settings and the resources its code looks up by name.</summary>
    public class Part007StartTests
    {
        static readonly string Exe = typeof(FilePathUtils).Assembly.Location;

        static void ReadLibraryPaths()
        {
            AppDomain.CurrentDomain.SetData("paths", FilePathUtils.ContentLocalLibraryPath + "|" + FilePathUtils.MyPartsLibraryPath);
        }

        /// <summary>The program's own config (its exe's) gives FilePathUtils the two library folders under the user's documents.</summary>
        [Fact]
        public void StartSettings_LibraryFoldersUnderUsersDocuments()
        {
            var domain = AppDomain.CreateDomain("p007config", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(Exe), ConfigurationFile = Exe + ".config" });
            try
            {
                domain.DoCallBack(ReadLibraryPaths);
                string docs = Environment.ExpandEnvironmentVariables("%USERPROFILE%").Replace('\\', '/') + "/Documents/Autodesk/Infrastructure Parts Editor/";
                Assert.Equal(docs + "Local Library/|" + docs + "My Parts Library/", (string)domain.GetData("paths"));
            }
            finally { AppDomain.Unload(domain); }
        }

        /// <summary>
        /// The theme, the list box styles ExtendedListBox loads by pack URI, the size-validation styles and
        /// the family views and list are compiled under the names WPF looks them up by.
        /// </summary>
        [Fact]
        public void NamedResources_CompiledWhereLookedUp()
        {
            var baml = new Hashtable();
            using (var s = typeof(FilePathUtils).Assembly.GetManifestResourceStream("InfrastructurePartsEditor.g.resources"))
            using (var reader = new ResourceReader(s))
                foreach (DictionaryEntry e in reader)
                    baml[e.Key] = new StreamReader((Stream)e.Value, Encoding.UTF8).ReadToEnd();
            void Has(string name, params string[] keys) => Assert.All(keys, k => Assert.Contains(k, (string)baml[name]));

            Has("themes/generic.baml", "TextSearchBox", "PART_ContentHost", "PART_SearchIconBorder", "PART_SearchOptionBorder", "SearchOption",
                "PART_SpecifySearchType", "SpecifySearchType", "PART_PreviousItem", "ExtendedListBox", "RequiredLabel", "SFFPreview", "listViewExplorerPlainViewDSK");
            Has("extendedtextsearchbox/listboxextendedtheme.baml", "NormalListBox", "CheckListBox", "RadioListBox", "MixedRadioCheckBox");
            Has("src/app.baml", "AssemblySizeValidationCellStyle", "AssemblySizeValidationElementStyle");
            Has("src/mainarea_groupdetailview.baml", "listingDataView", "FamilyTemplates", "TiledFamilyView", "detailedFamilyView");
        }
    }
}
