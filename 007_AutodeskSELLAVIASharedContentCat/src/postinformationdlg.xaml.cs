/*
 * Builds and shows the post-publish report as a flow document listing where a catalog was
 * published, followed by any warning and error log links. ExtraInitialize drives the build in the
 * order success, warnings, errors. Meanwhile the section builders append plain-text lines to
 * m_logInfo, which is written to the log file once all sections exist. Each section is a
 * BlockUIContainer wrapping a grid with an optional status icon and text holding hyperlinks that
 * open log or target paths. The constructor pushes the window on the application's top-level
 * window stack, and Window_Closing pops it.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for PostInformationDlg.xaml
    /// </summary>
    public partial class PostInformationDlg : Window, IDisposable
    {
        /// <summary>
        /// Plain-text log accumulated while sections are built; it is reset in ExtraInitialize and
        /// written out once at its end.
        /// </summary>
        private string m_logInfo = String.Empty;
        public static bool HasErrors = false;
        private string m_LogFilePath = String.Empty;
        /// <summary>
        /// Status icon cache keyed by icon number (0 error, 1 warning, 2 good), filled on first
        /// request by getInfoImage.
        /// </summary>
        private Dictionary<int, BitmapImage> m_InfoImage = new Dictionary<int, BitmapImage>();

        public PostInformationDlg(List<CheckInDefinition> checkInList,
            Dictionary<string,BuildCatalog.LogListDefinition> warningLogDict, 
            Dictionary<string, BuildCatalog.LogListDefinition> errLogDict)
        {
            InitializeComponent();
            ExtraInitialize(checkInList, warningLogDict,errLogDict);
            // Pushed after the report is built; Window_Closing pops it.
            App.Current.ToplevelWindow.Push(this);
        }

        /// <summary>
        /// Both dictionaries are read only through the keys "IW" and "Civil", and an empty
        /// dictionary adds no section. The flow document is replaced on each call, so a second call
        /// does not add to an earlier report.
        /// </summary>
        public void ExtraInitialize(List<CheckInDefinition> checkInList,
            Dictionary<string,BuildCatalog.LogListDefinition> warningLogDict, Dictionary<string, BuildCatalog.LogListDefinition> errLogDict)
        {
            string header = String.Format(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_POST_HEADER, 
                CurrentCatalogTemplate.Template.CatalogName);
            m_LogFilePath = FilePathUtils.GetIwLogPath();
            ReportFlowDocument = new FlowDocument();
            ReportRichTB.Document = ReportFlowDocument;

            m_logInfo = String.Empty;
            Section sectionRightPart = new Section();
            // The header text goes to the log only; the visible headers come from HeaderTagDetail.
            m_logInfo += "\r\n\r\n" + header;
            buildNormalSection(sectionRightPart, checkInList);

            if (warningLogDict.Count > 0)
            {
                buildErrorOrWarningSection(sectionRightPart, warningLogDict, false); 
            }

            if (errLogDict.Count > 0)
            {
                buildErrorOrWarningSection(sectionRightPart, errLogDict, true);
            }

            // Runs after every builder because SubTagDetail appends per-link success lines to
            // m_logInfo while the success section is built.
            LogInformationHelper.DumpToLogFile(m_LogFilePath,m_logInfo);

            sectionRightPart.Padding = new Thickness(8, 0, 8, 0);

            ReportFlowDocument.Blocks.Add(sectionRightPart);
        }

        /// <summary>
        /// Sorts check-ins into the three output lists by library type, copying each into a new log
        /// entry whose path is the check-in path. Failed check-ins and other library types are
        /// dropped, so every entry added has Success true. Civil and custom entries get a fixed
        /// display name in place of the model name; model library entries keep theirs.
        /// </summary>
        private void classifyCheckinList(List<CheckInDefinition> checkInList,
            List<BuildCatalog.LogListDefinition> urlsForShared,
            List<BuildCatalog.LogListDefinition> urlsForModels,
            List<BuildCatalog.LogListDefinition> urlsForCivil)
        {
            foreach (var checkInItem in checkInList)
            {
                BuildCatalog.LogListDefinition logDef = new BuildCatalog.LogListDefinition();
                logDef.ModelName = checkInItem.ModelName;
                logDef.LogPath = checkInItem.CheckInPath;
                logDef.Success = checkInItem.Success;
                if (checkInItem.Success)
                {
                    if (checkInItem.LibType == FilePathUtils.ContentLibType.CivilLibrary)//civil
                    {
                        logDef.ModelName = "Civil 3D";
                        urlsForCivil.Add(logDef);
                    }
                    else if (checkInItem.LibType == FilePathUtils.ContentLibType.CustomizedLibrary)// custom folder
                    {
                        logDef.ModelName = "shared content folder";
                       
                        urlsForShared.Add(logDef);
                    }
                    else if (checkInItem.LibType == FilePathUtils.ContentLibType.ModelLibrary)//IW
                    {
                        urlsForModels.Add(logDef);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the success block only when at least one check-in landed in a list. Example: two
        /// check-ins that both failed leave all three lists empty, so needAppend stays false and
        /// nothing is added, even though the header was built.
        /// </summary>
        private void buildNormalSection(Section section, List<CheckInDefinition> checkInList)
        {
            if (checkInList.Count <= 0)
            {
                return;
            }

            List<Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.LogListDefinition> urlsForSharedFolder = new List<Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.LogListDefinition>();
            List<Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.LogListDefinition> urlsForInfraworksModels = new List<Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.LogListDefinition>();
            List<Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.LogListDefinition> urlsForCivilModels = new List<Autodesk.SELLAVIASharedContent.CatalogBuilder.BuildCatalog.LogListDefinition>();

            classifyCheckinList(checkInList,urlsForSharedFolder, urlsForInfraworksModels, urlsForCivilModels);


            Section sectionRightPart = new Section();

            //success section
            BlockUIContainer container = HeaderTagDetail(" Succeeded!", Autodesk.SELLAVIASharedContent.CatalogBuilder.PublishIconStyle.Good);
            sectionRightPart.Blocks.Add(container);

            // Set by the Infraworks label or by the Civil links, which between them cover all
            // three lists.
            bool needAppend = false;
            //add infraworks label
            if (urlsForSharedFolder.Count > 0 || urlsForInfraworksModels.Count > 0)
            {
                // Plain label with no urls, so nothing is logged even though needSaveToLog
                // defaults to true.
                BlockUIContainer labelContainer = SubTagDetail("Published to Infraworks", false);
                sectionRightPart.Blocks.Add(labelContainer);
                needAppend = true;
            }

            //add link
            if (urlsForSharedFolder.Count > 0)
            {
                // Indented links under the Infraworks label; each link also adds a success line to
                // the log.
                BlockUIContainer iconContainer = SubTagDetail("Published to: ", true, urlsForSharedFolder);
                sectionRightPart.Blocks.Add(iconContainer);
            }

            if (urlsForInfraworksModels.Count > 0)
            {
                BlockUIContainer iconContainer = SubTagDetail("Published to models: ", true, urlsForInfraworksModels);
                sectionRightPart.Blocks.Add(iconContainer);
            }

            //add link for civil
            if (urlsForCivilModels.Count > 0)
            {
                // Civil links sit at the label indent and are also logged.
                BlockUIContainer iconContainer = SubTagDetail("Published to ", false, urlsForCivilModels);
                sectionRightPart.Blocks.Add(iconContainer);
                needAppend = true;
            }

            if (needAppend)
            {
                section.Blocks.Add(sectionRightPart);
            }
        }

        /// <summary>
        /// Adds a Failed or Warning header, then one unindented link for the "IW" entry and one for
        /// the "Civil" entry if present. Other keys are ignored, and the header still appears when
        /// neither key is present. Links here are not written to the log.
        /// </summary>
        private void buildErrorOrWarningSection(Section section, Dictionary<string,BuildCatalog.LogListDefinition> logDict, bool isError)
        {
            if (logDict.Count > 0)
            {
                Section errorSubSection = new Section();

                BlockUIContainer container = new BlockUIContainer();
                if (isError)
                {
                    container = HeaderTagDetail(" Failed!", Autodesk.SELLAVIASharedContent.CatalogBuilder.PublishIconStyle.Error);
                }
                else
                {
                    container = HeaderTagDetail(" Warning!", Autodesk.SELLAVIASharedContent.CatalogBuilder.PublishIconStyle.Warning);
                }
                errorSubSection.Blocks.Add(container);
                
                //add IW error log
                if (logDict.ContainsKey("IW"))
                {
                    var urlsForModels = new List<BuildCatalog.LogListDefinition>();
                    urlsForModels.Add(logDict["IW"]);
                    BlockUIContainer container2 = SubTagDetail("See Infraworks' ",false,urlsForModels,false);
                    errorSubSection.Blocks.Add(container2);
                }

                //add Civil error log
                if (logDict.ContainsKey("Civil"))
                {
                    var urlsForModels = new List<BuildCatalog.LogListDefinition>();
                    urlsForModels.Add(logDict["Civil"]);
                    BlockUIContainer container3 = SubTagDetail("See Civil 3D's ", false, urlsForModels, false);
                    errorSubSection.Blocks.Add(container3);
                }
                section.Blocks.Add(errorSubSection);
            }

        }

        /// <summary>
        /// Maps the style to a pack URI and an icon number, then returns the cached bitmap for that
        /// number. A missing key makes the dictionary indexer throw, and the catch loads the image
        /// and stores it, so each icon is loaded once per dialog. Unknown styles fall back to the
        /// Good icon.
        /// </summary>
        public BitmapImage getInfoImage(PublishIconStyle style, out int iconNumber)
        {
            string path = null;
            switch (style)
            {
                case PublishIconStyle.Good:
                    path = "pack://application:,,,/Icons/InfoGood.png";
                    iconNumber = 2;
                    break;
                case PublishIconStyle.Warning:
                    path = "pack://application:,,,/Icons/InfoWarning.png";
                    iconNumber = 1;
                    break;
                case PublishIconStyle.Error:
                    path = "pack://application:,,,/Icons/InfoError.png";
                    iconNumber = 0;
                    break;
                default:
                    path = "pack://application:,,,/Icons/InfoGood.png";
                    iconNumber = 2;
                    break;
            }
            BitmapImage img;
            try
            {
                img = m_InfoImage[iconNumber];
            }
            catch (Exception)
            {
                Uri ur = new Uri(path, UriKind.RelativeOrAbsolute);
                img = new BitmapImage(ur);
                m_InfoImage[iconNumber] = img;
            }

            return img;
        }

        /// <summary>
        /// Wraps the text in bold markup for TextFormat.SetFormatedText to render.
        /// </summary>
        private string BoldfyStr(string str)
        {
            return "<bold>" + str + "</bold>";
        }

        /// <summary>
        /// Starts a process for the link's local path, shows any failure in a message box instead
        /// of letting it propagate, and marks the navigation handled.
        /// </summary>
        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.LocalPath));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Builds a header row with a 16-pixel status icon in the first column and the bold tag
        /// text in the second.
        /// </summary>
        private BlockUIContainer HeaderTagDetail(String tag, PublishIconStyle style)
        {
            int iconNumber = new int();
            Grid grid = new Grid();
            grid.ShowGridLines = true;
            // Makes the shared column groups below size together only within this grid.
            Grid.SetIsSharedSizeScope(grid, true);

            //boder object part
            // a grid was added since Block UI container only accept one child object
            int iconRow = 0;
            int iconCol = 0;
            RowDefinition grdRow1 = new RowDefinition();
            grdRow1.Height = GridLength.Auto; 
            grid.RowDefinitions.Add(grdRow1);


            Grid tagDetail = new Grid();
            tagDetail.HorizontalAlignment = HorizontalAlignment.Stretch;
            tagDetail.VerticalAlignment = VerticalAlignment.Center;
            tagDetail.SetValue(Grid.RowProperty, iconRow);
            tagDetail.Tag = tag;
            tagDetail.Margin = new Thickness(0, 4, 0, 10);
            grid.Children.Add(tagDetail);
            
            RowDefinition grdInnerRow1 = new RowDefinition();
            grdInnerRow1.Height = GridLength.Auto; 
            tagDetail.RowDefinitions.Add(grdInnerRow1);

            ColumnDefinition grdColInnerCol1 = new ColumnDefinition();
            grdColInnerCol1.Width = GridLength.Auto;
            grdColInnerCol1.SharedSizeGroup = "infoGridCol_img";
            tagDetail.ColumnDefinitions.Add(grdColInnerCol1);

            Image icon = new Image();
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.Stretch = Stretch.UniformToFill;
            icon.Width = 16;
            icon.Source = getInfoImage(style, out iconNumber);
            icon.SetValue(Grid.RowProperty, 0);
            icon.SetValue(Grid.ColumnProperty, 0);
            // Only warning and error icons are given a row span of two.
            if (style != PublishIconStyle.Good)
            {
                icon.SetValue(Grid.RowSpanProperty, 2);
            }
            tagDetail.Children.Add(icon);

            // use shared size scope
            ColumnDefinition grdInnerRow2 = new ColumnDefinition();
            grdInnerRow2.SharedSizeGroup = "infoGridCol_text";
            tagDetail.ColumnDefinitions.Add(grdInnerRow2);

            TextBlock headerTag = new TextBlock();
            string boldTag = BoldfyStr(tag);
            headerTag.HorizontalAlignment = HorizontalAlignment.Left;
            headerTag.Padding = new Thickness(0, 0, 0, 0);
            headerTag.TextWrapping = TextWrapping.WrapWithOverflow;
            headerTag.SetValue(Grid.RowProperty, iconRow);
            headerTag.SetValue(Grid.ColumnProperty, iconCol + 1);
            TextFormat.SetFormatedText(boldTag, headerTag);
            tagDetail.Children.Add(headerTag);

            BlockUIContainer container = new BlockUIContainer();
            container.Child = grid;
            return container;
        }

        /// <summary>
        /// Builds a text row indented 23 pixels, or 50 with needIndent, optionally followed by
        /// comma-separated hyperlinks, one per entry in urls. With needSaveToLog, each link also
        /// adds a formatted success or failure line to m_logInfo.
        /// </summary>
        private BlockUIContainer SubTagDetail(String tag, bool needIndent, List<BuildCatalog.LogListDefinition> urls = null,bool needSaveToLog = true)
        {
            Grid grid = new Grid();
            grid.ShowGridLines = true;
            Grid.SetIsSharedSizeScope(grid, true);

            int iconRow = 0;
            int iconCol = 0;
            RowDefinition grdRow1 = new RowDefinition();
            grdRow1.Height = GridLength.Auto;
            grid.RowDefinitions.Add(grdRow1);

            Grid tagDetail = new Grid();
            tagDetail.HorizontalAlignment = HorizontalAlignment.Stretch;
            tagDetail.VerticalAlignment = VerticalAlignment.Center;
            tagDetail.SetValue(Grid.RowProperty, iconRow);
            tagDetail.Tag = tag;
            
            int indent = 23;
            if (needIndent)
            {
                indent = 50;
            }

            tagDetail.Margin = new Thickness(indent, 0, 0, 4); 
            grid.Children.Add(tagDetail);

            RowDefinition grdInnerRow1 = new RowDefinition();
            grdInnerRow1.Height = GridLength.Auto; 
            tagDetail.RowDefinitions.Add(grdInnerRow1);

            // use shared size scope
            ColumnDefinition grdInnerRow2 = new ColumnDefinition();
            grdInnerRow2.SharedSizeGroup = "infoGridCol_text";
            tagDetail.ColumnDefinitions.Add(grdInnerRow2);

            TextBlock headerTag = new TextBlock();
            headerTag.HorizontalAlignment = HorizontalAlignment.Left;
            headerTag.Padding = new Thickness(5, 0, 5, 0);
            headerTag.TextWrapping = TextWrapping.WrapWithOverflow;
            headerTag.SetValue(Grid.RowProperty, iconRow);
            headerTag.SetValue(Grid.ColumnProperty, iconCol);
            TextFormat.SetFormatedText(tag, headerTag);
            if (urls != null && urls.Count>0)
            {
                // Wraps lines by character count: columnWidth sums link names and separators, and
                // once it passes 78 the next link starts on a new line after padding spaces.
                // Example with 40-character names: the first link gives 40; the separator makes 42
                // and the second link 82; the next separator makes 84, which is over 78, so a
                // break is added, the count resets to 0, and the third link gives 40.
                var columBound = 78;
                //not sure how to calculate space need
                string extraSpaceStr="\r\n                                   ";
         
                int columnWidth = 0;
                string seprator = ", ";

                for (int index = 0; index < urls.Count; ++index)
                {
                    if (index != 0)
                    {
                        headerTag.Inlines.Add(seprator);
                        columnWidth = columnWidth + seprator.Length;
                    }

                    if (columnWidth > columBound)
                    {
                        headerTag.Inlines.Add(extraSpaceStr);
                        columnWidth = 0;
                    }
                    BuildCatalog.LogListDefinition urlInfo = urls[index];
                    Hyperlink hyperlink = new Hyperlink(new Run(urlInfo.ModelName));
                    // LogPath must be absolute; a relative value makes the Uri constructor throw
                    // UriFormatException.
                    hyperlink.NavigateUri = new Uri(urlInfo.LogPath, UriKind.Absolute);

                    hyperlink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
                    headerTag.Inlines.Add(hyperlink);
                    columnWidth = columnWidth + urlInfo.ModelName.Length;
                    if (needSaveToLog)
                    {
                        string successModes = String.Format(TextFormat.ReformatSpecialChars(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_POST_SUCCESS_MESSAGE_OK), CurrentCatalogTemplate.Template.CatalogName,
                            urlInfo.ModelName);
                        // Picks the failure message when the entry's Success is false; both
                        // resources take the catalog name, then the model name.
                        if (urlInfo.Success == false)
                        {
                            successModes = String.Format(TextFormat.ReformatSpecialChars(Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_POST_SUCCESS_MESSAGE_FAIL), CurrentCatalogTemplate.Template.CatalogName,
                                urlInfo.ModelName);
                        }

                        // The formatted text is added to the plain-text log with a blank line
                        // before it.
                        m_logInfo = m_logInfo + "\r\n\r\n" + TextFormat.SetFormatedText(successModes);
                    }

                }
            }
            tagDetail.Children.Add(headerTag);

            BlockUIContainer container = new BlockUIContainer();
            container.Child = grid;
            return container;
        }
       
        /// <summary>
        /// F1 opens help with no topic and marks the key handled.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }

        }

        public void Dispose()
        {
            Close();
        }
        /// <summary>
        /// Pops the entry the constructor pushed, and only while the stack holds entries.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (App.Current.ToplevelWindow.Count > 0)
            {
                App.Current.ToplevelWindow.Pop();
            }
        }
    }
}
