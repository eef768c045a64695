/*
 * Turns a list of validation reports into a WPF flow document and a matching plain-text log, and
 * checks single imported values for being empty. Callers fill Reports, usually through Validate,
 * which appends issues to a report's Errors, Warnings or Notes; Output then renders every report
 * into the given FlowDocument. While each section is built, the same text is appended to the
 * shared m_logInfo buffer, so the log mirrors what is shown on screen. The log is written to disk
 * only after all report sections exist, and the final block links to that file.
 */
using Autodesk.Infrastructure.ContentTools.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Diagnostics;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class Validation
    {
        /// <summary>
        /// Holds the flag passed into Output and is returned unchanged by it; nothing in this class
        /// derives it from the reports' contents.
        /// </summary>
        private bool HasErrors = false;
        /// <summary>
        /// Rendered in list order by Output, each report contributing its own padded section and
        /// its own block of log text.
        /// </summary>
        public List<ValidationReportDefiniton> Reports { get; set; }
        public BuildCatalogDlg Owner { get; set; }

        /// <summary>
        /// A fresh instance has no owner and an empty report list; calling Output on it adds no
        /// header or report sections, writes an empty log and shows only the log link.
        /// </summary>
        public Validation()
        {
            this.Owner = null;
            Reports = new List<ValidationReportDefiniton>();
        }
        /// <summary>
        /// Plain-text mirror of the rendered report. Output clears it, each Output helper appends
        /// lines using CRLF and tab indents, and DumpToLogFile writes it, so calling DumpToLogFile
        /// on its own writes whatever the last Output run left behind.
        /// </summary>
        private string m_logInfo = string.Empty;
        /// <summary>
        /// Renders every report into container and then writes the log. The returned value is the
        /// hasErrors argument as given; the reports themselves only decide whether the red summary
        /// header appears.
        /// </summary>
        public bool Output(FlowDocument container, string logFilePath, bool hasErrors)
        {
            // Clearing first keeps text from an earlier call out of this run's log file.
            m_logInfo = string.Empty;
            this.HasErrors = hasErrors;
            bool isBuildStopped = false;
            // The build counts as stopped as soon as any report holds at least one error; warnings
            // and notes alone never set it. For example, with reports holding 0 and 2 errors the
            // loop stops at the second report.
            foreach (var item in Reports)
            {
                if (item.Errors.Count > 0)
                {
                    isBuildStopped = true;
                    break;
                }
            }
            Section resSection;
            {
                var Header = new Paragraph();
                Header.FontSize = 11;
                Header.FontWeight = FontWeights.Bold;
                Header.Foreground = System.Windows.Media.Brushes.Red;
                Header.Padding = new System.Windows.Thickness(15, 0, 15, 0);
                var strSummary = string.Empty;
                // The red paragraph and its log line appear only when an error exists; otherwise
                // the document starts directly with the first report section.
                if (isBuildStopped)
                {
                    strSummary = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_REPORT_BUILDING_NOT_POSSIBLE;
                    Header.Inlines.Add(new Run { Text = strSummary });
                    container.Blocks.Add(Header);
                    m_logInfo += strSummary;
                }
            }
            // Each report section gets 8 units of padding on the left and right, on top of the 6
            // its inner sections receive.
            foreach (var validationReportItem in Reports)
            {
                var resReportSection = this.OuputValidationReport(validationReportItem);
                resReportSection.Padding = new System.Windows.Thickness(8, 0, 8, 0);
                container.Blocks.Add(resReportSection);
            }

            // The log is written only after every report section has been built, because building
            // them is what fills m_logInfo; the log-link section added afterwards contributes
            // nothing to the file.
            DumpToLogFile(logFilePath);
            Section logSection = OutputLogInfo(logFilePath);
            container.Blocks.Add(logSection);
            return HasErrors;
        }
        /// <summary>
        /// Builds one report's block of errors, warnings, notes and the summary table, each padded
        /// 6 on both sides. The log receives a blank line and the file name, then each category
        /// title followed by its tab-indented entries.
        /// </summary>
        private Section OuputValidationReport(ValidationReportDefiniton excelReportItem)
        {
            var resultSection = new Section();
            m_logInfo += "\r\n\r\n" + excelReportItem.FileName;
            Section errors = new Section();
            {
                var errorTitle = new Paragraph();
                errorTitle.FontSize = 11;
                errorTitle.TextDecorations = System.Windows.TextDecorations.Underline;
                string strErrorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_ERROR_TITLE;
                errorTitle.Inlines.Add(new Run { Text = strErrorTitle });
                errors.Blocks.Add(errorTitle);
                m_logInfo += "\r\n" + strErrorTitle;
            }
            // The layout follows the main window's ValidationSortByIssue flag: true gives one tree
            // per issue listing its families, false regroups the issues by family and lists the
            // issue descriptions under each family.
            if (excelReportItem.Errors.Count > 0)
            {
                if (CurrentCatalogTemplate.OwnerMainWindow.ValidationSortByIssue)
                {
                    foreach (var itemError in excelReportItem.Errors)
                    {
                        // Issues with no related families are left out of both display and log in
                        // this mode; in the family-grouped mode they drop out as well, since they
                        // have no family to be filed under.
                        if (itemError.RelatedFamiles.Count <= 0) continue;
                        var panel = OutputIssueDetail(itemError, Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_ERROR_TITLE);
                        errors.Blocks.Add(panel);
                    }
                }
                else
                {
                    var triple = getIssuesByPartFamily(excelReportItem.Errors);
                    foreach (var item in triple)
                    {
                        var panel = OutputPartFamilyDetail(item.Key, item.Value, Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_ERROR_TITLE);
                        errors.Blocks.Add(panel);
                    }
                }
            }
            else
            {
                // An empty category still gets a line stating there is nothing to report, both on
                // screen and in the log, so every category title is followed by content.
                var errorEmpty = new Paragraph();
                string itemValidEmpty = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_NO_ERROR;
                errorEmpty.Inlines.Add(new Run { Text = itemValidEmpty });
                errors.Blocks.Add(errorEmpty);
                m_logInfo += "\r\n\t" + itemValidEmpty;
            }

            Section warning = new Section();
            {
                var warningTitle = new Paragraph();
                warningTitle.FontSize = 11;
                warningTitle.TextDecorations = System.Windows.TextDecorations.Underline;
                string strWarningTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_WARNING_TITLE;
                warningTitle.Inlines.Add(new Run { Text = strWarningTitle });
                warning.Blocks.Add(warningTitle);
                m_logInfo += "\r\n" + strWarningTitle;
            }
            if (excelReportItem.Warnings.Count > 0)
            {
                // Same two layouts as for errors, labelled with the warning title so tree headers
                // read as warning counts.
                if (CurrentCatalogTemplate.OwnerMainWindow.ValidationSortByIssue)
                {
                    foreach (var itemError in excelReportItem.Warnings)
                    {
                        if (itemError.RelatedFamiles.Count <= 0) continue;
                        var panel = OutputIssueDetail(itemError, Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_WARNING_TITLE);
                        warning.Blocks.Add(panel);
                    }
                }
                else
                {
                    var triple = getIssuesByPartFamily(excelReportItem.Warnings);
                    foreach (var item in triple)
                    {
                        var panel = OutputPartFamilyDetail(item.Key, item.Value, Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_WARNING_TITLE);
                        warning.Blocks.Add(panel);
                    }
                }
            }
            else
            {
                var warningEmpty = new Paragraph();
                string itemValidEmpty = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_NO_WARNNING;
                warningEmpty.Inlines.Add(new Run { Text = itemValidEmpty });
                warning.Blocks.Add(warningEmpty);
                m_logInfo += "\r\n\t" + itemValidEmpty;
            }

            Section notes = new Section();
            {
                var noteTitle = new Paragraph();
                noteTitle.FontSize = 11;
                noteTitle.TextDecorations = System.Windows.TextDecorations.Underline;
                string strNoteTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_NOTE_TITLE;
                noteTitle.Inlines.Add(new Run { Text = strNoteTitle });
                notes.Blocks.Add(noteTitle);
                m_logInfo += "\r\n" + strNoteTitle;
            }
            if (excelReportItem.Notes.Count > 0)
            {
                // Same two layouts again, labelled with the note title.
                if (CurrentCatalogTemplate.OwnerMainWindow.ValidationSortByIssue)
                {
                    foreach (var itemError in excelReportItem.Notes)
                    {
                        if (itemError.RelatedFamiles.Count <= 0) continue;
                        var panel = OutputIssueDetail(itemError, Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_NOTE_TITLE);
                        notes.Blocks.Add(panel);
                    }
                }
                else
                {
                    var triple = getIssuesByPartFamily(excelReportItem.Notes);
                    foreach (var item in triple)
                    {
                        var panel = OutputPartFamilyDetail(item.Key, item.Value, Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_NOTE_TITLE);
                        notes.Blocks.Add(panel);
                    }
                }
            }
            else
            {
                var notesEmpty = new Paragraph();
                string itemValidEmpty = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_NO_NOTE;
                notesEmpty.Inlines.Add(new Run { Text = itemValidEmpty });
                notes.Blocks.Add(notesEmpty);
                m_logInfo += "\r\n\t" + itemValidEmpty;
            }
            // The summary is built after the three categories, so its lines follow the notes in
            // the log, matching the on-screen order.
            Section resultSummary = OutputSummaryDetail(excelReportItem.ResultSummary);
            errors.Padding = new System.Windows.Thickness(6, 0, 6, 0);
            warning.Padding = new System.Windows.Thickness(6, 0, 6, 0);
            notes.Padding = new System.Windows.Thickness(6, 0, 6, 0);
            resultSummary.Padding = new System.Windows.Thickness(6, 0, 6, 0);
            resultSection.Blocks.Add(errors);
            resultSection.Blocks.Add(warning);
            resultSection.Blocks.Add(notes);
            resultSection.Blocks.Add(resultSummary);
            return resultSection;
        }

        /// <summary>
        /// Inverts the issue-to-family links into a family-to-issues map. An issue naming several
        /// families appears in each of their lists: issue A with families F1 and F2 plus issue B
        /// with F1 gives F1 → [A, B] and F2 → [A]. A family repeated on one issue adds that issue
        /// twice to its list.
        /// </summary>
        private Dictionary<string, List<ValidationIssue>> getIssuesByPartFamily(List<ValidationIssue> collectedIssues)
        {
            var result = new Dictionary<string, List<ValidationIssue>>();
            foreach (var issue in collectedIssues)
            {
                foreach (var partFamily in issue.RelatedFamiles)
                {
                    List<ValidationIssue> issuesByPartFamily;
                    // Indexing a missing key throws KeyNotFoundException; the catch handles that
                    // case by creating and storing a new list, so the first issue seen for each
                    // family starts that family's list.
                    try
                    {
                        issuesByPartFamily = result[partFamily];
                    }
                    catch (Exception)
                    {
                        result[partFamily] = issuesByPartFamily = new List<ValidationIssue>();
                    }
                    issuesByPartFamily.Add(issue);
                }
            }

            return result;
        }

        /// <summary>
        /// Renders one family as a collapsed tree item whose header shows the family name, a tab
        /// and the number of issues with the category title, such as three issues giving "(3 " plus
        /// the title, with one child per issue description. The tree sits in a BlockUIContainer so
        /// a WPF control can live inside the flow document.
        /// </summary>
        private BlockUIContainer OutputPartFamilyDetail(string strFamily, List<ValidationIssue> issueItems, string issueTitle)
        {
            var resItem = new TreeViewItem();
            resItem.Header = strFamily + "\t(" + issueItems.Count.ToString() + " " + issueTitle + ")";
            resItem.IsExpanded = false;
            m_logInfo += "\r\n\t" + strFamily;

            foreach (var item in issueItems)
            {
                var subitem = new TreeViewItem();
                subitem.Header = item.IssueDescription;
                resItem.Items.Add(subitem);
                m_logInfo += "\r\n\t\t" + item.IssueDescription;
            }
            var outputTree = new TreeView();
            outputTree.BorderThickness = new System.Windows.Thickness(0);
            outputTree.Items.Add(resItem);
            var panel = new BlockUIContainer();
            panel.Child = outputTree;
            return panel;
        }

        /// <summary>
        /// Counterpart of OutputPartFamilyDetail for the issue-sorted layout: the header is the
        /// issue's ToString text plus its count field and the category title, and the children are
        /// its family names. The log gets the issue text one tab in and each family two tabs in.
        /// </summary>
        private BlockUIContainer OutputIssueDetail(ValidationIssue issueItem, string issueTitle)
        {
            var resItem = new TreeViewItem();
            resItem.Header = issueItem.ToString() + "\t(" + issueItem.count.ToString() + " " + issueTitle + ")";
            resItem.IsExpanded = false;
            m_logInfo += "\r\n\t" + issueItem.ToString();
            foreach (var item in issueItem.RelatedFamiles)
            {
                var subitem = new TreeViewItem();
                subitem.Header = item;
                resItem.Items.Add(subitem);
                m_logInfo += "\r\n\t\t" + item;
            }

            var outputTree = new TreeView();
            outputTree.BorderThickness = new System.Windows.Thickness(0);
            outputTree.Items.Add(resItem);
            var panel = new BlockUIContainer();
            panel.Child = outputTree;
            return panel;
        }

        /// <summary>
        /// Builds a two-column table, counts in a fixed 50-pixel column and labels in the remaining
        /// width, with rows for errors, warnings, notes, families, parts and data-based part
        /// dependencies. Each row is also written to the log as a tab, the count, another tab and
        /// the label.
        /// </summary>
        private Section OutputSummaryDetail(ValidationSummary summary)
        {
            Section summaryDetail = new Section();
            {
                var errorTitle = new Paragraph();
                errorTitle.FontSize = 11;
                errorTitle.TextDecorations = System.Windows.TextDecorations.Underline;
                string strErrorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_SUMMARY_TITLE;
                errorTitle.Inlines.Add(new Run { Text = strErrorTitle });
                summaryDetail.Blocks.Add(errorTitle);
                m_logInfo += "\r\n" + strErrorTitle;
            }
            {
                Table summaryTable = new Table();
                TableColumn tcSum = new TableColumn();
                tcSum.Width = new GridLength(50, GridUnitType.Pixel);
                TableColumn tcDetail = new TableColumn();
                summaryTable.Columns.Add(tcSum);
                summaryTable.Columns.Add(tcDetail);
                TableRowGroup rowSummarys = new TableRowGroup();

                {   //ERROR
                    TableRow row1 = new TableRow();
                    var errorSumValue = summary.ErrorNum;
                    string sufIssueType = string.Empty;
                    // A count above one picks the first resource; zero and one both take the
                    // second. For example 3 errors show IDS_VALIDATION_ERROR_TITLE, while 0 or 1
                    // show IDS_VALIDATION_ERROR_NUM_SUFFIX. The five rows below follow the same
                    // rule with their own resource pairs.
                    if (errorSumValue > 1)
                    {
                        sufIssueType = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_ERROR_TITLE;
                    }
                    else
                    {
                        sufIssueType = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_ERROR_NUM_SUFFIX;
                    }
                    TableCell cellSum = new TableCell(new Paragraph(new Run(errorSumValue.ToString())));
                    TableCell cellDetail = new TableCell(new Paragraph(new Run(sufIssueType)));
                    row1.Cells.Add(cellSum);
                    row1.Cells.Add(cellDetail);
                    m_logInfo += "\r\n\t" + errorSumValue.ToString() + "\t" + sufIssueType;

                    TableRow row2 = new TableRow();

                    var warningSumValue = summary.WarningNum;
                    var sufWarning = string.Empty;
                    if (warningSumValue > 1)
                    {
                        sufWarning = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_WARNING_TITLE;
                    }
                    else
                    {
                        sufWarning = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_WARNING_NUM_SUFFIX;
                    }
                    TableCell cellSum2 = new TableCell(new Paragraph(new Run(warningSumValue.ToString())));
                    TableCell cellDetail2 = new TableCell(new Paragraph(new Run(sufWarning)));
                    row2.Cells.Add(cellSum2);
                    row2.Cells.Add(cellDetail2);
                    m_logInfo += "\r\n\t" + warningSumValue.ToString() + "\t" + sufWarning;

                    TableRow row3 = new TableRow();

                    var noteSumValue = summary.NoteNum;
                    var sufNote = string.Empty;
                    if (noteSumValue > 1)
                    {
                        sufNote = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_NOTE_TITLE;
                    }
                    else
                    {
                        sufNote = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_NOTE_NUM_SUFFIX;
                    }
                    TableCell cellSum3 = new TableCell(new Paragraph(new Run(noteSumValue.ToString())));
                    TableCell cellDetail3 = new TableCell(new Paragraph(new Run(sufNote)));
                    row3.Cells.Add(cellSum3);
                    row3.Cells.Add(cellDetail3);
                    m_logInfo += "\r\n\t" + noteSumValue.ToString() + "\t" + sufNote;

                    TableRow row4 = new TableRow();
                    var familyCntValue = summary.FamilyNum;
                    var sufFamilyCnt = string.Empty;
                    if (familyCntValue > 1)
                    {
                        sufFamilyCnt = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_FAMILY_CNT_SUFFIX1;
                    }
                    else
                    {
                        sufFamilyCnt = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_FAMILY_CNT_SUFFIX2;
                    }
                    TableCell cellSum4 = new TableCell(new Paragraph(new Run(familyCntValue.ToString())));
                    TableCell cellDetail4 = new TableCell(new Paragraph(new Run(sufFamilyCnt)));
                    row4.Cells.Add(cellSum4);
                    row4.Cells.Add(cellDetail4);
                    m_logInfo += "\r\n\t" + familyCntValue.ToString() + "\t" + sufFamilyCnt;

                    TableRow row5 = new TableRow();
                    var partCntValue = summary.PartNum;
                    var sufPartCnt = string.Empty;
                    if (partCntValue > 1)
                    {
                        sufPartCnt = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_PART_CNT_SUFFIX1;
                    }
                    else
                    {
                        sufPartCnt = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_PART_CNT_SUFFIX2;
                    }
                    TableCell cellSum5 = new TableCell(new Paragraph(new Run(partCntValue.ToString())));
                    TableCell cellDetail5 = new TableCell(new Paragraph(new Run(sufPartCnt)));
                    row5.Cells.Add(cellSum5);
                    row5.Cells.Add(cellDetail5);
                    m_logInfo += "\r\n\t" + partCntValue.ToString() + "\t" + sufPartCnt;

                    var row6 = new TableRow();
                    var dataBasedPartDependencyNum = summary.DataBasedPartDependencyNum;
                    string sufDataBasedPartCnt = string.Empty;
                    if (dataBasedPartDependencyNum > 1)
                    {
                        sufDataBasedPartCnt = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_DATA_PART_DEPEND_CNT_SUFFIX1;
                    }
                    else
                    {
                        sufDataBasedPartCnt = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_DATA_PART_DEPEND_CNT_SUFFIX2;
                    }
                    TableCell cellSum6 = new TableCell(new Paragraph(new Run(dataBasedPartDependencyNum.ToString())));
                    TableCell cellDetail6 = new TableCell(new Paragraph(new Run(sufDataBasedPartCnt)));
                    row6.Cells.Add(cellSum6);
                    row6.Cells.Add(cellDetail6);
                    m_logInfo += "\r\n\t" + dataBasedPartDependencyNum.ToString() + "\t" + sufDataBasedPartCnt;

                    // Rows are added in the same order their lines were appended to the log, so
                    // the table and the log file list the totals identically.
                    rowSummarys.Rows.Add(row1);
                    rowSummarys.Rows.Add(row2);
                    rowSummarys.Rows.Add(row3);
                    rowSummarys.Rows.Add(row4);
                    rowSummarys.Rows.Add(row5);
                    rowSummarys.Rows.Add(row6);
                }
                summaryTable.RowGroups.Add(rowSummarys);
                summaryDetail.Blocks.Add(summaryTable);
            }

            return summaryDetail;
        }

        /// <summary>
        /// Builds the closing block: a title, a tip, and a hyperlink whose text is the log path.
        /// Nothing here is added to m_logInfo, which was already written to disk before this runs.
        /// </summary>
        private Section OutputLogInfo(string filePath)
        {
            Section logSummary = new Section();
            {
                var errorTitle = new Paragraph();
                errorTitle.FontSize = 11;
                errorTitle.TextDecorations = System.Windows.TextDecorations.Underline;
                string strErrorTitle = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_LOG_TITLE;
                errorTitle.Inlines.Add(new Run { Text = strErrorTitle });
                logSummary.Blocks.Add(errorTitle);
            }
            {
                var errorDetail = new Paragraph();
                string strTipLogFile = Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_TIP_LOG_FILE_CREATION;
                errorDetail.Inlines.Add(new Run { Text = strTipLogFile });
                //Add Hyperlink containing a navigable Uri,and handle the Click event to navigate to the URI.
                var helpLink = new Hyperlink(new Run(filePath));
                // With UriKind.Absolute the Uri constructor throws UriFormatException for a
                // relative path, so filePath must be absolute for the report to finish building.
                helpLink.NavigateUri = new Uri(filePath, UriKind.Absolute);
                helpLink.RequestNavigate += Hyperlink_RequestNavigate;
                errorDetail.Inlines.Add(helpLink);
                logSummary.Blocks.Add(errorDetail);
            }
            return logSummary;
        }

        /// <summary>
        /// Passes the link's absolute URI to Process.Start to open the log file and marks the event
        /// handled so it is not routed any further.
        /// </summary>
        void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Writes m_logInfo to filePath as UTF-8 text. CreateBakFile runs before File.Create
        /// replaces any existing file of that name, and the using block closes the stream even if
        /// the write throws.
        /// </summary>
        public void DumpToLogFile(string filePath)
        {
            FilePathUtils.CreateBakFile(filePath);
            using (var fs = System.IO.File.Create(filePath))
            {
                var encoder = new UTF8Encoding(true);
                var buffer = encoder.GetBytes(m_logInfo);
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Adapts a script parameter into a column description and hands it to the other overload.
        /// Because isRequired is set to true here, an empty value with no expression always becomes
        /// an error on this path, never a warning or note. The display name pairs the LongDesId
        /// with the parameter name, so a LongDesId of Length and a ParamName of L give "Length
        /// [L]".
        /// </summary>
        public void Validate(IDictionary<string, object> importSrc, string key, ArrayOfScript.Script.Param paramProps, string className, 
            string sheetName, ValidationReportDefiniton excelReport, string expression = null)
        {
            Autodesk.SELLAVIASharedContent.JSONUtils.Schema.PropertyDescription colProp = new JSONUtils.Schema.PropertyDescription();
            colProp.Name = paramProps.ParamName;
            colProp.DisplayName = String.Format("{0} [{1}]", paramProps.LongDesId, paramProps.ParamName);
            colProp.LongDescription = paramProps.LongTip;
            colProp.isRequired = true;
            colProp.isSizeRelated = true;
            colProp.FieldType = JSONUtils.PartFamily.GeometryParamValues.JSONGeometryParamValues.GetInternalFieldType(paramProps.ParamType);
            this.Validate(importSrc, key, colProp, className, sheetName, excelReport, expression);
        }

        /// <summary>
        /// Checks one imported value for being empty. A missing key, a null value or a value whose
        /// ToString is empty counts as empty; a value made only of spaces is not empty to
        /// IsNullOrEmpty and passes. Non-empty values are accepted without further checks.
        /// </summary>
        public void Validate(IDictionary<string, object> importSrc, string key, Autodesk.SELLAVIASharedContent.JSONUtils.Schema.PropertyDescription colProp, string className, string sheetName, ValidationReportDefiniton excelReport, string expression = null)
        {
            string val = string.Empty;
            object valObj;
            if (importSrc.TryGetValue(key, out valObj) && valObj != null)
            {
                val = valObj.ToString();
            }

            // An empty value is reported only when expression is null or empty, so supplying an
            // expression suppresses the check entirely.
            if (string.IsNullOrEmpty(val) && string.IsNullOrEmpty(expression))
            {
                // Severity follows the column description: required gives an error, otherwise a
                // non-removable column gives a warning and a removable one gives a note. All three
                // use the IDS_VALIDATION_EMPTY message with the display name and record the sheet
                // name as the related family, so the family-grouped report files them under that
                // sheet.
                if (colProp.isRequired)
                {
                    var errorValueLack = new ValidationIssue(string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_EMPTY, colProp.DisplayName));
                    errorValueLack.PartClass = className;
                    errorValueLack.RelatedFamiles.Add(sheetName);
                    excelReport.Errors.Add(errorValueLack);
                }
                else if (!colProp.isRemovable)            
                {
                    var warningValueEmptyWithSpace = new ValidationIssue(string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_EMPTY, colProp.DisplayName));
                    warningValueEmptyWithSpace.PartClass = className;
                    warningValueEmptyWithSpace.RelatedFamiles.Add(sheetName);
                    excelReport.Warnings.Add(warningValueEmptyWithSpace);
                }
                else
                {
                    var noteValueEmptyWithSpace = new ValidationIssue(string.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VALIDATION_EMPTY, colProp.DisplayName));
                    noteValueEmptyWithSpace.PartClass = className;
                    noteValueEmptyWithSpace.RelatedFamiles.Add(sheetName);
                    excelReport.Notes.Add(noteValueEmptyWithSpace);
                }
            }
        }

    }
}
