using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.SplashScr
{
    /// <summary>
    /// Derived Form implementation that shows a bitmap with a status line, optionally with a fade effect,
    /// while the application starts
    /// </summary>
    public class SplashScreen : Form, IDisposable
    {
        #region member variables

        private System.ComponentModel.IContainer components;

        //bitmap handling
        private int m_StatusTextBoxHeight = 29;
        private int m_StatusTextPadding = 6;
        private int m_DistanceBeteenImageAndTextBox;
        private int m_BorderThickness;


        //Hook into AppDomain for assembly load notification
        private bool m_ShowAssemblyLoad = false;
        private AppDomain m_CurrentDomain = null;

        // background image
        private Image m_BGImage = null;
        /// <summary>
        /// Static, so this setting is shared by every SplashScreen instance.
        /// </summary>
        private static bool m_FadeInOut = false;
        private static Color m_TransparentColor = Color.Transparent;
        // Thread for form
        private Thread m_SplashScreenThread;

        //Status Display
        private string m_Status = String.Empty;

        //Controls
        private Label m_StatusLabel;

        //Timer driving the fade in/out of the form
        private System.Windows.Forms.Timer m_SplashTimer;

        //true while fading in, false while fading out
        private bool m_FadeMode;

        #endregion member variables

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SplashScreen()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        #endregion constructor

        #region properties

        /// <summary>
        /// Get or Set whether loaded assemblies are reported in the status line
        /// </summary>
        public bool ShowAssemblyLoad
        {
            get
            {
                return m_ShowAssemblyLoad;
            }
            set
            {
                m_ShowAssemblyLoad = value;
                if (m_ShowAssemblyLoad)
                {
                    m_CurrentDomain = System.AppDomain.CurrentDomain;
                    // Each assignment of true subscribes the handler again, so setting it twice
                    // reports every assembly twice until the handlers are removed.
                    m_CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(asmLoadHandler);
                }
            }
        }

        /// <summary>
        /// The setter stores the text first, so UpdateStatus reads the new value through the
        /// getter.
        /// </summary>
        public string SetStatus
        {
            get
            {
                return m_Status;
            }
            set
            {
                m_Status = value;
                // Status can be set from any thread; a label update from outside the splash thread
                // is marshalled with a blocking Invoke.
                if (m_StatusLabel.InvokeRequired)
                {
                    UpdateLabel updateLvs = new UpdateLabel(this.UpdateStatus);
                    Invoke(updateLvs);
                }
                else
                {
                    UpdateStatus();
                }
            }
        }

        public void SetBackgroundImageFromResource(string resourceName)
        {
            Stream bitmapStream;
            bitmapStream = HelperUtils.GetResourceStream(resourceName);
            SetBackgroundImageFromStream(bitmapStream);
        }

        public void SetBackgroundImageFromStream(Stream rs)
        {
            var img = new Bitmap(rs);
            int originalImageHeight = img.Size.Height;
            int originalImageWidth = img.Size.Width;
            // The border fields are never assigned here, so they stay 0 unless set elsewhere; the
            // image then fills the form with no frame.
            this.Width = originalImageWidth + m_BorderThickness * 2;
            // Total height is the image plus a border above and below it, the gap, and the status
            // box with its own border above and below. With a 10px border, a 6px gap and a 200px
            // image: 200 + 20 + 20 + 6 + 29 = 275.
            this.Height = originalImageHeight + (m_BorderThickness * 2) + m_BorderThickness * 2 + m_DistanceBeteenImageAndTextBox + m_StatusTextBoxHeight;
            Bitmap bitmap = new Bitmap(this.Width, this.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            // Areas left in the transparent color become see-through once TransparentColor is
            // applied as the TransparencyKey, so the gap between picture and status box shows the
            // desktop.
            graphics.FillRectangle(new SolidBrush(m_TransparentColor), 0, 0, Width, Height);
            SolidBrush backgroundBrush = new SolidBrush(System.Drawing.SystemColors.ActiveBorder);
            int backgroundWidth = originalImageWidth + m_BorderThickness * 2;
            int backgroundHeight = originalImageHeight + m_BorderThickness * 2;
            graphics.FillRectangle(backgroundBrush, 0, 0, backgroundWidth, backgroundHeight);
            // The second bordered strip starts below the gap and is m_StatusTextBoxHeight plus two
            // borders tall, which fills the height computed above exactly.
            graphics.FillRectangle(backgroundBrush, 0, backgroundHeight + m_DistanceBeteenImageAndTextBox, backgroundWidth, m_StatusTextBoxHeight + m_BorderThickness * 2);
            SolidBrush statusBoxBrush = new SolidBrush(System.Drawing.SystemColors.Window);
            int statusBoxPosidtionY = backgroundHeight + m_DistanceBeteenImageAndTextBox + m_BorderThickness;
            graphics.FillRectangle(statusBoxBrush, m_BorderThickness, statusBoxPosidtionY, originalImageWidth, m_StatusTextBoxHeight);
            graphics.DrawImage(img, m_BorderThickness, m_BorderThickness, originalImageWidth, originalImageHeight);
            SetBackgroundImage = bitmap;
            // The label is placed over the white status box so the status text lines up with the
            // painted frame.
            m_StatusLabel.Location = new Point(m_BorderThickness, statusBoxPosidtionY);
            m_StatusLabel.Size = new Size(originalImageWidth, m_StatusTextBoxHeight);
            m_StatusLabel.Padding = new Padding(m_StatusTextPadding, 0, m_StatusTextPadding, 0);
        }

        /// <summary>
        /// Get or Set the background image shown
        /// </summary>
        public Image SetBackgroundImage
        {
            get
            {
                return m_BGImage;
            }
            set
            {
                m_BGImage = value;
                if (value != null)
                {
                    this.BackgroundImage = m_BGImage;
                    // ClientSize follows the image so the painted frame and the label position
                    // match the window exactly.
                    this.ClientSize = this.BackgroundImage.Size;
                }
            }
        }

        /// <summary>
        /// Get or Set the background color used for transparency of image (bitmap only, no gif)
        /// </summary>
        public Color TransparentColor
        {
            get
            {
                return m_TransparentColor;
            }
            set
            {
                m_TransparentColor = value;
                if (m_TransparentColor != Color.Empty)
                    this.TransparencyKey = m_TransparentColor;
            }
        }

        /// <summary>
        /// Get or Set the fade in/out property
        /// </summary>
        public bool SetFade
        {
            get
            {
                return m_FadeInOut;
            }
            set
            {
                m_FadeInOut = value;
                // Opacity runs from 0.0 to 1.0; any value of 1 or more is shown fully opaque.
                // Fading starts from 0 and counts up in the timer.
                this.Opacity = value ? 0 : 100;
            }
        }
        #endregion properties

        #region event and delegates

        //delegate for UI update
        private delegate void CloseSplash();
        private delegate void UpdateLabel();

        #endregion event and delegates

        #region methods

        /// <summary>
        /// Close the splash screen
        /// </summary>
        public new void Dispose()
        {
            CloseSplashScreen();
        }

        /// <summary>
        /// Fading out steps faster than fading in, so closing is quicker than appearing.
        /// </summary>
        private const double m_OpacityDecrement = 0.08;
        private const double m_OpacityIncrement = 0.05;
        private const int m_TimerInterval = 50;

        /// <summary>
        /// Start thread for showing the form
        /// </summary>
        public void ShowSplashScreen()
        {
            // The form gets its own message loop on this thread, so it keeps painting while the
            // main thread is busy loading.
            m_SplashScreenThread = new Thread(new ThreadStart(ShowForm));
            // As a background thread it cannot keep the process alive if the splash is never
            // closed.
            m_SplashScreenThread.IsBackground = true;
            m_SplashScreenThread.Name = "SplashScreenThread";
            m_SplashScreenThread.Start();
        }

        /// <summary>
        /// Show the form
        /// </summary>
        private void ShowForm()
        {
            Activate();
            // Blocks until the form closes; all later UI calls on this form must reach this
            // thread.
            Application.Run(this);
        }

        private void UpdateStatus()
        {
            m_StatusLabel.Text = SetStatus;
        }

        private void SplashTimer_Tick(object sender, EventArgs e)
        {
            if (m_FadeMode)
            {
                // At +0.05 every 50 ms, going from 0 to fully opaque takes about 20 ticks, or
                // roughly one second.
                if (Opacity < 1.0)
                {
                    Opacity += m_OpacityIncrement;
                }
                else
                {
                    m_SplashTimer.Stop();
                }
            }
            else
            {
                if (Opacity > 0.0)
                {
                    // At -0.08 per tick, fading out takes about 13 ticks, or roughly 0.65 s.
                    Opacity -= m_OpacityDecrement;
                }
                else
                {
                    // Stop the fade and dispose the form directly on the UI thread.
                    m_SplashTimer.Stop();
                    base.Dispose();
                }
            }
        }

        #region designer
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            m_StatusLabel = new Label();
            m_SplashTimer = new System.Windows.Forms.Timer(components);
            m_SplashTimer.Tick += new EventHandler(SplashTimer_Tick);
            SuspendLayout();
            //
            // StatusLabel
            //
            m_StatusLabel.BackColor = Color.Transparent;
            m_StatusLabel.Location = new Point(59, 135);
            m_StatusLabel.Name = "StatusLabel";
            m_StatusLabel.Size = new Size(100, 23);
            m_StatusLabel.TabIndex = 1;
            m_StatusLabel.TextAlign = ContentAlignment.MiddleLeft;
            m_StatusLabel.ForeColor = SystemColors.GrayText;
            //
            // SplashScreen
            //
            this.ClientSize = new Size(292, 273);
            this.Controls.Add(m_StatusLabel);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "SplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(SplashScreen_Load);
            ResumeLayout(false);
        }
        #endregion designer

        private void SplashScreen_Load(Object sender, System.EventArgs e)
        {
            if (SetFade)
            {
                //if we are using fade in/out on launch then start it - else do not start the timer
                this.m_FadeMode = true;
                // The fade-out in HideSplash reuses this interval and does not set it again.
                this.m_SplashTimer.Interval = m_TimerInterval;
                this.m_SplashTimer.Start();
            }
        }
        /// <summary>
        /// Hide the form
        /// </summary>
        private void HideSplash()
        {
            if (SetFade)
            {
                //if we are using fade in/out on exit then start it - else just close the form
                this.m_FadeMode = false;
                this.m_SplashTimer.Start();
            }
            else
                base.Dispose();

        }

        /// <summary>
        /// Close splash screen if open.
        /// </summary>
        public void CloseSplashScreen()
        {
            if (this.InvokeRequired)
            {
                CloseSplash invoker = new CloseSplash(HideSplash);
                Invoke(invoker);
                // The AssemblyLoad handler is removed only on the cross-thread path. Otherwise the
                // handler stays attached after the form closes.
                if (this.m_CurrentDomain != null)
                {
                    this.m_CurrentDomain.AssemblyLoad -= new AssemblyLoadEventHandler(asmLoadHandler);
                    this.m_CurrentDomain = null;
                }
            }
            else
            {
                HideSplash();

            }
        }

        /// <summary>
        /// Event handler to be notified when an assembly is loading
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void asmLoadHandler(object sender, AssemblyLoadEventArgs args)
        {
            // This runs on whichever thread loads the assembly, so the SetStatus marshalling is
            // needed here.
            SetStatus = Resources.IDS_SPLASH_LOADING_ASSEMBLY + ": " + args.LoadedAssembly.GetName().Name + " ...";
        }

        #endregion methods

    }
}
