/*
 * Dialog that tells the user required templates are missing and offers hyperlinks to the
 * required-template list and the shape templates location. Both paths must be absolute, or the Uri
 * constructor throws. Clicking a link starts its local path as a process and shows any exception's
 * message instead of failing. The window pushes itself onto the top-level window stack when built,
 * pops the stack on closing only if it is not empty, and opens help on F1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
	public partial class MissingRequiredTemplatesDlg : IComponentConnector, IDisposable
	{

		#region Constructor

		public MissingRequiredTemplatesDlg(string requiredTempListPath, string shapeTempatesPath)
		{
			InitializeComponent();
			ExtraInitialize(requiredTempListPath, shapeTempatesPath);

			App.Current.ToplevelWindow.Push(this);
			
		}

		#endregion

		public void ExtraInitialize(string requiredTempListPath, string shapeTempatesPath)
		{
			
			RequiredTemplateListPath.NavigateUri = new Uri(requiredTempListPath, UriKind.Absolute);
			ShapeTemplatesPath.NavigateUri = new Uri(shapeTempatesPath, UriKind.Absolute);
		}

		#region IDisposable Members

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2213")]
		public void Dispose()
		{
			this.Close();
		}

		#endregion

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				// LocalPath turns the file URI back into a plain file system path before starting
				// it.
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.LocalPath));
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			// The event is marked handled whether the start succeeded or not, so the hyperlink
			// does no navigation of its own.
			e.Handled = true;
		
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (App.Current.ToplevelWindow.Count > 0)
			{
				App.Current.ToplevelWindow.Pop();
			}
		}

		private void Control_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				HelpHookup.InvokeHelpUrl();
				e.Handled = true;
			}
		}
	}
}
