using System;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// This class defines the dialog used to display progress
    /// </summary>
    public partial class ProgressDialog : Window, IDisposable
    {
        public ProgressDialog()
        {
            InitializeComponent();
            ExtraInitializeComponent();
            // The window starts at screen centre regardless of its owner.
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// The wait cursor applies over this dialog itself; the owner gets its own via the Owner
        /// setter.
        /// </summary>
        void ExtraInitializeComponent()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
        }

        Window m_Owner;
        System.Windows.Input.Cursor OwnerCursor;

        /// <summary>
        /// This property sets the owner window of this dialog
        /// </summary>
        public new Window Owner 
        { 
            get
            {
               return m_Owner;
            }

            set
            {
                m_Owner = value;
                // Hides Window.Owner so assigning an owner also saves its cursor and shows the
                // wait cursor on it.
                base.Owner = m_Owner;
                if (m_Owner != null)
                {
                    // Only the first cursor seen is saved, so setting Owner again does not store
                    // the wait cursor as the one to restore.
                    if (OwnerCursor == null)
                    {
                        OwnerCursor = m_Owner.Cursor;
                    }
                    m_Owner.Cursor = System.Windows.Input.Cursors.Wait;
                }
            }
        }

        /// <summary>
        /// This property sets the increment size used when stepping the progress bar
        /// </summary>
        public double ProgressIncrement
        {
            get
            {
                return m_iProgressStep;
            }

            set
            {
                m_iProgressStep = value;
            }
        }

        double m_iProgressStep = 1;

        /// <summary>
        /// This method advances the progress bar
        /// </summary>
        void Progress()
        {
            // Nothing clamps the result; the ProgressBar limits Value to its Maximum of 100.
            MainProgessBar.Value += m_iProgressStep;
            this.UpdateLayout();
        }

        void ProgressTo(double Progress)
        {
            // The bar only moves forward; a lower value is ignored.
            if (MainProgessBar.Value < Progress)
            {
                MainProgessBar.Value = Progress;
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// This method advances the progress bar to the end
        /// </summary>
        void ProgressComplete()
        {
            if (Owner != null)
            {
                Owner.Cursor = OwnerCursor;
            }

            // The bar's Maximum is fixed at 100, whatever ProgressMaximum holds.
            MainProgessBar.Value = 100;
            this.UpdateLayout();
            // Closing raises OnClosing, which restores the owner cursor again.
            Close();
        }

        void MainOperationText(string Text)
        {
            MainText.Text = TextFormat.ReformatSpecialChars(Text);
            this.UpdateLayout();
        }

        void SubOperationText(string Text)
        {
            CurrentOperationText.Text = TextFormat.ReformatSpecialChars(Text);
            this.UpdateLayout();
        }

        /// <summary>
        /// The delegate associated with the ProgressStep() method
        /// </summary>
        public delegate void StepUpInvoker();
        public delegate void StepToInvoker(double val);

        /// <summary>
        /// The ProgressStepTo() method is called thread safe to move the progress bar to the given
        /// value, if it is beyond the current one
        /// </summary>
        public void ProgressStepTo(double val)
        {
            // Invoke is synchronous, so a worker thread waits until the UI thread has rendered the
            // new value.
            Dispatcher.Invoke(DispatcherPriority.Render, new StepToInvoker(ProgressTo), val);
        }

        /// <summary>
        /// The ProgressStep() method is called thread safe to increment the progress bar by the amount specified
        /// in the ProgressIncrement property. Each call to ProgressStep() will progress the status bar by this 
        /// amount
        /// </summary>
        public void ProgressStep()
        {
            Dispatcher.Invoke(DispatcherPriority.Render, (StepUpInvoker)Progress);
        }

        /// <summary>
        /// This method is called to advance the progress bar to the end, and then close itself.
        /// </summary>
        public void ProgressStepComplete()
        {
            Dispatcher.Invoke(DispatcherPriority.Render, (StepUpInvoker)ProgressComplete);
        }

        /// <summary>
        /// The delegate associated with SetMainOperationText() and SetSubOperationText()
        /// </summary>
        public delegate void SetTextInvoker(string Text);

        /// <summary>
        /// The SetMainOperationText() method is called thread safe to define a status message
        /// for the current overall operation displayed by this dialog
        /// </summary>
        /// <param name="Text">A text string to display describing the operation currently being run</param>
        public void SetMainOperationText(string Text)
        {
            Dispatcher.Invoke(DispatcherPriority.Render, new SetTextInvoker(MainOperationText), Text);
        }

        /// <summary>
        /// The SetSubOperationText() method is called thread safe to define a second status message
        /// for the current operation displayed by this dialog
        /// </summary>
        /// <param name="Text">A text string to display describing the suboperation currently being run</param>
        public void SetSubOperationText(string Text)
        {
            Dispatcher.Invoke(DispatcherPriority.Render, new SetTextInvoker(SubOperationText), Text);
        }

        // revert the cursor back to it's previous value when the dialog is closed
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (Owner != null)
            {
                Owner.Cursor = OwnerCursor;
            }
        }

        double m_ProgressMaximum = 100;

        public double ProgressMaximum
        {
            get { return m_ProgressMaximum; }
            set 
            {
                m_ProgressMaximum = value;
                // Converts a step count into percent: 250 steps give 0.4 per ProgressStep, so 250
                // calls reach 100. A value of 0 yields an infinite increment.
                ProgressIncrement = 100.0 / m_ProgressMaximum; 
            }
        }

        public void Dispose()
        {
            Close();
        }

        public void AsyncDispose()
        {
            // Safe to call from a worker thread, unlike Dispose, which must run on the UI thread.
            Dispatcher.Invoke(() => Close());
        }
    }
}
