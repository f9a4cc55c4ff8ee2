// Stand-in for CarouselView.FormsPlugin (not served here): a headless carousel of templated items; Position is
// the item shown.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : View
    {
        readonly TemplatedItems _rows;
        IEnumerable _itemsSource;
        DataTemplate _itemTemplate;

        public CarouselViewControl() { _rows = new TemplatedItems(this); }

        public IEnumerable ItemsSource { get => _itemsSource; set { _itemsSource = value; _rows.Update(value, _itemTemplate); } }
        public DataTemplate ItemTemplate { get => _itemTemplate; set { _itemTemplate = value; _rows.Update(_itemsSource, value); } }
        public int Position { get; set; }

        public override IEnumerable<Element> LogicalChildren => _rows.Rows.Select(r => r.Value);
    }
}
