/*
 * Shows a choice dialog in which each option string becomes a clickable bordered panel, optionally
 * with a description beneath it. Clicking a panel stores its index in SelectedOption, sets
 * DialogResult to true and closes the dialog; the close button leaves the index at -1. Every
 * constructor calls InitializeComponent before ExtraInitializeComponent, which fills the elements
 * named in the XAML. A checkbox, shown only when conflictCount exceeds 1, drives the public
 * useForAllConflicts field.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
	/// <summary>
	/// Interaction logic for TaskDialog_Enhanced.xaml
	/// </summary>
	public partial class TaskDialog_Enhanced
	{
		/// <summary>
		/// Each value occupies a distinct bit, so options can be combined with a bitwise OR.
		/// </summary>
		[Flags]
		public enum TaskDialogOptions
		{
			None = 0x00,
			ReloadAll = 0x01,
			ReloadNone = 0x02,
			Update = 0x04,
			Duplicate = 0x08,
			AddNew = 0x10,
			IsReadOnly = 0x20
		}
		#region Properties

		public int SelectedOption
		{
			get { return m_iSelectedOption; }
		}

		#endregion

		#region Members

		/// <summary>
		/// -1 means no option was chosen. It is the initial value and the value the close button
		/// resets to.
		/// </summary>
		private int m_iSelectedOption = -1;
		public bool useForAllConflicts;
		/// <summary>
		/// Set true during initialization and false in Window_Closed, so clicks arriving after the
		/// window has closed are ignored.
		/// </summary>
		private bool isRunning;

		#endregion

		#region Constructor

		public TaskDialog_Enhanced(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options, StringCollection OptionDescriptions, int conflictCount = 1)
		{
			InitializeComponent();
			ExtraInitializeComponent(DialogTitle, HeaderText, MessageText, ImageType, Options, OptionDescriptions, true, conflictCount);
		}

		public TaskDialog_Enhanced(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options, int conflictCount = 1)
		{
			InitializeComponent();
			ExtraInitializeComponent(DialogTitle, HeaderText, MessageText, ImageType, Options, null, true, conflictCount);
		}

		public TaskDialog_Enhanced(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options, StringCollection OptionDescriptions, bool bShowBottomPanel, int conflictCount = 1)
		{
			InitializeComponent();
			ExtraInitializeComponent(DialogTitle, HeaderText, MessageText, ImageType, Options, OptionDescriptions, bShowBottomPanel, conflictCount);
		}

		/// <summary>
		/// When OptionDescriptions is non-empty, it is indexed with the same i as Options, so it
		/// needs at least Options.Count entries. The conflict checkbox text is formatted with
		/// conflictCount - 1; for example, 3 conflicts shows 2.
		/// </summary>
		void ExtraInitializeComponent(string DialogTitle, string HeaderText, string MessageText, MessageBoxImage ImageType, StringCollection Options, StringCollection OptionDescriptions, bool bShowBottomPanel, int conflictCount)
		{
			isRunning = true;
			useForAllConflicts = false;
			Title = DialogTitle;

			// Set Headertext to Dialogtitle if headertext is null, dialogtitle should always have a value
			TextFormat.SetFormatedText((string.IsNullOrEmpty(HeaderText) ? DialogTitle : HeaderText), HeaderTextBlock);

			// Set Message text
			if (string.IsNullOrEmpty(MessageText))
			{
				MessageTextBlock.Visibility = Visibility.Collapsed;
			}
			else
			{
				TextFormat.SetFormatedText(MessageText, MessageTextBlock);
				MessageTextBlock.Visibility = Visibility.Visible;
			}

			// Set Image Type
			if (ImageType == MessageBoxImage.Asterisk)
			{
				InformationImage.Source = HelperUtils.loadIcon(SystemIcons.Information);
				InformationImage.Visibility = Visibility.Visible;
			}
			else if (ImageType == MessageBoxImage.Stop)
			{
				InformationImage.Source = HelperUtils.loadIcon(SystemIcons.Error);
				InformationImage.Visibility = Visibility.Visible;
			}
			else if (ImageType == MessageBoxImage.Warning || ImageType == MessageBoxImage.Exclamation)
			{
				InformationImage.Source = HelperUtils.loadIcon(SystemIcons.Warning);
				InformationImage.Visibility = Visibility.Visible;
			}

			// Create each option border

			for (int i = 0; i < Options.Count; i++)
			{
				Border cell = new Border();
				cell.Margin = new Thickness(10, 0, 0, 5);
				cell.CornerRadius = new CornerRadius(5);
				cell.BorderThickness = new Thickness(1);
				cell.Cursor = System.Windows.Input.Cursors.Hand;
				cell.Tag = i;
				cell.MouseDown += Border_MouseDown;
				cell.BorderBrush = new SolidColorBrush(Colors.White);
				cell.Style = (Style)FindResource("NewFocusGlow");

				System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
				icon.Source = HelperUtils.loadIcon(Properties.Resources.Bullet);
				icon.Margin = new Thickness(0, 0, 0, 0);
				icon.VerticalAlignment = VerticalAlignment.Top;
				icon.HorizontalAlignment = HorizontalAlignment.Left;
				icon.Width = 24;
				icon.Height = 24;
				DockPanel.SetDock(icon, Dock.Left);

				TextBlock optionText = new TextBlock();
				TextFormat.SetFormatedText(Options[i], optionText);
				optionText.Margin = new Thickness(5, 0, 0, 0);
				optionText.VerticalAlignment = VerticalAlignment.Top;
				optionText.HorizontalAlignment = HorizontalAlignment.Left;
				optionText.FontSize = 14;
				optionText.TextWrapping = TextWrapping.Wrap;
				DockPanel.SetDock(optionText, Dock.Top);

				TextBlock optionDescription = new TextBlock();
				optionDescription.Margin = new Thickness(5, 5, 0, 0);
				optionDescription.VerticalAlignment = VerticalAlignment.Top;
				optionDescription.HorizontalAlignment = HorizontalAlignment.Left;
				optionDescription.FontSize = 12;
				optionDescription.TextWrapping = TextWrapping.Wrap;
                optionDescription.Visibility = Visibility.Collapsed;
                if (OptionDescriptions != null && OptionDescriptions.Count > 0)
                {
                    TextFormat.SetFormatedText(OptionDescriptions[i], optionDescription);
                    optionDescription.Visibility = Visibility.Visible;
                }

				DockPanel optionPanel = new DockPanel();
				optionPanel.Margin = new Thickness(5);
				optionPanel.LastChildFill = true;
				optionPanel.Children.Add(icon);
				optionPanel.Children.Add(optionText);
				optionPanel.Children.Add(optionDescription);

				cell.Child = optionPanel;

				OptionsStackPanel.Children.Add(cell);
			}

			if (!bShowBottomPanel)
			{
				BottomGrid.Visibility = Visibility.Collapsed;
			}

			if (conflictCount > 1)
			{
				cb_ForAllConflicts.Content = string.Format(Properties.Resources.IDS_TASK_FORALLCONFLICTS, conflictCount - 1);
				cb_ForAllConflicts.Visibility = Visibility.Visible;
			}
		}

		#endregion

		#region Events

		private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (!isRunning)
			{
				return;
			}

			var cell = sender as Border;
			if (cell == null)
			{
				return;
			}

			if (cell.Tag != null)
			{
				// The Tag holds the option's zero-based index, assigned when its panel was built.
				m_iSelectedOption = (int) cell.Tag;
			}

			DialogResult = true;
			Close();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			m_iSelectedOption = -1;
			Close();
		}

		private void cb_ForAllConflicts_Unchecked(object sender, RoutedEventArgs e)
		{
			useForAllConflicts = false;
		}

		private void cb_ForAllConflicts_Checked(object sender, RoutedEventArgs e)
		{
			useForAllConflicts = true;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			isRunning = false;
		}

		#endregion
	}
}
