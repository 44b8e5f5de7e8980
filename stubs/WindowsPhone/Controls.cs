// Stands in for Silverlight's System.Windows.Controls: the elements that the app's XAML holds, as
// far as the app uses them. Tap() is the host's touch.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                if (content is FrameworkElement old)
                    Kids.Remove(old);
                content = value;
                if (value is FrameworkElement element)
                    Adopt(element);
            }
        }
    }

    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        public virtual void Tap()
        {
            if (IsEnabled)
                Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ButtonBase
    {
        private bool? isChecked = false;

        public event RoutedEventHandler Checked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                bool raise = value == true && isChecked != true;
                isChecked = value;
                if (raise)
                    Checked?.Invoke(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// A tap toggles IsChecked and raises Checked but never raises Click, unlike Silverlight's
        /// CheckBox, whose click both toggles it and raises Click.
        /// </summary>
        public override void Tap()
        {
            if (IsEnabled)
                IsChecked = IsChecked != true;
        }
    }

    /// <summary>
    /// Children of a panel or items of a menu: adding one makes it the owner's child.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.Adopt((FrameworkElement)item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; }
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }

        public Brush Foreground { get; set; }
    }

    public class ProgressBar : Control
    {
        public double Value { get; set; }

        public bool IsIndeterminate { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    /// <summary>
    /// One row per item of ItemsSource, built from ItemTemplate with the item as its DataContext;
    /// rebuilt when the collection changes or ItemsSource is set again.
    /// </summary>
    public class ListBox : Control
    {
        private IEnumerable itemsSource;

        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= Rebuild;
                itemsSource = value;
                if (value is INotifyCollectionChanged changing)
                    changing.CollectionChanged += Rebuild;
                Rebuild(this, null);
            }
        }

        private void Rebuild(object sender, NotifyCollectionChangedEventArgs e)
        {
            Kids.Clear();
            foreach (object item in itemsSource ?? new object[0])
            {
                // With no ItemTemplate set, this throws on any item, unlike Silverlight's ListBox,
                // which then shows each item's ToString text.
                FrameworkElement row = (FrameworkElement)ItemTemplate.LoadContent();
                Adopt(row);
                row.DataContext = item;
            }
        }
    }
}
