/*
 * Window that validates the current catalog and shows the findings as a report before the catalog
 * can be posted. The constructor registers the window as the shared validate dialog and adds
 * quick-access ribbon items. It then derives a log path beside the catalog definition file, runs
 * validation and, if a result comes back, pushes the window onto the application's top-level
 * window stack and renders the report. Display merges repeated issues within each report, writes
 * the report into a flow document and log file, and enables save-as-new only when there are no
 * errors and at least one family was counted.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;
using Microsoft.Win32;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
	public partial class BuildCatalogDlg : IComponentConnector, IDisposable
	{
		/// <summary>
		/// Static, so every dialog instance shares one value. The constructor resets it, and both
		/// Display and EnablePost update it.
		/// </summary>
		public static bool HasErrors = false;
		public static bool CatalogIsPosted = false;

		private Validation reports;
		public CollectionProcessing Processing;
		private string m_LogFilePath = string.Empty;

		#region Constructor
		public BuildCatalogDlg(CollectionProcessing processing)
		{
			this.Processing = processing;
			InitializeComponent();
			// the open validate dialog that BuildCatalogCmdClose closes
			CatalogBuilderCommands.BuildCatalogValidateDlg = this;

			InitializeQuickAccess();
			
			Owner = App.Current.ToplevelWindow.Peek();
			HasErrors = false;
			// Passing init as true disables posting without touching HasErrors.
			EnablePost(false, true);
			// Only the button for the sort mode that is not active is enabled.
			Button_SortByIssue.IsEnabled = !CurrentCatalogTemplate.OwnerMainWindow.ValidationSortByIssue;

			Button_SortByPartFamily.IsEnabled = CurrentCatalogTemplate.OwnerMainWindow.ValidationSortByIssue;

			string dir = Path.GetDirectoryName(CurrentCatalogTemplate.CatalogDefinitionFile);
			var catName = Path.GetFileNameWithoutExtension(CurrentCatalogTemplate.CatalogDefinitionFile);
			this.ReportTB.Content = "Report - " + catName;
			// For example, a definition file at C:\Cat\Pipes.xml gives the log path
			// C:\Cat\Pipes.ValidationReport.log.
			string file = dir + "\\" + catName+ ".ValidationReport.log";
			m_LogFilePath = file;

			// Check Catalog for errors and do not add to the collection until they are resolved

			var postCatalog = new PostCatalog();
			reports = postCatalog.ValidateCurrentCatalog(processing);
			// With no validation result, nothing is pushed onto the window stack, no report is
			// drawn, and posting stays disabled.
			if (reports == null)
			{
				return;
			}
			App.Current.ToplevelWindow.Push(this);
			
			// Display Reports
			Display();
		}

		/// <summary>
		/// Each ribbon button is added to the quick-access toolbar only if it is not already there,
		/// so repeated calls add no duplicates.
		/// </summary>
		public void InitializeQuickAccess()
		{
			//add into ribbon's QuickAccess
			if (!BuildCatalogDlgRibbon.IsInQuickAccessToolBar(Ribbon_SaveAsNew))
			{
				var itemSaveAsNew = new Fluent.QuickAccessMenuItem() { Target = Ribbon_SaveAsNew, IsChecked = true };
				BuildCatalogDlgRibbon.QuickAccessItems.Add(itemSaveAsNew);
			}
			if (!BuildCatalogDlgRibbon.IsInQuickAccessToolBar(Ribbon_CloseBuilder))
			{
				var itemCloseBuilder = new Fluent.QuickAccessMenuItem() { Target = Ribbon_CloseBuilder, IsChecked = true };
				BuildCatalogDlgRibbon.QuickAccessItems.Add(itemCloseBuilder);
			}
        }

		#endregion
		
		/// <summary>
		/// Called from the constructor and again whenever the sort mode changes, each time into a
		/// new Validation and a new flow document.
		/// </summary>
		public void Display()
		{
			Validation docTest = new Validation();
			docTest.Owner = this;

			int partFamilyNum = 0;

			foreach (ValidationReportDefiniton rep in reports.Reports)
			{
				var repDef = new ValidationReportDefiniton(rep.FileName);
				foreach (var issue in rep.Errors)
				{
					// Contains relies on the issue type's equality. A repeat is merged into the
					// first entry whose text matches, and the repeat's first related family is
					// recorded if that family is new.
					if (!repDef.Errors.Contains(issue))
					{
						repDef.Errors.Add(issue);
					}
					else
					{
						var tempIssue = repDef.Errors.Find(ii => ii.ToString().Equals(issue.ToString()));

						string relatedFamily = (issue.RelatedFamiles.Count > 0) ? issue.RelatedFamiles[0] : string.Empty;
						if (!tempIssue.RelatedFamiles.Contains(relatedFamily))
						{
							tempIssue.RelatedFamiles.Add(relatedFamily);
						}
					}
				}
				foreach (var issue in rep.Warnings)
				{
					if (!repDef.Warnings.Contains(issue))
					{
						repDef.Warnings.Add(issue);
					}
					else
					{
						var tempIssue = repDef.Warnings.Find(ii => ii.ToString().Equals(issue.ToString()));
						if (tempIssue != null)
						{
							// For example, the same warning text found in three families leaves
							// one entry whose count has risen by two, with up to three related
							// families.
							tempIssue.count++;

							string relatedFamily = (issue.RelatedFamiles.Count > 0) ? issue.RelatedFamiles[0] : string.Empty;
							if (!tempIssue.RelatedFamiles.Contains(relatedFamily))
							{
								tempIssue.RelatedFamiles.Add(relatedFamily);
							}
						}
					}
				}
				foreach (var issue in rep.Notes)
				{
					if (!repDef.Notes.Contains(issue))
					{
						repDef.Notes.Add(issue);
					}
					else
					{
						var tempIssue = repDef.Notes.Find(ii=>ii.ToString().Equals(issue.ToString()));
						if (tempIssue!=null)
						{
							tempIssue.count++;
		
							string relatedFamily = (issue.RelatedFamiles.Count > 0) ? issue.RelatedFamiles[0] : string.Empty;
							if (!tempIssue.RelatedFamiles.Contains(relatedFamily))
							{
								tempIssue.RelatedFamiles.Add(relatedFamily);
							}
						}
					}
				}

				repDef.ResultSummary = rep.ResultSummary;
				
				docTest.Reports.Add(repDef);
				
				// One report with any error is enough to mark the whole dialog as having errors.
				if (repDef.Errors.Count > 0)
				{
					HasErrors = true;
					
				}
				partFamilyNum += rep.ResultSummary.FamilyNum;

			}
			
			ReportFlowDocument = new FlowDocument();
			ReportRichTB.Document = ReportFlowDocument;
			// Output receives the merged flag, and its return value becomes the new HasErrors.
			HasErrors = docTest.Output(ReportFlowDocument, m_LogFilePath, HasErrors);
			

			// Enable Post if no errors
			EnablePost(((!HasErrors) && (partFamilyNum > 0)));

		}
		
		private void Control_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				HelpHookup.InvokeHelpUrl();
				e.Handled = true;
			}
		}
            
		/// <summary>
		/// Outside initialization, disabling posting also sets HasErrors, while enabling posting
		/// never clears an error that is already recorded.
		/// </summary>
		public void EnablePost(bool enable, bool init=false)
		{
			Ribbon_SaveAsNew.IsEnabled = enable;
			if (!init)
			{
				if (!HasErrors)
				{
					HasErrors = !(enable);
				}
			}
		}

		#region IDisposable Members
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2213")]
			public void Dispose() { Close(); }
		#endregion

		private void Button_SortBy_Click(object sender, RoutedEventArgs e)
		{
			
			Button btn = sender as Button;
			// The button's Tag chooses the sort mode. Any other tag only refreshes the enabled
			// state of the buttons.
			if (btn.Tag.ToString() ==  "SortByIssue")
			{
				CurrentCatalogTemplate.OwnerMainWindow.ValidationSortByIssue = true;
				Display();
			}
			else if (btn.Tag.ToString() ==  "SortByPartFamily")
			{
				CurrentCatalogTemplate.OwnerMainWindow.ValidationSortByIssue = false;
				Display();
			}

			Button_SortByIssue.IsEnabled = !CurrentCatalogTemplate.OwnerMainWindow.ValidationSortByIssue;

			Button_SortByPartFamily.IsEnabled = CurrentCatalogTemplate.OwnerMainWindow.ValidationSortByIssue;

		}

		private void BuildCatalogDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Removes this window from the top-level stack that the constructor pushed it onto.
			App.Current.ToplevelWindow.Pop();
		}

	}
}
