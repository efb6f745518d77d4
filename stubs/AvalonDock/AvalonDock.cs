// Build-only stand-in for AvalonDock, which is not served here. It holds only the types and
// properties that the front end's XAML uses, so that the XAML compiles; it lays nothing out.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using AvalonDock.Layout;

namespace AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : Control
    {
        public static readonly DependencyProperty DocumentsSourceProperty =
            DependencyProperty.Register("DocumentsSource", typeof(IEnumerable), typeof(DockingManager));

        public static readonly DependencyProperty ActiveContentProperty =
            DependencyProperty.Register("ActiveContent", typeof(object), typeof(DockingManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Only stored: the library makes and shows a document for each item, and this stub shows
        /// none.
        /// </summary>
        public IEnumerable DocumentsSource
        {
            get { return (IEnumerable)GetValue(DocumentsSourceProperty); }
            set { SetValue(DocumentsSourceProperty, value); }
        }

        /// <summary>
        /// Unlike the library, nothing here changes it when the user switches documents.
        /// </summary>
        public object ActiveContent
        {
            get { return GetValue(ActiveContentProperty); }
            set { SetValue(ActiveContentProperty, value); }
        }

        public LayoutRoot Layout { get; set; }

        public DataTemplate LayoutItemTemplate { get; set; }

        public DataTemplate DocumentHeaderTemplate { get; set; }
    }
}

namespace AvalonDock.Layout
{
    [ContentProperty("RootPanel")]
    public class LayoutRoot
    {
        public LayoutPanel RootPanel { get; set; }
    }

    [ContentProperty("Children")]
    public class LayoutPanel
    {
        public Orientation Orientation { get; set; }

        public Collection<object> Children { get; } = new Collection<object>();
    }

    [ContentProperty("Children")]
    public class LayoutDocumentPane
    {
        public Collection<object> Children { get; } = new Collection<object>();
    }

    [ContentProperty("Children")]
    public class LayoutAnchorablePane
    {
        public GridLength DockHeight { get; set; }

        public Collection<LayoutAnchorable> Children { get; } = new Collection<LayoutAnchorable>();
    }

    [ContentProperty("Content")]
    public class LayoutAnchorable
    {
        public string Title { get; set; }

        public object Content { get; set; }
    }
}
