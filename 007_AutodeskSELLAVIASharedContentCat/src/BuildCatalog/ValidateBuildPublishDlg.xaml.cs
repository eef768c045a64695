/*
 * Drives the last step of catalog building: it validates the chosen families, merges and shows the
 * issues found, and collects where the catalog should be posted, either to InfraWorks models and
 * content folders or to a Civil 3D content folder. The constructor fills the version lists,
 * default folders and model list. BuildReportsBySelectedFamilyList then runs validation, and
 * Display renders the result. Each report, checkbox or model-selection change rechecks one gate
 * before the OK button is enabled: no errors, at least one family, and at least one target. On OK
 * the choices are copied into PSettings, and nextOperation tells the caller what to do next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;
using System.ComponentModel;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog
{
    /// <summary>
    /// Interaction logic for ValidateBuildPublishDlg.xaml
    /// </summary>
    public partial class ValidateBuildPublishDlg : System.Windows.Window
    {
        /// <summary>
        /// Backs NeedShowErrWarningInfo; the info toggle button flips it on each click.
        /// </summary>
        private bool needShowErrWarningInfo;
        private string m_LogFilePath = string.Empty;

        /// <summary>
        /// Stays Cancel unless the Back or OK button ran, so closing the window any other way
        /// reports Cancel to the caller.
        /// </summary>
        public NextOperation nextOperation { get; set; } //Indicte next operation
        /// <summary>
        /// Static, so every instance shares it; the constructor resets it to false before a new
        /// dialog validates anything.
        /// </summary>
        public static bool HasErrors; //check every time has errors by decfault has no error
        public static bool CatalogIsPosted;
        /// <summary>
        /// Receives all posting choices, serves as the window's DataContext, and is shared with the
        /// model list control.
        /// </summary>
        public PostSettings PSettings = new PostSettings();

        public Dictionary<string, string> SelectedFamilyList { get; set; }  //Catalog List

        private List<VersionMapping> IWVerionList = new List<VersionMapping>();  //IW List
        private List<VersionMapping> C3dVerionList = new List<VersionMapping>(); //C3D List 
        /// <summary>
        /// Sum of ResultSummary.FamilyNum over all reports; while it is zero the OK button stays
        /// disabled.
        /// </summary>
        private int familyNum = 0; //Family count
        /// <summary>
        /// Null until BuildReportsBySelectedFamilyList gets a validation result back; Display reads
        /// it.
        /// </summary>
        private Validation reports;
        public CollectionProcessing Processing;

        /// <summary>
        /// A derived flag, not a copy of the InfraWorks checkbox: it is true when the share-content
        /// option is on, or when the model option is on with at least one model selected.
        /// </summary>
        private bool infraworksCheckBox_Checked = false;
        private bool c3dCheckBox_Checked = false;
        private bool checkBoxToShareContent_Checked = false;
        private bool checkBoxToModel_Checked = false;
        private bool IsPressurePipe = false;

        /// <summary>
        /// Content and template folders of the selected Civil 3D version, kept so Button_OK_Click
        /// can tell whether the user changed the location.
        /// </summary>
        private string c3dContentLocation = string.Empty;
        private string c3dTemplateLocation = string.Empty;

        /// <summary>
        /// InitializeComponent must run before any step that touches named controls. Example: a
        /// definition file D:\cat\Pipes.xml gives the label "Report - Pipes", the log
        /// D:\cat\Pipes.ValidationReport.log and the catalog name Pipes, which replaces the folder
        /// text PreSetPostLocation put there.
        /// </summary>
        public ValidateBuildPublishDlg(CollectionProcessing processing, bool isPressurePipe)
        {
            this.Processing = processing;
            this.IsPressurePipe = isPressurePipe;
            InitializeComponent();
            InitNextStatus();
            HideIwForPressurePipe();
            //disable ok button while has errors
            HasErrors = false;
            NeedShowErrWarningInfo = true;
            // OK stays disabled until Display shows a report with no errors.
            EnablePost(false);
            PreSetPostLocation();
            DataBinding();
            ExtraInitialize();
            string folder = System.IO.Path.GetDirectoryName(CurrentCatalogTemplate.CatalogDefinitionFile);
            string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(CurrentCatalogTemplate.CatalogDefinitionFile);
            ReportTB.Content = "Report - " + fileNameWithoutExtension;
            m_LogFilePath = folder + "\\" + fileNameWithoutExtension + ".ValidationReport.log";
            InitCatalogName(fileNameWithoutExtension);
        }

        /// <summary>
        /// The dialog is shown once per pass of the post loop; each showing pushes it on the stack
        /// of top-level windows and its closing pops it again.
        /// </summary>
        public new bool? ShowDialog()
        {
            App.Current.ToplevelWindow.Push(this);
            return base.ShowDialog();
        }

        public void BuildReportsBySelectedFamilyList(Dictionary<string, string> selectedFamilyList)
        {
            SelectedFamilyList = selectedFamilyList;
            PostCatalog post = new PostCatalog();
            reports = post.ValidateCurrentCatalog(Processing, selectedFamilyList);
            // When the result is null, Display is skipped, so the earlier report text and OK
            // button state stay as they were.
            if (reports == null)
            {
                return;  //if cancel buildinvalidatedlg, back to catalogbuilder
            }
            Display();
        }

        private void HideIwForPressurePipe()
        {
            if (IsPressurePipe)
            {  //pressure pipe case, do not support IW                
                // Clearing the derived flag keeps IsPostToInfraworksEnabled false, so
                // Button_OK_Click writes no InfraWorks settings for pressure pipes.
                this.IwStackPanelBlock.Visibility = System.Windows.Visibility.Collapsed;
                infraworksCheckBox_Checked = false;
            }
        }

        void InitCatalogName(string name)
        {
            this.PostCatalogName.Text = name;
        }

        void InitInfoToggleStatus(bool infoStatus)
        {
            this.VisibilityToggle.IsChecked = infoStatus;
        }

        string GetCatalogName()
        {
            return this.PostCatalogName.Text.ToString();
        }

        private void Button_Back_Click(object sender, RoutedEventArgs e)
        {
            // Back and OK both set DialogResult to true, so the caller tells them apart by
            // nextOperation.
            this.DialogResult = true;
            nextOperation = NextOperation.BackToFamilySelector;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Only an enabled target's settings are written; a disabled target leaves its
            // PSettings fields at their earlier values.
            if (IsPostToInfraworksEnabled)
            {
                PSettings.CustomizedCatalogName = GetCatalogName();
                #region post to model
                if (checkBoxToModel_Checked)
                {
                    var currentModel = lv_Model.ModelContainer.SelectedModel;
                    if (currentModel != null)
                    {
                        // ModelName is kept only when the model has a path; a model without a path
                        // posts with a null name.
                        PSettings.ModelName = currentModel.ModelPath == null ? null : currentModel.ModelName;
                        PSettings.ModelPath = currentModel.ModelPath;
                        PSettings.ModelFullPath = currentModel.ModelFullPath;
                    }
                    var loadedModels = lv_Model.ModelContainer.SelectedModels;
                    // The container is rebuilt from the selected models alone, replacing the full
                    // list ExtraInitialize gave it.
                    PSettings.ModelContainer = new IWModelContainer(loadedModels);
                }
                #endregion

                #region content folder 
                if (checkBoxToShareContent_Checked)
                {
                    PSettings.PostToCustomizedContentFolder = true;
                    PSettings.CustomizedContentFolderPath = this.IWLocationForVersion.Text;
                }
                #endregion
            }
            if (IsPostToCivilEnabled)
            {
                this.PSettings.IsPressurePipeForCivil = IsPressurePipe;
                this.PSettings.CivilContentLocation = this.CivilLocation.Text;
                // While the text still equals the selected version's content folder, that
                // version's template folder is used; a folder the user typed or browsed to serves
                // as both content and template location. Example: version folders C and T with
                // text C give template T; text X gives template X.
                if (PSettings.CivilContentLocation == c3dContentLocation) 
                {
                    PSettings.CivilTemplateLocation = c3dTemplateLocation;
                }
                else
                {
                    PSettings.CivilTemplateLocation = PSettings.CivilContentLocation;
                }
            }

            this.DialogResult = true;
            nextOperation = NextOperation.OK;
            this.Close();
        }

        private void Toggle_Button_Info_Collapse(object sender, RoutedEventArgs e)
        {
            // Only the flag flips here; the toggle's own checked state drives the arrow image
            // through separate handlers.
            NeedShowErrWarningInfo = !NeedShowErrWarningInfo;
        }

        public void InitNextStatus()
        {
            nextOperation = NextOperation.Cancel;
        }

        public bool NeedShowErrWarningInfo
        {
            get { return needShowErrWarningInfo; }
            set { needShowErrWarningInfo = value; }
        }

        public void EnablePost(bool enable, bool init = true)
        {
            // Returns quietly if the OK button does not exist yet, which can happen when a
            // checkbox handler fires while InitializeComponent is still loading the XAML.
            if (OkForNextStrep == null)
                return;
            this.OkForNextStrep.IsEnabled = enable;
            // With the default init of true, HasErrors is left alone; with init false, a disabling
            // call sets it, and once it is true this method never clears it.
            if (!init && !HasErrors)
                HasErrors = !enable;
        }

        public void Display()
        {
            // Builds a de-duplicated copy of each report for display; duplicates are merged within
            // a report, never across reports.
            Validation reportToShowOut = new Validation();
            familyNum = 0;
            foreach (ValidationReportDefiniton r1 in reports.Reports)
            {
                ValidationReportDefiniton report = new ValidationReportDefiniton(r1.FileName);
                foreach (ValidationIssue item in r1.Errors)
                {
                    // Contains relies on the issue type's equality, while Find matches on ToString
                    // text. Only the first related family of each duplicate is added to the issue
                    // that was kept. Example: the same error raised for families A and B becomes
                    // one error listing A and B.
                    if (!report.Errors.Contains(item))
                    {
                        report.Errors.Add(item);
                    }
                    else
                    {//if descrip the same, just add family name
                        ValidationIssue existingIssue = report.Errors.Find(ii => ii.ToString().Equals(item.ToString()));
                        var RelatingFamily = item.RelatedFamiles.Count > 0 ? item.RelatedFamiles[0] : string.Empty;
                        if (!existingIssue.RelatedFamiles.Contains(RelatingFamily))
                            existingIssue.RelatedFamiles.Add(RelatingFamily);
                    }
                }

                foreach (ValidationIssue item in r1.Warnings)
                {
                    if (!report.Warnings.Contains(item))
                    {
                        report.Warnings.Add(item);
                    }
                    else
                    {//if descrip the same, just add family name
                        ValidationIssue existingIssue = report.Warnings.Find(ii => ii.ToString().Equals(item.ToString()));
                        if (existingIssue != null)
                        {
                            // Warnings and notes also raise count on the kept issue. Two identical
                            // warnings from A and B give one entry whose count was raised once and
                            // whose families are A and B.
                            existingIssue.count++;
                            var RelatingFamily = item.RelatedFamiles.Count > 0 ? item.RelatedFamiles[0] : string.Empty;
                            if (!existingIssue.RelatedFamiles.Contains(RelatingFamily))
                                existingIssue.RelatedFamiles.Add(RelatingFamily);
                        }
                    }
                }

                foreach (ValidationIssue item in r1.Notes)
                {
                    if (!report.Notes.Contains(item))
                    {
                        report.Notes.Add(item);
                    }
                    else
                    {//if descrip the same, just add family name
                        ValidationIssue existingIssue = report.Notes.Find(ii => ii.ToString().Equals(item.ToString()));
                        if (existingIssue != null)
                        {
                            existingIssue.count++;
                            var RelatingFamily = item.RelatedFamiles.Count > 0 ? item.RelatedFamiles[0] : string.Empty;
                            if (!existingIssue.RelatedFamiles.Contains(RelatingFamily))
                                existingIssue.RelatedFamiles.Add(RelatingFamily);
                        }
                    }
                }

                report.ResultSummary = r1.ResultSummary;
                reportToShowOut.Reports.Add(report);

                // The summary label and icon are rewritten on each pass, so after the loop they
                // show the last report's counts. HasErrors likewise reflects the last report until
                // Output returns.
                InfoStatus info = InfoStatus.Good;
                HasErrors = (report.Errors.Count > 0);
                familyNum += r1.ResultSummary.FamilyNum;
                TopWarnAndError.Content = "Catalog contains " + report.Errors.Count + " error(s) and " + report.Warnings.Count + " warning(s). See more details:";
                if (report.Errors.Count > 0)
                    info = InfoStatus.Error;
                else if (report.Warnings.Count > 0)
                    info = InfoStatus.Warning;
                UpdateInfoStatusIcon(info);
            }

            // A new FlowDocument on each call means a second Display replaces the shown report
            // instead of adding to it.
            ReportFlowDocument = new System.Windows.Documents.FlowDocument();
            ReportRichTB.Document = ReportFlowDocument;
            // Output writes the merged reports to the document and the log file, and its return
            // value becomes the final error flag.
            HasErrors = reportToShowOut.Output(ReportFlowDocument, m_LogFilePath, HasErrors);
            // enable ok button when no error, at least one family is catalog to build
            EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));// can not enable post when all families are unchecked
            // Errors check the info toggle, which also switches its arrow image.
            InitInfoToggleStatus(HasErrors);
        }

        public void DataBinding()
        {
            #region IW settings
            // Each list is assigned as ItemsSource before it is filled. Setting SelectedIndex to 0
            // then picks the first version, which raises SelectionChanged for any attached handler
            // and can replace the default location text.
            this.IWVersionListCombo.ItemsSource = IWVerionList;
            var dic = FilePathUtils.GetInfraworksCustomizedContentFolders();
            foreach (var item in dic)
            {
                VersionMapping ver = new VersionMapping()
                {
                    VersionStr = item.Key, //version
                    LocationStr = item.Value //path
                };
                IWVerionList.Add(ver);
            }
            this.IWVersionListCombo.SelectedIndex = 0;

            // With one folder or none there is no version to choose, so the selector grid is
            // hidden.
            if (dic.Count <= 1)  //hide if nerver install IW
                this.IWVerionGridShow.Visibility = System.Windows.Visibility.Collapsed;
            else
                this.IWVerionGridShow.Visibility = System.Windows.Visibility.Visible;
            #endregion

            #region c3d settings
            this.C3DVersionListCombo.ItemsSource = C3dVerionList;
            var c3dVersions = FilePathUtils.GetInstalledCivil3DVersions();
            foreach (var item in c3dVersions)
            {
                VersionMapping ver = new VersionMapping()
                {
                    VersionStr = item.ProductName,
                    GravityContentLocationStr = item.GravityPipeContentRoot,
                    GravityTemplateLocationStr = item.GravityPipeTemplateRoot,
                    PressureContentLocationStr = item.PressurePipeContentRoot
                };
                C3dVerionList.Add(ver);
            }
            this.C3DVersionListCombo.SelectedIndex = 0;

            if (c3dVersions.Count <= 1)//hide if no c3d or IW
                this.C3DVerionGridShow.Visibility = System.Windows.Visibility.Collapsed;
            else
                this.C3DVerionGridShow.Visibility = System.Windows.Visibility.Visible;
            #endregion
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maps the selected index to that version's folder; an empty list or an index past the
            // end falls back to the default catalog folder.
            int selectedIndex = (sender as ComboBox).SelectedIndex;
            string versionvalue = FilePathUtils.defaultFolderToStoreCatalog;
            if (IWVerionList.Count > 0 && selectedIndex < IWVerionList.Count)
            {
                versionvalue = IWVerionList[selectedIndex].LocationStr;
            }
            IWLocationForVersion.Text = versionvalue;
        }

        private void Button_IW_Postion_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            // Cancelling the folder browser leaves the current text as it was.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string folder = dialog.SelectedPath;
                this.IWLocationForVersion.Text = folder;
            }
        }
        private void Button_Civil_Postion_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string folder = dialog.SelectedPath;
                this.CivilLocation.Text = folder;
            }
        }

        private void ExtraInitialize(string modelName = null, string modelPath = null)
        {
            // Binding the window to PSettings lets the XAML bindings read and write its properties
            // directly.
            this.DataContext = PSettings;
            PSettings.ModelName = modelName;
            PSettings.ModelPath = modelPath;

            var models = IWHelper.GetLocalModels();
            models.Add(new IWModel(isSelector: true)); // add NewModel item
            // lv_Model and PSettings get the same container instance, so selections made in the
            // list are visible through PSettings.
            lv_Model.ModelContainer = PSettings.ModelContainer = new IWModelContainer(models);

            lv_Model.ShowViewSelector = false; // do not show view selector

            lv_Model.MultiSelect = true;
            lv_Model.PSettings = PSettings;
            lv_Model.SetModel(PSettings.ModelName, PSettings.ModelPath, lv_Model.MultiSelect, false); // select local model by default

            foreach (var m in models)
            {
                m.MultiSelect = lv_Model.MultiSelect;
            }
            // Posting to a model is switched on when the configured schema type is defined in
            // IWContentDomainType; otherwise it depends on whether any model is already selected.
            if (Enum.IsDefined(typeof(IWContentDomainType), SchemaUtils.ConfigSchemaType))
            {
                PSettings.PostToModel = true;
            }
            else
            {
                PSettings.PostToModel = PSettings.SelectedModels.Count > 0;
            }
            // Removing the handler before adding it keeps it attached only once, even if
            // ExtraInitialize runs again.
            PSettings.PropertyChanged -= new PropertyChangedEventHandler(ModelSelection_PropertyChanged);
            PSettings.PropertyChanged += new PropertyChangedEventHandler(ModelSelection_PropertyChanged);
        }

        private void ModelSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in the selection's validity can turn the derived InfraWorks flag on or off
            // without any checkbox click, so the gate is rechecked here.
            if (e.PropertyName == "IsSelectionValid")
            {
                infraworksCheckBox_Checked = checkBoxToShareContent_Checked || ((checkBoxToModel_Checked && PSettings.SelectedModels.Count > 0));
                EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));
            }
        }

        public bool IsPostToInfraworksEnabled
        {
            get
            {
                return infraworksCheckBox_Checked;
            }
        }

        private void InfraworkCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Handle stores the raw checkbox state, but the next line overwrites it with the
            // derived rule. Example: share off, model option on and no model selected gives false,
            // so checking InfraWorks alone does not enable posting.
            Handle(sender as CheckBox, out infraworksCheckBox_Checked);
            infraworksCheckBox_Checked = checkBoxToShareContent_Checked || ((checkBoxToModel_Checked && PSettings.SelectedModels.Count > 0));
            EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));
        }

        private void InfraworkCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            // Handle writes the checkbox's unchecked state, so the flag becomes false with no
            // recompute.
            Handle(sender as CheckBox, out infraworksCheckBox_Checked);
            EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));
        }

        public bool IsPostToCivilEnabled
        {
            get
            {
                return c3dCheckBox_Checked;
            }
        }
        private void CivilCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            Handle(sender as CheckBox, out c3dCheckBox_Checked);
            EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));
        }

        private void CivilCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            Handle(sender as CheckBox, out c3dCheckBox_Checked);
            EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));
        }

        private void CheckBoxToShareContent_Checked(object sender, RoutedEventArgs e)
        {
            Handle(sender as CheckBox, out checkBoxToShareContent_Checked);
            // Share content alone satisfies the derived rule, so the flag is set true directly.
            infraworksCheckBox_Checked = true;
            EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));
        }

        private void CheckBoxToShareContent_UnChecked(object sender, RoutedEventArgs e)
        {
            Handle(sender as CheckBox, out checkBoxToShareContent_Checked);
            // Without share content, posting to InfraWorks stays on only when the model option is
            // checked and a model is selected.
            infraworksCheckBox_Checked = checkBoxToModel_Checked && PSettings.SelectedModels.Count > 0;
            EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));
        }

        private void CheckBoxToModel_Checked(object sender, RoutedEventArgs e)
        {
            Handle(sender as CheckBox, out checkBoxToModel_Checked);
            // The model option was just checked, so only the share option and the selected-model
            // count matter.
            infraworksCheckBox_Checked = checkBoxToShareContent_Checked || (PSettings.SelectedModels.Count > 0);
            EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));
        }

        private void CheckBoxToModel_UnChecked(object sender, RoutedEventArgs e)
        {
            Handle(sender as CheckBox, out checkBoxToModel_Checked);
            // With the model option off, share content is the only way to keep InfraWorks posting
            // on.
            infraworksCheckBox_Checked = checkBoxToShareContent_Checked;
            EnablePost(!HasErrors && familyNum > 0 && (IsPostToInfraworksEnabled || IsPostToCivilEnabled));
        }

        private void Handle(CheckBox checkBox, out bool checkVal)
        {
            // Assumes a two-state checkbox; IsChecked.Value throws if IsChecked is null.
            bool val = checkBox.IsChecked.Value;
            checkVal = val;
        }

        private void VisibilityToggle_Checked(object sender, RoutedEventArgs e)
        {
            // The toggle is checked when InitInfoToggleStatus gets true, meaning errors were
            // found, and then shows the down arrow; the unchecked state shows the up arrow.
            System.Uri resourceLocater = new System.Uri(@"/InfrastructurePartsEditor;component/Icons/ArrowNormalDown.png", System.UriKind.Relative);
            InfoToggleImage.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);
        }

        private void VisibilityToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            System.Uri resourceLocater = new System.Uri(@"/InfrastructurePartsEditor;component/Icons/ArrowNormalUp.png", System.UriKind.Relative);
            InfoToggleImage.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);
        }

        private void UpdateInfoStatusIcon(InfoStatus status)
        {
            // Each status loads its own icon from the application's resources by a relative pack
            // URI.
            switch (status)
            {
                case InfoStatus.Good:
                    {
                        System.Uri resourceLocater = new System.Uri(@"/InfrastructurePartsEditor;component/Icons/InfoGood.png", System.UriKind.Relative);
                        InfoStatusImage.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);
                    }
                    break;
                case InfoStatus.Warning:
                    {
                        System.Uri resourceLocater = new System.Uri(@"/InfrastructurePartsEditor;component/Icons/InfoWarning.png", System.UriKind.Relative);
                        InfoStatusImage.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);
                    }
                    break;
                case InfoStatus.Error:
                    {
                        System.Uri resourceLocater = new System.Uri(@"/InfrastructurePartsEditor;component/Icons/InfoError.png", System.UriKind.Relative);
                        InfoStatusImage.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);
                    }
                    break;
            }
        }

        private void OverwriteRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The other radio button may still be null if this fires while the XAML loads. The two
            // buttons are kept exclusive by hand, and the choice is copied into
            // MergeCatalogIfExists.
            if (MergeRadioButton != null) MergeRadioButton.IsChecked = false;
            OverwriteRadioButton.IsChecked = true; PSettings.MergeCatalogIfExists = false;
        }

        private void MergeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            MergeRadioButton.IsChecked = true;
            if (OverwriteRadioButton != null) OverwriteRadioButton.IsChecked = false;
            PSettings.MergeCatalogIfExists = true;
        }

        private void ValidateBuildPostDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps this instance alive, so ShowDialog
            // can show it again.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
            // Pops the entry ShowDialog pushed; a dialog closed while hidden is not on the stack.
            if (App.Current.ToplevelWindow.Count > 0 && App.Current.ToplevelWindow.Peek() == this)
            {
                App.Current.ToplevelWindow.Pop();
            }
        }

        private void C3DVersionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = (sender as ComboBox).SelectedIndex;
            c3dContentLocation = FilePathUtils.defaultFolderToStoreCatalog;
            if (C3dVerionList.Count > 0 && selectedIndex < C3dVerionList.Count)
            {
                // The template folder is set only for gravity pipes; for pressure pipes it keeps
                // its earlier value, which starts empty.
                if (IsPressurePipe)
                {
                    c3dContentLocation = C3dVerionList[selectedIndex].PressureContentLocationStr;
                }
                else
                {
                    c3dContentLocation = C3dVerionList[selectedIndex].GravityContentLocationStr;
                    c3dTemplateLocation = C3dVerionList[selectedIndex].GravityTemplateLocationStr;
                }
                
            }
            CivilLocation.Text = c3dContentLocation;
        }

        private void PreSetPostLocation()
        {
            string folder = FilePathUtils.defaultFolderToStoreCatalog;
            // All three boxes start at the default folder. The constructor later replaces the
            // catalog name, and selecting a version may replace the two locations.
            PostCatalogName.Text = folder;
            IWLocationForVersion.Text = folder;
            CivilLocation.Text = folder;
        }
    }
}
