/*
 * Replaces the standard WPF message box with a custom window. Every static Show overload funnels
 * into BaseShow, which creates a fresh window, pushes each argument through a private write-only
 * property that configures the controls, and runs it modally. The properties are assigned in a set
 * order because later ones read earlier state: the header split reads the stored message text, and
 * the default-button and ESC choices read the stored button set. The button handlers and the
 * Closed handler write the result into the instance, and Show reads it back through the static
 * reference once the dialog returns.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Implements a messagebox like this:
    /// --------------------------------------------------
    /// |icon  text text text                   /////    |
    /// |      text text  text                 // x  \\  |
    /// |      text text  text                /////////  |
    /// |2-line Header                         ["button"] |
    /// --------------------------------------------------
    /// </summary>
    public partial class MessageBox_Enhanced : Window
    {

        /// ----------------- Private local class variables
        private static MessageBox_Enhanced m_thisWin; // reference to this window
        /// <summary>
        /// Read by Show after ShowDialog returns. It stays None until a button click, and the
        /// Closed handler replaces None with m_escResult.
        /// </summary>
        private MessageBoxResult msgReturnValue;
        private string m_MsgMessageBoxText;
        private string m_MsgHeaderText;
        private MessageBoxButton m_MsgButton;
        /// <summary>
        /// Result used when the window closes without a button click. It is left at None for YesNo,
        /// so closing such a box from its title bar yields None.
        /// </summary>
        private MessageBoxResult m_escResult;


        /// <summary>
        /// Each new window becomes the current static instance that msgBox hands out.
        /// </summary>
        public MessageBox_Enhanced()
        {
            InitializeComponent();

            m_thisWin = this;
        }

        #region ------------- Load message dialog and return result
        /// <summary>
        /// Loads the message window.
        /// </summary>
        /// <param name="owner">owning Window (mainWindow)</param>
        /// <param name="messageBoxText">MessageboxText</param>
        /// <param name="caption">Header and Title (=Caption)</param>
        /// <param name="button">Button to show</param>
        /// <param name="icon">Icon to be showed</param>
        /// <param name="defaultResult">Which button should be default</param>
        /// <param name="options">Other options for the box</param>
        /// <returns>MessageBoxResult</returns>
        public static MessageBoxResult Show(string messageBoxText, string caption = null, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None)
        {
            // Returns the result stored on the window BaseShow just showed; m_thisWin still points
            // at that window after it closes.
            BaseShow(null, messageBoxText, null, caption, button, icon, defaultResult, options);
            return msgBox.msgReturnValue;
        }
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption = null,  MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None)
        {
            BaseShow(owner, messageBoxText, null, caption, button, icon, defaultResult, options);
            return msgBox.msgReturnValue;
        }
        public static MessageBoxResult Show(string messageBoxText, string headerText = null, string caption = null, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None)
        {
            BaseShow(null, messageBoxText, headerText, caption, button, icon, defaultResult, options);
            return msgBox.msgReturnValue;
        }
        public static MessageBoxResult Show(Window owner, string messageBoxText, string headerText = null, string caption = null, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None)
        {
            BaseShow(owner, messageBoxText, headerText, caption, button, icon, defaultResult, options);
            return msgBox.msgReturnValue;
        }
        private static void BaseShow(Window owner, string messageBoxText, string headerText = null, string caption = null, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None)
        {
            // Clearing the static reference makes the msgBox getter construct a new window, since
            // a closed WPF window cannot be shown again.
            m_thisWin = null;
            msgBox.MsgOwner = owner;
            // The text goes in before the header, because the header setter reads the stored
            // message text to split off a first-line header.
            msgBox.MsgMessageBoxText = messageBoxText;
            msgBox.MsgHeaderText = headerText;
            msgBox.MsgCaption = caption;
            // The buttons go in before the default result and the ESC setup, which both switch on
            // m_MsgButton.
            msgBox.MsgButton = button;
            msgBox.MsgIcon = icon;
            msgBox.MsgDefaultResult = defaultResult;
            // Options come last because DefaultDesktopOnly and ServiceNotification override the
            // placement chosen by MsgOwner.
            msgBox.MsgOptions = options;

            // - init ESC key handler
            msgBox.setEscButton();

            // - Open the window as a Dialog (that is: modal)
            msgBox.ShowDialog();

            // - the return value is "saved" in local variable, by the close.

        }
        #endregion

        #region ------------- Local class static helper properties

        /// <summary>
        /// Access to to the InfrastuctureParts MessageBox
        /// </summary>
        private static MessageBox_Enhanced msgBox
        {
            // Creates the window lazily; the constructor itself stores the new instance in
            // m_thisWin.
            get
            {
                if (m_thisWin == null) {
                    m_thisWin = new MessageBox_Enhanced();
                }
                return m_thisWin; 
            }
        }
        #endregion

        #region ------------- Local class helper that determines the outlook of the window (messagebox)
        private Window MsgOwner
        {
            // Centres the window on screen by default, and on the owner when one is given.
            set
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (null != value)
                {
                    msgBox.Owner = value;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
        }
        private string MsgMessageBoxText
        {
            set
            {
                // Stores the reformatted text, which the header setter may later split, and
                // renders it into MessageTextBlock.
                m_MsgMessageBoxText = TextFormat.ReformatSpecialChars(value);
                TextFormat.SetFormatedText(m_MsgMessageBoxText, MessageTextBlock);
            }
        }
        private string MsgHeaderText
        {
            set
            {
                m_MsgHeaderText = value;
                // With no explicit header and a multi-line message, the first line becomes the
                // header. On Windows, "Saved\r\n\r\nDetails" gives header "Saved"; the remainder
                // "\r\nDetails" is stripped to "Details" and then rendered again through
                // MsgMessageBoxText.
                if (null == value && !string.IsNullOrEmpty(m_MsgMessageBoxText) && m_MsgMessageBoxText.Contains(System.Environment.NewLine))
                {

                    int newLinePos = m_MsgMessageBoxText.IndexOf(System.Environment.NewLine);
                    int newLineLen = System.Environment.NewLine.Length;
                    m_MsgHeaderText = m_MsgMessageBoxText.Substring(0, newLinePos);
                    string remainingText = m_MsgMessageBoxText.Substring(newLinePos + newLineLen);
                    // -- Remove leading newlines
                    while (remainingText.StartsWith(System.Environment.NewLine))
                    {
                        // TrimStart removes every leading CR and LF character, not just one
                        // newline, so the loop finishes after one pass.
                        remainingText = remainingText.TrimStart(System.Environment.NewLine.ToCharArray());
                    }
                    MsgMessageBoxText = remainingText;
                }
                m_MsgHeaderText = TextFormat.ReformatSpecialChars(m_MsgHeaderText);
                // A null header collapses the header block so it takes no space.
                if (null != m_MsgHeaderText) {
                    TextFormat.SetFormatedText(m_MsgHeaderText, HeaderTextBlock);
                    HeaderTextBlock.Visibility = Visibility.Visible;
                } else
                {
                    HeaderTextBlock.Visibility = Visibility.Collapsed;
                }
                
            }
        }
        private string MsgCaption
        {
            set
            {
                // A null caption keeps the window's existing title.
                if (null != value)
                {
                    Title = TextFormat.ReformatSpecialChars(value);
                }
            }
        }
        private MessageBoxButton MsgButton
        {
            set
            {
                // Each button set maps to Yes, No, OK and Cancel flags, and unrecognised values
                // fall back to OK alone. The value is stored for MsgDefaultResult and
                // setEscButton.
                BottomGrid.Visibility = Visibility.Visible;
                switch (value)
                {
                    case MessageBoxButton.YesNo:
                        setMsgButton(true, true, false, false);
                        break;
                    case MessageBoxButton.YesNoCancel:
                        setMsgButton(true, true, false, true);
                        break;
                    case MessageBoxButton.OKCancel:
                        setMsgButton(false, false, true, true);
                        break;
                    case MessageBoxButton.OK:
                    default:
                        setMsgButton(false, false, true, false);
                        break;
                }
                m_MsgButton = value;
            }
        }
        private MessageBoxImage MsgIcon
        {
            set
            {
                // The image is shown first and collapsed again for None or unrecognised icons.
                InformationImage.Visibility = Visibility.Visible;
                switch (value)
                {
                    case MessageBoxImage.Information:
                        InformationImage.Source = HelperUtils.loadIcon(System.Drawing.SystemIcons.Information);
                        break;
                    case MessageBoxImage.Error:
                        InformationImage.Source = HelperUtils.loadIcon(System.Drawing.SystemIcons.Error);
                        break;
                    case MessageBoxImage.Warning:
                        InformationImage.Source = HelperUtils.loadIcon(System.Drawing.SystemIcons.Warning);
                        break;
                    case MessageBoxImage.Question:
                        InformationImage.Source = HelperUtils.loadIcon(System.Drawing.SystemIcons.Question);
                        break;
                    case MessageBoxImage.None:
                    default:
                        InformationImage.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }
        private MessageBoxResult MsgDefaultResult
        {
            set
            {
                // An explicit result marks that button as default. None picks by button set: Yes
                // for YesNo and YesNoCancel, OK otherwise.
                switch (value)
                {
                    case MessageBoxResult.OK:
                        setDefaultResult(false, false, true, false);
                        break;
                    case MessageBoxResult.Cancel:
                        setDefaultResult(false, false, false, true);
                        break;
                    case MessageBoxResult.No:
                        setDefaultResult(false, true, false, false);
                        break;
                    case MessageBoxResult.Yes:
                        setDefaultResult(true, false, false, false);
                        break;
                    case MessageBoxResult.None:
                    default:
                        switch (m_MsgButton)
                        {
                            case MessageBoxButton.YesNo:
                                setDefaultResult(true, false, false, false);
                                break;
                            case MessageBoxButton.YesNoCancel:
                                setDefaultResult(true, false, false, false);
                                break;
                            case MessageBoxButton.OKCancel:
                                setDefaultResult(false, false, true, false);
                                break;
                            case MessageBoxButton.OK:
                            default:
                                setDefaultResult(false, false, true, false);
                                break;
                        }
                        break;
                }
            }
        }
        private MessageBoxOptions MsgOptions
        {
            set
            {
                // RtlReading mirrors the whole window. Otherwise left-to-right is set first, so
                // every call starts from a known direction.
                FlowDirection = (value == MessageBoxOptions.RtlReading) ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;

                // RightAlign mirrors the window but restores left-to-right inside MainDockPanel,
                // then right-aligns both text blocks.
                if (value == MessageBoxOptions.RightAlign)
                {
                    FlowDirection = System.Windows.FlowDirection.RightToLeft;

                    MainDockPanel.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                    HeaderTextBlock.TextAlignment = System.Windows.TextAlignment.Right;
                    MessageTextBlock.TextAlignment = System.Windows.TextAlignment.Right;
                }

                // These options switch the placement back to the centre of the screen.
                if (value == MessageBoxOptions.DefaultDesktopOnly || value == MessageBoxOptions.ServiceNotification)
                {
                    msgBox.MsgOwner = null;
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

            }
        }

        private void setMsgButton(bool isYes = false, bool isNo = false, bool isOk = false, bool isCancel = false)
        {
            // Shown buttons join one shared size group so their columns take the width of the
            // widest. Hidden ones leave the group so they do not widen the rest.
            const string buttonWidth = "buttonWidth";
            // - Define visibility
            YesButton.Visibility    = isYes         ? Visibility.Visible : Visibility.Collapsed;
            NoButton.Visibility     = isNo          ? Visibility.Visible : Visibility.Collapsed;
            OkButton.Visibility     = isOk          ? Visibility.Visible : Visibility.Collapsed;
            CancelButton.Visibility = isCancel      ? Visibility.Visible : Visibility.Collapsed;
            // - Define width to equal length of the widest button (of the three shown) 
            YesColumn.SharedSizeGroup = isYes       ? buttonWidth : null;
            NoColumn.SharedSizeGroup = isNo         ? buttonWidth : null;
            OkColumn.SharedSizeGroup = isOk         ? buttonWidth : null;
            CancelColumn.SharedSizeGroup = isCancel ? buttonWidth : null;
        }

        /// <summary>
        /// Each call made in this class sets exactly one flag, so only one button responds to
        /// Enter.
        /// </summary>
        private void setDefaultResult(bool isYes = false, bool isNo = false, bool isOk = false, bool isCancel = false)
        {
            YesButton.IsDefault = isYes;
            NoButton.IsDefault = isNo;
            OkButton.IsDefault = isOk;
            CancelButton.IsDefault = isCancel;
        }

        private void setEscButton()
        {
            // IsCancel makes ESC click that button, so its handler sets the result; m_escResult
            // covers closing from the title bar. YesNo sets neither, leaving no ESC button and
            // m_escResult at None.
            switch (m_MsgButton)
            {
                case MessageBoxButton.YesNoCancel:
                    CancelButton.IsCancel = true;
                    m_escResult = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.OKCancel:
                    CancelButton.IsCancel = true;
                    m_escResult = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    break;
                case MessageBoxButton.OK:
                default:
                    OkButton.IsCancel = true;
                    m_escResult = MessageBoxResult.OK;
                    break;
            }

        }
        #endregion

        #region ------------- User interaction buttons

        /// <summary>
        /// Each click handler records its result before Close, so Window_Closed leaves it
        /// unchanged.
        /// </summary>
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            msgReturnValue = MessageBoxResult.Yes;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            msgReturnValue = MessageBoxResult.No;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            msgReturnValue = MessageBoxResult.OK;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            msgReturnValue = MessageBoxResult.Cancel;
            Close();
        }

        // window is closed automatic by ESC button or [X] crossbutton
        private void Window_Closed(object sender, System.EventArgs e)
        {
            // None means no button set a result, so the ESC result is used instead.
            if (msgReturnValue == MessageBoxResult.None)
            {
                msgReturnValue = m_escResult;
            }
        }
        #endregion        
    }
}
