/*
 * Checkbox dialog for choosing which part families of the current catalog template to publish.
 * DataBinding fills the list from a family collection: it keeps every family for piping-schema
 * (pressure) content, keeps only Assembly-category families otherwise, and pre-checks those
 * already in the template's SelectedFamilyDict. SelectedFamilyList, keyed by family Guid with the
 * family ID as value, is kept in step by the checkbox and Select All/None handlers. Each change
 * ends in UpdateDlg, which enables Next only while something is selected. nextOperation reports
 * whether the user pressed Next, and the window hides instead of closing so the same instance can
 * be reused.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog
{
    /// <summary>
    /// Interaction logic for FamilyIdsSelectorDlg.xaml
    /// </summary>
    public partial class FamilyIdsSelectorDlg : Window
    {
        /// <summary>
        /// Set once in the constructor; it changes both the family filter and the wording of the
        /// count label.
        /// </summary>
        private bool isPressureContent = false;
        List<FamilyIdInfo> listCatFamilyIds = new List<FamilyIdInfo>();
        /// <summary>
        /// Public result, mapping family Guid to family ID for every checked row; its count also
        /// drives the Next button state.
        /// </summary>
        public Dictionary<string, string> SelectedFamilyList = new Dictionary<string, string>();
        private class FamilyIdInfo
        {
            public string FamilyName { get; set; }
            public string FamilyId { get; set; }
            public bool IsSelected { get; set; }
        }

        public FamilyIdsSelectorDlg()
        {
            InitializeComponent();
            InitCatDomain();
        }

        /// <summary>
        /// Only Button_Next_Click sets NextToPost, so calling this before each showing makes any
        /// other way of leaving the dialog read as Cancel.
        /// </summary>
        public void InitNextStatus()
        {
            nextOperation = NextOperation.Cancel;
        }

        private void InitCatDomain()
        {
            string contentDomain = CatalogBuilder.CurrentCatalogTemplate.Template.Schema.ContentDomain;

            if (contentDomain.Equals(HelperUtils.kPipingSchema))
                isPressureContent = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing from the title bar only hides the window, leaving the instance, its list and
            // its selections intact.
            e.Cancel = true; // cancels closing
            this.Visibility = Visibility.Hidden;
        }

        private void Button_Next_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            nextOperation = NextOperation.NextToPost;
        }

        private void Select_None_Click(object sender, RoutedEventArgs e)
        {
            SelectedFamilyList.Clear();
            var familyIdList = FamilyIdsWithCheckbox.ItemsSource as List<FamilyIdInfo>;
            foreach (var member in familyIdList)
            {
                member.IsSelected = false;
            }

            //The above code will not refresh the UI list. . This will forcefully refresh.
            FamilyIdsWithCheckbox.Items.Refresh();

            UpdateDlg();
        }

        private void Select_All_Click(object sender, RoutedEventArgs e)
        {
            foreach (var familyIdInfo in listCatFamilyIds)
            {
                if (!SelectedFamilyList.ContainsKey(familyIdInfo.FamilyId))
                    SelectedFamilyList.Add(familyIdInfo.FamilyId, familyIdInfo.FamilyName);
            }
            var familyIdList = FamilyIdsWithCheckbox.ItemsSource as List<FamilyIdInfo>;
            foreach (var member in familyIdList)
            {
                member.IsSelected = true;
            }

            //The above code will not refresh the UI list. . This will forcefully refresh.
            FamilyIdsWithCheckbox.Items.Refresh();

            UpdateDlg();
        }

        private void BuildFamilyList(Models.FamilyCollection FamilyTemplate)
        {
            foreach (Models.PartFamilyTemplate p in FamilyTemplate)
            {
                // Case-insensitive category test: for non-pressure content a family whose
                // PartCategory is, say, "ASSEMBLY" is kept and any other category is skipped.
                if (!isPressureContent && p.PartCategory.ToLower() != "Assembly".ToLower())
                    continue;

                FamilyIdInfo id = new FamilyIdInfo { FamilyName = p.FamilyID, FamilyId = p.Guid, IsSelected = false };
                // Families already chosen in the template are pre-checked and copied into
                // SelectedFamilyList, so the Next button and the count start in agreement with the
                // checkboxes.
                var SelectedFamilyDict = CatalogBuilder.CurrentCatalogTemplate.Template.SelectedFamilyDict;
                if ((SelectedFamilyDict != null) && SelectedFamilyDict.ContainsKey(id.FamilyId))
                {
                    id.IsSelected = true;
                    SelectedFamilyList.Add(p.Guid, p.FamilyID);
                }
                listCatFamilyIds.Add(id);
            }
        }

        public void DataBinding(Models.FamilyCollection FamilyTemplate)
        {
            // Meant to run once per instance, because BuildFamilyList only appends to
            // listCatFamilyIds and SelectedFamilyList.
            FamilyIdsWithCheckbox.ItemsSource = listCatFamilyIds;
            BuildFamilyList(FamilyTemplate);
            UpdateDlg();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            // The checkbox Tag carries the row's family Guid, which is the key of
            // SelectedFamilyList.
            var familyId = checkbox.Tag as string;
            if (SelectedFamilyList.ContainsKey(familyId))
                SelectedFamilyList.Remove(familyId);
            UpdateDlg();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            var key = checkbox.Tag as string;
            // The family name is looked up in listCatFamilyIds, so a Tag with no matching row adds
            // nothing. The ContainsKey test keeps a repeated Checked event, for example after
            // Select All, from adding the key twice.
            foreach (FamilyIdInfo id in listCatFamilyIds)
            {
                if (id.FamilyId == key)
                {
                    if (!SelectedFamilyList.ContainsKey(key))
                        SelectedFamilyList.Add(key, id.FamilyName);
                    break;
                }
            }
            UpdateDlg();
        }

        private void UpdateDlg()
        {
            int count = SelectedFamilyList.Count();
            // The null checks cover the named controls not yet being assigned when an event fires.
            if(NextForSelectFamilyIds != null)
                NextForSelectFamilyIds.IsEnabled = (count > 0);

            if (SelectedCountStatus != null)
            {
                string typeName = String.Empty;
                if (isPressureContent)
                {
                    // Plural only above one: 0 gives "0 part selected to publish", and 2 gives "2
                    // parts selected to publish".
                    typeName = (count > 1) ? "parts" : "part";
                }
                else
                {
                    typeName = (count > 1) ? "assemblies" : "assembly";
                }
                SelectedCountStatus.Content = $"{count} {typeName} selected to publish";
            }
        }
    }

    public partial class FamilyIdsSelectorDlg : Window
    {
        /// <summary>
        /// Outcome read by the caller: NextToPost after Next, otherwise whatever InitNextStatus or
        /// an earlier showing left.
        /// </summary>
        public NextOperation nextOperation { get; set; }
    }
}
