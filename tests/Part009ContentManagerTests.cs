/*
 * Exercises ContentManager's catalog round trip: check-in to a model's content folder or to a
 * plain library folder, listing of domains and catalogs, check-out into new draft and template
 * folders, item deletion, and repeated check-ins. The constructor prepares two Elbow family
 * drafts, a template folder and a temporary index listing both families. xUnit builds a new
 * instance for every test, so each test starts from freshly written drafts and a new index file.
 * Repeated check-ins into one library show how the two trailing flags affect families that already
 * exist and families the new index no longer lists.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Infrastructure.ContentTools;
using Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the "Part009" collection, so xUnit runs these tests one after another with the other
    /// tests in that collection.
    /// </summary>
    [Collection("Part009")]
    public class Part009ContentManagerTests
    {
        /// <summary>
        /// The leading slash is trimmed by At, so the same Uri can be placed below any root folder
        /// and also compared with the Uri that listing returns.
        /// </summary>
        const string CatalogUri = "/Parts/Pipe/Pipes.ACCat";
        string drafts, templates, tmpIndex;
        /// <summary>
        /// Despite its name, tee is a second Elbow-class family ("Elbow B") that has no template.
        /// </summary>
        JSONPartFamily elbow, tee;

        // Drafts of catalog "Pipes": two Elbow families (one naming template ABcde), and a temporary index listing both.
        public Part009ContentManagerTests()
        {
            Part009Tests.LoadSchema(out var dir);
            drafts = Path.Combine(dir, "Pipes"); templates = Path.Combine(dir, "Templates");
            // Template "ABcde" lives in the folder AB/cde, the first two characters then the rest,
            // and the check-ins and check-outs below are expected to copy exactly that folder.
            Directory.CreateDirectory(Path.Combine(templates, "AB", "cde"));
            File.WriteAllText(Path.Combine(templates, "AB", "cde", "param.xml"), "<ArrayOfScript />");
            elbow = Family("Elbow A", "ABcde"); tee = Family("Elbow B", null);
            tmpIndex = Index(dir, elbow, tee);
        }

        JSONPartFamily Family(string name, string template)
        {
            var f = new JSONPartFamily("Elbow") { PartFamilyId = Guid.NewGuid(), PartFamilyGlobalName = name };
            // Only a family that names a template gets the IptParametric engine, so one family
            // depends on the template folder and the other does not.
            if (template != null) { f.GeometryParamEngine = "IptParametric"; f.GeometryParamTemplate = template; }
            // The draft is written below drafts at the family's own Uri, the same relative path
            // that check-in and check-out use for that family.
            f.WriteToFile(Path.Combine(drafts, f.Uri.TrimStart('/')));
            return f;
        }

        /// <summary>
        /// The index file gets a new GUID name on every call, so each call writes a separate index.
        /// Entries are added in argument order, and FilePath is read after WriteToFile has saved
        /// the index.
        /// </summary>
        static string Index(string dir, params JSONPartFamily[] families)
        {
            var index = new CatalogIndex("Pipes") { ContentDomain = "Pipe" };
            foreach (var f in families) index.Add(f.PartFamilyId.ToString(), f.PartFamilyGlobalName, f.ClassName, "Pipe");
            index.WriteToFile(Path.Combine(dir, Guid.NewGuid() + ".ACCat"));
            return index.FilePath;
        }

        static string At(string root, string uri) => Path.Combine(root, uri.TrimStart('/'));

        [Fact]
        public void Part009_ContentManager_CheckInListCheckOutDelete()
        {
            var model = Path.Combine(Part009Tests.NewDir(), "Model.sqlite");
            var content = Path.Combine(Path.GetDirectoryName(model), "Model.files", "unver", "Content");
            Assert.True(ContentManager.CheckInCatalog(tmpIndex, Path.ChangeExtension(model, ".files"), CatalogUri, drafts, templates, false, true));
            var posted = new CatalogIndex(At(content, CatalogUri));
            // The posted index keeps the order of the check-in index: elbow, then tee.
            Assert.Equal(new[] { elbow.PartFamilyId, tee.PartFamilyId }.Select(g => g.ToString()), posted.Contents.Select(c => c.Id));
            Assert.True(File.Exists(At(content, tee.Uri)));
            Assert.True(File.Exists(Path.Combine(content, "Parts", "Templates", "AB", "cde", "param.xml")));

            // The domain list comes from the index's ContentDomain "Pipe".
            Assert.Equal(new[] { "Pipe" }, ContentManager.GetPartContentDomains(model));
            var catalog = ContentManager.GetPartCatalogList(model, "Pipe").Single();
            Assert.Equal("Pipes", catalog.Key);
            Assert.Equal(CatalogUri, catalog.Value);   // the index's Uri below the content folder

            var drafts2 = Part009Tests.NewDir(); var templates2 = Part009Tests.NewDir();
            var index = ContentManager.CheckOutCatalog(model, catalog.Value, drafts2, templates2);
            // Check-out nests the catalog name below the drafts folder, so the index lands at
            // drafts2/Pipes/Parts/Pipe/Pipes.ACCat.
            Assert.Equal(Path.Combine(drafts2, "Pipes", "Parts", "Pipe", "Pipes.ACCat"), index);
            ContentManager.Initialize(); ContentManager.Push(model);   // a catalog Uri is looked up in the known libraries
            Assert.Equal(index, ContentManager.CheckOutCatalog(null, CatalogUri, drafts2, templates2));
            Assert.Equal(2, new CatalogIndex(index).Contents.Count);
            var library = Part009Tests.NewDir();   // a library folder is its own content folder
            Assert.True(ContentManager.CheckInCatalog(tmpIndex, library, CatalogUri, drafts, templates, false, true));
            var fromLibrary = ContentManager.CheckOutCatalog(library, ContentManager.GetPartCatalogList(library, "Pipe").Single().Value, Part009Tests.NewDir(), templates2);
            Assert.Equal(2, new CatalogIndex(fromLibrary).Contents.Count);
            var item = At(Path.Combine(drafts2, "Pipes"), elbow.Uri);
            Assert.Equal("Elbow A", ReadFamily(item).PartFamilyGlobalName);
            Assert.True(File.Exists(Path.Combine(templates2, "AB", "cde", "param.xml")));

            // Only the given item is removed, and the tee family stays in the same drafts folder.
            ContentManager.DeleteFileItem(item, Path.Combine(drafts2, "Pipes"));
            Assert.False(File.Exists(item));
            Assert.True(File.Exists(At(Path.Combine(drafts2, "Pipes"), tee.Uri)));
        }

        static JSONPartFamily ReadFamily(string file) { var f = new JSONPartFamily(); f.ReadFromFile(file); return f; }

        [Fact]
        public void Part009_ContentManager_CheckInAgain_UpgradeAndDeleteObsolete()
        {
            var library = Part009Tests.NewDir();
            Assert.True(ContentManager.CheckInCatalog(tmpIndex, library, CatalogUri, drafts, templates, false, false));
            elbow.PartFamilyGlobalName = "Elbow A2";
            elbow.WriteToFile(At(drafts, elbow.Uri));
            // The new index lists only elbow, whose draft now carries the changed name "Elbow A2".
            var onlyElbow = Index(Path.GetDirectoryName(drafts), elbow);

            // With both flags false, the library keeps the earlier elbow file and also keeps tee,
            // although tee is no longer listed.
            Assert.True(ContentManager.CheckInCatalog(onlyElbow, library, CatalogUri, drafts, templates, false, false));
            Assert.Equal("Elbow A", ReadFamily(At(library, elbow.Uri)).PartFamilyGlobalName);   // kept
            Assert.True(File.Exists(At(library, tee.Uri)));

            // With both flags true, elbow is overwritten, tee's file is removed, and the posted
            // index holds one entry.
            Assert.True(ContentManager.CheckInCatalog(onlyElbow, library, CatalogUri, drafts, templates, true, true));
            Assert.Equal("Elbow A2", ReadFamily(At(library, elbow.Uri)).PartFamilyGlobalName);  // replaced
            Assert.False(File.Exists(At(library, tee.Uri)));                                    // no longer listed
            Assert.Single(new CatalogIndex(At(library, CatalogUri)).Contents);
        }

        // Publishing with "merge": (a) the target's index is read, (b) a copy listing one family is
        // checked in with deleteObsolete, (c) the merged index (here the earlier one, which already
        // lists the copy's family) is written back.
        [Fact]
        public void Part009_ContentManager_CheckInThenMergedIndex_KeepsItsFamilies()
        {
            var library = Part009Tests.NewDir();
            Assert.True(ContentManager.CheckInCatalog(tmpIndex, library, CatalogUri, drafts, templates, false, true));
            var merged = new CatalogIndex(At(library, CatalogUri));
            Assert.True(ContentManager.CheckInCatalog(Index(Path.GetDirectoryName(drafts), elbow), library, CatalogUri, drafts, templates, false, true));
            // Writing the earlier two-family index back over the posted one must leave each listed
            // family with its file still in the library, which the asserts below check.
            merged.WriteToFile(At(library, CatalogUri));
            var listed = new CatalogIndex(At(library, CatalogUri)).Contents;
            Assert.Equal(2, listed.Count);
            Assert.All(listed, c => Assert.True(File.Exists(At(library, c.Uri))));
        }

        [Fact]
        public void Part009_ContentManager_CheckInToUnwritableFolder()
        {
            // A plain file stands where a folder is needed, so no folder can be created below it
            // and check-in must return false.
            var blocker = Path.Combine(Part009Tests.NewDir(), "blocker");
            File.WriteAllText(blocker, "");
            Assert.False(ContentManager.CheckInCatalog(tmpIndex, Path.Combine(blocker, "lib"), CatalogUri, drafts, templates, false, false));
        }
    }
}
