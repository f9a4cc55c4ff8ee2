// Stand-in for Syncfusion's SfListView (Syncfusion.ListView.XForms; paid, not served here): a headless list of
// templated rows, used by the pages' menu strip. Tap(item) is the user's tap on an item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    public class SfListView : View
    {
        readonly TemplatedItems _rows;
        IEnumerable _itemsSource;
        DataTemplate _itemTemplate;

        public SfListView() { _rows = new TemplatedItems(this); }

        public IEnumerable ItemsSource { get => _itemsSource; set { _itemsSource = value; _rows.Update(value, _itemTemplate); } }
        public DataTemplate ItemTemplate { get => _itemTemplate; set { _itemTemplate = value; _rows.Update(_itemsSource, value); } }
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IReadOnlyList<object> Items => _rows.Rows.Select(r => r.Key).ToList();
        public override IEnumerable<Element> LogicalChildren => _rows.Rows.Select(r => r.Value);

        public bool Tap(object item)
        {
            if (!CanInteract || _rows.RowOf(item) == null) return false;
            Forms.Gesture(() => ItemTapped?.Invoke(this, new ItemTappedEventArgs(item)));
            return true;
        }
    }
}
