// Stand-in for the phone's System.Windows.Controls (and .Primitives) types the app uses: controls with templates
// (applied when the control enters the live tree), content, panels with children, text and image elements.
// Nothing is measured or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public class Control : FrameworkElement
    {
        private FrameworkElement templateRoot;

        public ControlTemplate Template { get; set; }
        protected object DefaultStyleKey { get; set; }
        public Brush Foreground { get; set; }
        public FontFamily FontFamily { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsTabStop { get; set; } = true;

        internal bool HasTemplateRoot
        {
            get { return templateRoot != null; }
        }

        /// <summary>Builds the template's elements under the control and calls OnApplyTemplate (once).</summary>
        public bool ApplyTemplate()
        {
            if (Template == null || templateRoot != null)
            {
                return false;
            }
            templateRoot = Template.Build();
            OnTemplateApplying();
            AttachVisualChild(templateRoot);
            OnApplyTemplate();
            return true;
        }

        internal virtual void OnTemplateApplying()
        {
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return templateRoot == null ? null : templateRoot.FindName(childName) as DependencyObject;
        }

        internal override void EnterLiveTree()
        {
            ApplyTemplate();
            base.EnterLiveTree();
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        protected virtual void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
        }
    }

    /// <summary>Without a template the content (if an element) is the control's visual child; with one, the template shows it.</summary>
    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get
            {
                return content;
            }
            set
            {
                var oldContent = content;
                content = value;
                if (!HasTemplateRoot)
                {
                    DetachVisualChild(oldContent as UIElement);
                    AttachVisualChild(value as UIElement);
                }
                OnContentChanged(oldContent, value);
            }
        }

        internal override void OnTemplateApplying()
        {
            DetachVisualChild(content as UIElement);
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }
    }

    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        private object content;

        public object Content
        {
            get
            {
                return content;
            }
            set
            {
                DetachVisualChild(content as UIElement);
                content = value;
                AttachVisualChild(value as UIElement);
            }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get
            {
                return content;
            }
            set
            {
                DetachVisualChild(content);
                content = value;
                AttachVisualChild(value);
            }
        }
    }

    /// <summary>The children of a panel: adding one makes it the panel's visual child.</summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.AttachVisualChild(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.DetachVisualChild(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            owner.DetachVisualChild(this[index]);
            base.SetItem(index, item);
            owner.AttachVisualChild(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
            {
                owner.DetachVisualChild(item);
            }
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        protected Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);

        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }
    }

    public sealed class RowDefinition : DependencyObject
    {
    }

    public sealed class ColumnDefinition : DependencyObject
    {
    }

    public class Grid : Panel
    {
        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public IList<RowDefinition> RowDefinitions { get; private set; }
        public IList<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), null);

        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    public sealed class Border : FrameworkElement
    {
    }

    public sealed class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    [ContentProperty("Text")]
    public sealed class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            Inlines = new InlineCollection();
        }

        /// <summary>
        /// In this stub, Text and Inlines are independent, unlike the phone's TextBlock, where
        /// setting Text replaces Inlines with one Run holding that text.
        /// </summary>
        public string Text { get; set; } = string.Empty;
        public InlineCollection Inlines { get; private set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string text = string.Empty;

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value ?? string.Empty;
                if (TextChanged != null)
                {
                    TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
                }
            }
        }

        public event TextChangedEventHandler TextChanged;
    }

    [ContentProperty("Blocks")]
    public class RichTextBox : Control
    {
        private readonly TextPointer contentStart = new TextPointer(0);
        private readonly TextPointer contentEnd = new TextPointer(0);

        public RichTextBox()
        {
            Blocks = new BlockCollection();
        }

        public BlockCollection Blocks { get; private set; }
        public bool IsReadOnly { get; set; }

        public TextPointer ContentStart
        {
            get { return contentStart; }
        }

        /// <summary>
        /// In this stub, ContentEnd stays at offset 0, the same position as ContentStart, whatever
        /// Blocks holds; in the phone's RichTextBox it follows the end of the content.
        /// </summary>
        public TextPointer ContentEnd
        {
            get { return contentEnd; }
        }
    }

    public class ProgressBar : RangeBase
    {
        public bool IsIndeterminate { get; set; }
    }

    public class Button : ButtonBase
    {
    }

    /// <summary>The items of an items control, in order.</summary>
    public sealed class ItemCollection : Collection<object>
    {
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        /// <summary>
        /// This stub never sets Items, so it is null; the phone's ItemsControl always has a
        /// collection here.
        /// </summary>
        public ItemCollection Items { get; private set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace System.Windows.Controls.Primitives
{
    public abstract class RangeBase : Control
    {
        public double Value { get; set; }
    }

    /// <summary>A button (nothing presses it here).</summary>
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
    }

    /// <summary>An item control with a current selection; changing it raises SelectionChanged.</summary>
    public abstract class Selector : ItemsControl
    {
        private int selectedIndex = -1;

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                var removed = SelectedItem;
                selectedIndex = value;
                var added = SelectedItem;
                if (!Equals(removed, added) && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs(removed == null ? new object[0] : new[] { removed }, added == null ? new object[0] : new[] { added }));
                }
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }

    /// <summary>A popup: while open, its child is a live tree of its own (Loaded is raised).</summary>
    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        private UIElement child;
        private bool isOpen;

        public UIElement Child
        {
            get
            {
                return child;
            }
            set
            {
                DetachVisualChild(child);
                child = value;
                AttachVisualChild(value);
            }
        }

        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                if (isOpen == value)
                {
                    return;
                }
                isOpen = value;
                if (value)
                {
                    EnterLiveTree();
                }
                else
                {
                    LeaveLiveTree();
                }
                var handler = value ? Opened : Closed;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler Opened;
        public event EventHandler Closed;
    }
}
