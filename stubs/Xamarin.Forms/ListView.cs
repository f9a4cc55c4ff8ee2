// Stand-in for Xamarin.Forms (not served here): templates, cells and the list view, headless.
// A list realizes a row for every item of its source; the host taps an item or reads its row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Headless imitation of the Xamarin.Forms list. Setting ItemsSource or ItemTemplate rebuilds
    /// one realized row per item through TemplatedItems, which also rebuilds when an ungrouped
    /// source raises CollectionChanged. With grouping, each group gets a header and its items are
    /// flattened into the rows. The host reads rows through Items and CellOf and drives a user's
    /// tap with Tap.
    /// </summary>
    public class DataTemplate
    {
        readonly Func<object> _load;
        public DataTemplate(Func<object> loadTemplate) { _load = loadTemplate; }
        public DataTemplate(Type type) { _load = () => Activator.CreateInstance(type); }
        public object CreateContent() => _load();
    }

    public class Cell : Element
    {
        public bool IsEnabled { get; set; } = true;
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;
        public View View { get => _view; set { SetChild(_view, value); _view = value; } }
        public override IEnumerable<Element> LogicalChildren { get { if (_view != null) yield return _view; } }
    }

    // The rows a templated list shows: one realized element per item, bound to that item.
    public sealed class TemplatedItems
    {
        readonly Element _owner;
        readonly Action _setChild;
        INotifyCollectionChanged _watched;
        IEnumerable _source;
        DataTemplate _template;

        public TemplatedItems(Element owner, Action changed = null) { _owner = owner; _setChild = changed; }

        public List<KeyValuePair<object, Element>> Rows { get; } = new List<KeyValuePair<object, Element>>();

        public void Update(IEnumerable source, DataTemplate template)
        {
            if (_watched != null) _watched.CollectionChanged -= OnCollectionChanged;
            _source = source;
            _template = template;
            _watched = source as INotifyCollectionChanged;
            if (_watched != null) _watched.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            Rows.Clear();
            if (_source != null)
                foreach (var item in _source.Cast<object>().ToList())
                    Rows.Add(new KeyValuePair<object, Element>(item, Realize(_template, item)));
            _setChild?.Invoke();
        }

        public Element Realize(DataTemplate template, object item)
        {
            // With no template, this stub makes a Label showing the item's text; a Xamarin.Forms
            // ListView makes a TextCell instead.
            var content = template?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
            content.BindingContext = item;
            content.Parent = _owner;
            return content;
        }

        public Element RowOf(object item) => Rows.FirstOrDefault(r => Equals(r.Key, item)).Value;
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ListView : View
    {
        readonly TemplatedItems _rows;
        readonly List<KeyValuePair<object, Cell>> _headers = new List<KeyValuePair<object, Cell>>();
        IEnumerable _itemsSource;
        DataTemplate _itemTemplate;

        public ListView() { _rows = new TemplatedItems(this); }

        public bool IsGroupingEnabled { get; set; }
        public bool HasUnevenRows { get; set; }
        public int RowHeight { get; set; } = -1;
        /// <summary>
        /// A plain property here: a tap neither sets it nor raises ItemSelected, unlike
        /// Xamarin.Forms, where a tap selects the item.
        /// </summary>
        public object SelectedItem { get; set; }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IEnumerable ItemsSource { get => _itemsSource; set { _itemsSource = value; Realize(); } }
        public DataTemplate ItemTemplate { get => _itemTemplate; set { _itemTemplate = value; Realize(); } }

        void Realize()
        {
            _headers.Clear();
            if (!IsGroupingEnabled || _itemsSource == null) { _rows.Update(_itemsSource, _itemTemplate); return; }
            var items = new List<object>();
            foreach (var group in _itemsSource)
            {
                _headers.Add(new KeyValuePair<object, Cell>(group, (Cell)_rows.Realize(GroupHeaderTemplate, group)));
                items.AddRange(((IEnumerable)group).Cast<object>());
            }
            _rows.Update(items, _itemTemplate);
        }

        // The items the list shows, in order, and the realized row (cell) of one of them.
        public IReadOnlyList<object> Items => _rows.Rows.Select(r => r.Key).ToList();
        public IReadOnlyList<object> Groups => _headers.Select(h => h.Key).ToList();
        public Cell CellOf(object item) => (Cell)_rows.RowOf(item);
        public Cell HeaderOf(object group) => _headers.FirstOrDefault(h => Equals(h.Key, group)).Value;

        public override IEnumerable<Element> LogicalChildren
            => _headers.Select(h => (Element)h.Value).Concat(_rows.Rows.Select(r => r.Value));

        /// <summary>
        /// Does nothing in this stub; Xamarin.Forms scrolls the list to bring the item to the given
        /// position.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }

        // A user's tap on an item's row: nothing on a list the user cannot reach or on a disabled row.
        public bool Tap(object item)
        {
            var cell = CellOf(item);
            if (!CanInteract || cell == null || !cell.IsEnabled) return false;
            object group = null;
            if (IsGroupingEnabled) group = _headers.Select(h => h.Key).FirstOrDefault(g => ((IEnumerable)g).Cast<object>().Contains(item));
            Forms.Gesture(() => ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item, Items.ToList().IndexOf(item))));
            return true;
        }
    }
}
