using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for UpdateRecordGuidDlg.xaml
    /// </summary>
    public partial class UpdateRecordGuidDlg : Window
    {
        public FailedRecordGuidDataSource FailedRecGuids;

        /// <summary>
        /// Initialize the dialog with the records whose GUIDs failed to update
        /// </summary>
        public UpdateRecordGuidDlg(Dictionary<System.Guid, List<JSONPartRecord>> failedRecGuid)
        {
            InitializeComponent();

            FailedRecGuids = new FailedRecordGuidDataSource(failedRecGuid);
            DataList.DataContext = FailedRecGuids;
            // The owner is the window on top of the application's window stack, which also lets
            // CenterOwner in the XAML place the dialog.
            this.Owner = App.Current.ToplevelWindow.Peek();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// The failed record UI contains the checkbox and a list of record descriptions
    /// </summary>
    public class FailedRecord
    {
        public bool IsSelected { get; set; }
        public JSONPartRecord Record { get; set; }
        public string Description
        {
            get
            {
                // The setter does nothing, so the checkbox content binding stays read-only in
                // effect. A missing PartSizeLocalName shows as an empty string after the dots.
                return string.Format("{0} ... {1}", Record.Size, Record.GetPropertyValue<string>("PartSizeLocalName", string.Empty));
            }
            set { }
        }
    }

    /// <summary>
    /// 'Failed records with the same GUID' where the old GUID cannot be updated 
    /// in the EDGs or iPart Members IAM pair,
    /// so the GUIDs are regenerated for the records in 'Failed record GUID list'
    /// </summary>
    public class FailedRecordGuidList
    {
        public FailedRecordGuidList(List<JSONPartRecord> Records)
        {
            RecordList = new List<FailedRecord>();

            // Only the first record of each duplicate group starts selected, so by default one
            // record in each group keeps the identifier.
            bool selected = true;
            foreach (JSONPartRecord rec in Records)
            {
                RecordList.Add(new FailedRecord() { IsSelected = selected, Record = rec });
                selected = false; // Only 1st item has Select as default setting
            }
        }
        public List<FailedRecord> RecordList { get; set; }
    }

    public class FailedRecordGuidDataSource
    {
        public FailedRecordGuidDataSource(Dictionary<System.Guid, List<JSONPartRecord>> failedRecGuid)
        {
            FailedRecords = new ObservableCollection<FailedRecordGuidList>();
            // There is one list per duplicate identifier, in the dictionary's enumeration order,
            // and the Guid keys themselves are not kept.
            foreach (KeyValuePair<System.Guid, List<JSONPartRecord>> kvp in failedRecGuid)
            {
                FailedRecords.Add(new FailedRecordGuidList(kvp.Value));
            }
        }

        public ObservableCollection<FailedRecordGuidList> FailedRecords { get; set; }
    }
}
