/*
 * Provides shared WPF command objects for the catalog validation dialog: one closes the dialog,
 * one opens help, and the post command's Execute does nothing. All three derive from a base whose
 * CanExecute returns true, and the base also offers an OK/Cancel prompt that maps the user's
 * answer to save or cancel.
 */
using System;
using System.Windows.Input;
using System.Windows;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
	public class BuildCatalogCommands
	{
		public static readonly BuildCatalogCmdPost BuildCatalogPost = new BuildCatalogCmdPost();
		public static readonly BuildCatalogCmdClose BuildCatalogClose = new BuildCatalogCmdClose();
		public static readonly BuildCatalogCmdHelp BuildCatalogHelp = new BuildCatalogCmdHelp();
	}
	public class BuildCatalogCmdClose : BuildCatalogCmdBase
	{
		public override void Execute(object parameter)
		{
			// DialogResult is set before Close so that the caller sees false. The shared reference
			// that the dialog registered in its constructor is then cleared.
			CatalogBuilderCommands.BuildCatalogValidateDlg.DialogResult = false;
				CatalogBuilderCommands.BuildCatalogValidateDlg.Close();
				CatalogBuilderCommands.BuildCatalogValidateDlg = null;
		}
	}

	public class BuildCatalogCmdHelp : BuildCatalogCmdBase
	{
		public override void Execute(object parameter)
		{
			HelpHookup.InvokeHelpUrl();
		}
	}
	public class BuildCatalogCmdPost : BuildCatalogCmdBase
	{
		public override void Execute(object parameter)
		{
		
		}
	}
	public class BuildCatalogCmdBase : ICommand
	{
		#region ICommand Members

		public virtual bool CanExecute(object parameter)
		{
			return true; 
		}

		public virtual void Execute(object parameter)
		{
		}
		
		public event EventHandler CanExecuteChanged;

		#endregion

		/// <summary>
		/// The tip text is the message body and the changed text is the caption. OK maps to eSave,
		/// and any other result, such as Cancel or closing the box, maps to eCancel.
		/// </summary>
		protected FileSaveStatus PromptModified()
		{
			string msg = Resources.IDS_CATALOG_CHANGED;
			string tip = Resources.IDS_CATALOG_CHANGED_TIP;
			var promptResult = MessageBox.Show(tip, msg, MessageBoxButton.OKCancel);
			if (promptResult != MessageBoxResult.OK)
				return FileSaveStatus.eCancel;

			return FileSaveStatus.eSave;
			
		}
	}
}
