// Stands in for the AvalonDock docking library (assembly AvalonDock, served by no registry here):
// plain WPF controls with only the members part 007 uses. Panes are tab controls, panels are
// TabItems of their pane; nothing floats, so docking back just shows the panel again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using AvalonDock.Controls;
using AvalonDock.Layout;

[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock.Layout")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock.Controls")]

namespace AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        public LayoutRoot Layout { get => Content as LayoutRoot; set => Content = value; }

        /// <summary>
        /// Nothing in this stub raises this event. In AvalonDock the manager raises it when a
        /// document is about to close, and setting Cancel keeps the document open.
        /// </summary>
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        private object m_ActiveContent;
        public object ActiveContent
        {
            get => m_ActiveContent;
            set
            {
                if (m_ActiveContent is LayoutContent old && old != value)
                {
                    old.IsActive = false;
                    old.IsLastFocusedDocument = false;
                }
                m_ActiveContent = value;
                if (value is LayoutContent content)
                {
                    content.IsActive = true;
                    content.IsLastFocusedDocument = true;
                }
            }
        }
    }

    public class DocumentClosingEventArgs : CancelEventArgs { }
}

namespace AvalonDock.Controls
{
    /// <summary>A pane: its panels are the tabs.</summary>
    public class LayoutPaneControl : TabControl, ILayoutGroup
    {
        public IEnumerable<object> Children => Items.Cast<object>();
        public int ChildrenCount => Items.Count;
        public void InsertChildAt(int index, object element) => Items.Insert(index, element);
    }
}

namespace AvalonDock.Layout
{
    public interface ILayoutContainer
    {
        IEnumerable<object> Children { get; }
        int ChildrenCount { get; }
    }

    public interface ILayoutGroup : ILayoutContainer
    {
        void InsertChildAt(int index, object element);
    }

    public interface ILayoutUpdateStrategy
    {
        bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer);
        void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);
        bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer);
        void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown);
    }

    public class LayoutRoot : ContentControl { }

    public class LayoutPanel : StackPanel { }

    public class LayoutAnchorablePane : LayoutPaneControl { }

    public class LayoutDocumentPane : LayoutPaneControl { }

    public class LayoutContent : TabItem
    {
        public event PropertyChangingEventHandler PropertyChanging;

        public string ContentId { get; set; }
        public new ILayoutContainer Parent { get; set; }
        /// <summary>
        /// Always false here. In AvalonDock it is true while the content sits in a floating window.
        /// </summary>
        public bool IsFloating => false;

        private bool m_IsActive;
        public bool IsActive
        {
            get => m_IsActive;
            set { Change(nameof(IsActive)); m_IsActive = value; if (value) IsSelected = true; }
        }

        private bool m_IsLastFocusedDocument;
        public bool IsLastFocusedDocument
        {
            get => m_IsLastFocusedDocument;
            set { if (value != m_IsLastFocusedDocument) { Change(nameof(IsLastFocusedDocument)); m_IsLastFocusedDocument = value; } }
        }

        protected void Change(string name) => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(name));
    }

    public class LayoutAnchorable : LayoutContent
    {
        public event EventHandler<CancelEventArgs> Hiding;

        public new bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set
            {
                if (!value && IsVisible)
                {
                    var e = new CancelEventArgs();
                    Hiding?.Invoke(this, e);
                    if (e.Cancel) return;
                }
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Both docking calls only make the panel visible here. In AvalonDock, DockAsDocument moves
        /// the anchorable into a document pane.
        /// </summary>
        public void DockAsDocument() => Visibility = Visibility.Visible;
        public void Dock() => Visibility = Visibility.Visible;
    }

    public class LayoutDocument : LayoutContent { }
}
