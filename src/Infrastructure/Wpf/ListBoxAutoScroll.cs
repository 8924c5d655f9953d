/*
 * Attached behaviour that keeps a ListBox scrolled to its last item. Setting IsEnabled to true
 * subscribes to ItemsSource replacement, Loaded, Unloaded and SizeChanged, and hooks the current
 * collection's CollectionChanged; each of these triggers a deferred scroll. The hooked collection
 * and its handler are stored in two private attached properties on the list box, so Detach can
 * later remove exactly that delegate. Setting IsEnabled back to false undoes every subscription.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Detour.Infrastructure.Wpf;

public static class ListBoxAutoScroll
{
    private static readonly DependencyPropertyDescriptor ItemsSourceDescriptor =
        DependencyPropertyDescriptor.FromProperty(
            ItemsControl.ItemsSourceProperty,
            typeof(ListBox));

    private static readonly DependencyProperty CollectionProperty =
        DependencyProperty.RegisterAttached(
            "SubscribedCollection",
            typeof(INotifyCollectionChanged),
            typeof(ListBoxAutoScroll));

    private static readonly DependencyProperty HandlerProperty =
        DependencyProperty.RegisterAttached(
            "CollectionChangedHandler",
            typeof(NotifyCollectionChangedEventHandler),
            typeof(ListBoxAutoScroll));

    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(ListBoxAutoScroll),
            new PropertyMetadata(false, OnIsEnabledChanged));

    public static bool GetIsEnabled(DependencyObject obj) =>
        (bool)obj.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject obj, bool value) =>
        obj.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ListBox listBox)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            // AddValueChanged holds the list box strongly until RemoveValueChanged. Setting the
            // property back to false releases it, and so does unloading until the next load.
            ItemsSourceDescriptor.AddValueChanged(listBox, OnItemsSourceChanged);
            listBox.Loaded += OnListBoxLoaded;
            listBox.Unloaded += OnListBoxUnloaded;
            listBox.SizeChanged += OnListBoxSizeChanged;
            AttachAndScroll(listBox);
            return;
        }

        // Turning the behaviour off removes everything that enabling added and releases the list
        // box from the descriptor.
        ItemsSourceDescriptor.RemoveValueChanged(listBox, OnItemsSourceChanged);
        listBox.Loaded -= OnListBoxLoaded;
        listBox.Unloaded -= OnListBoxUnloaded;
        listBox.SizeChanged -= OnListBoxSizeChanged;
        Detach(listBox);
    }

    private static void OnListBoxLoaded(object sender, RoutedEventArgs e)
    {
        var listBox = (ListBox)sender;
        // Removed first, so a box enabled before its first load is not subscribed twice.
        ItemsSourceDescriptor.RemoveValueChanged(listBox, OnItemsSourceChanged);
        ItemsSourceDescriptor.AddValueChanged(listBox, OnItemsSourceChanged);
        // Unloaded detached the collection, so a new load hooks whatever ItemsSource is current.
        AttachAndScroll(listBox);
    }

    private static void OnListBoxUnloaded(object sender, RoutedEventArgs e)
    {
        var listBox = (ListBox)sender;
        ItemsSourceDescriptor.RemoveValueChanged(listBox, OnItemsSourceChanged);
        Detach(listBox);
    }

    private static void OnListBoxSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A resize can push the last item out of view, so it is scrolled back.
        ScrollToEnd((ListBox)sender);
    }

    private static void OnItemsSourceChanged(object? sender, EventArgs e)
    {
        if (sender is ListBox listBox)
        {
            AttachAndScroll(listBox);
        }
    }

    private static void AttachAndScroll(ListBox listBox)
    {
        // Detaching first means a replaced ItemsSource keeps no handler on the old collection, and
        // a repeated call never hooks one collection twice.
        Detach(listBox);

        if (listBox.ItemsSource is not INotifyCollectionChanged collection)
        {
            // A source without change notifications, such as an array, is only scrolled on load,
            // resize or source replacement.
            ScrollToEnd(listBox);
            return;
        }

        // The handler captures the list box, so the collection keeps it reachable until Detach
        // unhooks it.
        NotifyCollectionChangedEventHandler handler = (_, _) => ScrollToEnd(listBox);
        collection.CollectionChanged += handler;
        listBox.SetValue(CollectionProperty, collection);
        listBox.SetValue(HandlerProperty, handler);
        ScrollToEnd(listBox);
    }

    private static void Detach(ListBox listBox)
    {
        if (listBox.GetValue(HandlerProperty) is not NotifyCollectionChangedEventHandler handler)
        {
            return;
        }

        if (listBox.GetValue(CollectionProperty) is INotifyCollectionChanged collection)
        {
            collection.CollectionChanged -= handler;
        }

        listBox.ClearValue(HandlerProperty);
        listBox.ClearValue(CollectionProperty);
    }

    private static void ScrollToEnd(ListBox listBox)
    {
        // Loaded priority runs the scroll after pending layout work, so the newly added item has a
        // container to scroll to.
        listBox.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(() =>
            {
                if (listBox.Items.Count == 0)
                {
                    return;
                }

                // ScrollIntoView brings the last item into view, and ScrollToEnd on the template's
                // ScrollViewer then moves the viewer to its maximum offset as well.
                listBox.UpdateLayout();
                listBox.ScrollIntoView(listBox.Items[listBox.Items.Count - 1]);

                ScrollViewer? viewer = FindVisualChild<ScrollViewer>(listBox);
                viewer?.ScrollToEnd();
            }));
    }

    /// <summary>
    /// A depth-first search that returns the first ScrollViewer met in the visual tree, or null
    /// before the template is applied.
    /// </summary>
    private static T? FindVisualChild<T>(DependencyObject parent)
        where T : DependencyObject
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            if (child is T typed)
            {
                return typed;
            }

            T? nested = FindVisualChild<T>(child);
            if (nested is not null)
            {
                return nested;
            }
        }

        return default;
    }
}
