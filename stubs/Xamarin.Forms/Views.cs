// Stand-in for Xamarin.Forms (not served here): views, layouts, gestures and behaviours, headless.
// The public methods Click, Tap, Type, Choose and Focus are the user's gestures the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// Headless imitation of Xamarin.Forms views and layouts, plus gesture methods that the host
    /// calls in place of a user. Most of these check CanInteract, which walks up the parents
    /// looking for a hidden or disabled element or a disabled cell, and then raise their events
    /// through Forms.Gesture. Typing adds one character at a time, so TextChanged fires once per
    /// character. Pickers unfocus after a choice. Taps and pinches go to the nearest reachable
    /// view, from here up, that has a matching recognizer.
    /// </summary>
    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }

    public class VisualElement : Element
    {
        static VisualElement s_focused;
        ElementCollection<Behavior> _behaviors;

        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public bool IsFocused { get; private set; }
        public double HeightRequest { get; set; } = -1;
        public double WidthRequest { get; set; } = -1;
        public Color BackgroundColor { get; set; } = Color.Default;
        public double Scale { get; set; } = 1;
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public double Width { get; } = -1; // headless: never laid out
        public double Height { get; } = -1;
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public IList<Behavior> Behaviors => _behaviors ?? (_behaviors = new BehaviorCollection(this));

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        // What a user can reach: this element and all its ancestors are visible and enabled.
        public bool CanInteract
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is VisualElement v && (!v.IsVisible || !v.IsEnabled)) return false;
                    else if (e is Cell c && !c.IsEnabled) return false;
                return true;
            }
        }

        public bool Focus()
        {
            if (!CanInteract) return false;
            if (IsFocused) return true;
            Forms.Gesture(() =>
            {
                if (s_focused != null && s_focused != this) s_focused.Unfocus();
                s_focused = this;
                IsFocused = true;
                Focused?.Invoke(this, new FocusEventArgs(this, true));
            });
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            IsFocused = false;
            if (s_focused == this) s_focused = null;
            Forms.Gesture(() => Unfocused?.Invoke(this, new FocusEventArgs(this, false)));
        }

        sealed class BehaviorCollection : ElementCollection<Behavior>
        {
            readonly VisualElement _owner;
            public BehaviorCollection(VisualElement owner) : base(null) { _owner = owner; }
            protected override void InsertItem(int index, Behavior item) { base.InsertItem(index, item); item.AttachTo(_owner); }
            protected override void RemoveItem(int index) { this[index].DetachFrom(_owner); base.RemoveItem(index); }
        }
    }

    public class View : VisualElement
    {
        ElementCollection<IGestureRecognizer> _gestures;
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public IList<IGestureRecognizer> GestureRecognizers => _gestures ?? (_gestures = new ElementCollection<IGestureRecognizer>(this));

        // The nearest view from here up that the user can reach and that has recognizers of this kind, or null.
        View Recognizing<T>() where T : IGestureRecognizer
        {
            if (!CanInteract) return null;
            for (Element e = this; e != null; e = e.Parent)
                if (e is View v && v._gestures != null && v._gestures.OfType<T>().Any()) return v;
            return null;
        }

        // A user's tap: the nearest view from here up that recognizes taps handles it.
        public bool Tap()
        {
            var v = Recognizing<TapGestureRecognizer>();
            if (v == null) return false;
            // Every tap recognizer on that view fires on a single tap, whatever its
            // NumberOfTapsRequired; in Xamarin.Forms, a recognizer that needs two taps ignores a
            // single one.
            Forms.Gesture(() => { foreach (var t in v._gestures.OfType<TapGestureRecognizer>().ToList()) t.SendTapped(v); });
            return true;
        }

        // A user's pinch by scale around origin (a fraction of the view's size): the nearest view from here up
        // that recognizes pinches gets it started, running and completed.
        public bool Pinch(double scale, Point origin)
        {
            var v = Recognizing<PinchGestureRecognizer>();
            if (v == null) return false;
            Forms.Gesture(() =>
            {
                foreach (var status in new[] { GestureStatus.Started, GestureStatus.Running, GestureStatus.Completed })
                    foreach (var p in v._gestures.OfType<PinchGestureRecognizer>().ToList())
                        p.SendPinchUpdated(v, new PinchGestureUpdatedEventArgs(status, status == GestureStatus.Running ? scale : 1, origin));
            });
            return true;
        }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public int NumberOfTapsRequired { get; set; } = 1;
        public object CommandParameter { get; set; }
        public event EventHandler Tapped;
        public void SendTapped(View sender) => Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
    }

    public sealed class PinchGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
        public void SendPinchUpdated(View sender, PinchGestureUpdatedEventArgs e) => PinchUpdated?.Invoke(sender, e);
    }

    public enum GestureStatus { Started, Running, Completed }

    // Scale: the change since the last update; ScaleOrigin: where the fingers are, as a fraction of the view's size.
    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public PinchGestureUpdatedEventArgs(GestureStatus status, double scale, Point origin) { Status = status; Scale = scale; ScaleOrigin = origin; }
        public GestureStatus Status { get; }
        public double Scale { get; }
        public Point ScaleOrigin { get; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public abstract class Behavior : BindableObject
    {
        internal abstract void AttachTo(BindableObject bindable);
        internal abstract void DetachFrom(BindableObject bindable);
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        internal override void AttachTo(BindableObject bindable) => OnAttachedTo((T)bindable);
        internal override void DetachFrom(BindableObject bindable) => OnDetachingFrom((T)bindable);
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public class Label : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
    }

    public class Button : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public object CommandParameter { get; set; }
        public event EventHandler Clicked;

        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);

        // A user's click: nothing happens on a button the user cannot reach.
        public bool Click()
        {
            if (!CanInteract) return false;
            Forms.Gesture(SendClicked);
            return true;
        }
    }

    public class InputView : View
    {
        string _text;
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public int MaxLength { get; set; } = int.MaxValue;
        public string Placeholder { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => _text;
            set
            {
                if (value != null && value.Length > MaxLength) value = value.Substring(0, MaxLength);
                if (value == _text) return;
                var old = _text;
                _text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }

        // A user typing, one character at a time, into a field that can be reached.
        public bool Type(string text)
        {
            if (!CanInteract) return false;
            Forms.Gesture(() => { foreach (var c in text) Text = (Text ?? "") + c; });
            return true;
        }
    }

    public class Entry : InputView
    {
        public bool IsPassword { get; set; }
    }

    public class Editor : InputView { }

    public class SearchBar : InputView { }

    public class Picker : View
    {
        int _selectedIndex = -1;
        IList _itemsSource;

        public string Title { get; set; }
        public IList<string> Items { get; } = new List<string>();
        public BindingBase ItemDisplayBinding { get; set; }
        public event EventHandler SelectedIndexChanged;

        public IList ItemsSource
        {
            get => _itemsSource;
            set
            {
                _itemsSource = value;
                Items.Clear();
                if (value != null) foreach (var item in value) Items.Add(DisplayOf(item));
                SelectedIndex = -1;
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value == _selectedIndex) return;
                _selectedIndex = value;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object SelectedItem
        {
            get => _selectedIndex < 0 ? null : _itemsSource != null ? _itemsSource[_selectedIndex] : Items[_selectedIndex];
            set => SelectedIndex = _itemsSource != null ? _itemsSource.IndexOf(value) : Items.IndexOf(value as string);
        }

        string DisplayOf(object item)
            => ItemDisplayBinding is Binding b ? Convert.ToString(b.Evaluate(item)) : Convert.ToString(item);

        // A user choosing an entry (by what it shows) in the picker's list, which then closes.
        public bool Choose(string shown)
        {
            var index = Items.IndexOf(shown);
            if (!CanInteract || index < 0) return false;
            Forms.Gesture(() => SelectedIndex = index);
            Unfocus();
            return true;
        }
    }

    public class DatePicker : View
    {
        DateTime _date = DateTime.Today;
        public string Format { get; set; } = "d";
        public DateTime MinimumDate { get; set; } = new DateTime(1900, 1, 1);
        public DateTime MaximumDate { get; set; } = new DateTime(2100, 12, 31);
        public Color TextColor { get; set; } = Color.Default;
        public event EventHandler<DateChangedEventArgs> DateSelected;

        public DateTime Date
        {
            get => _date;
            set
            {
                // This stub only drops the time of day; Xamarin.Forms also clamps a set date into
                // the range from MinimumDate to MaximumDate.
                value = value.Date;
                if (value == _date) return;
                var old = _date;
                _date = value;
                DateSelected?.Invoke(this, new DateChangedEventArgs(old, value));
            }
        }

        // A user picking a date in the dialog, which offers only dates between the bounds.
        public bool Choose(DateTime date)
        {
            if (!CanInteract || date.Date < MinimumDate.Date || date.Date > MaximumDate.Date) return false;
            Forms.Gesture(() => Date = date);
            Unfocus();
            return true;
        }
    }

    public class TimePicker : View
    {
        public TimeSpan Time { get; set; }
        public string Format { get; set; } = "t";

        public bool Choose(TimeSpan time)
        {
            if (!CanInteract) return false;
            Forms.Gesture(() => Time = time);
            Unfocus();
            return true;
        }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
        public Color Color { get; set; } = Color.Default;
    }

    public class BoxView : View
    {
        public Color Color { get; set; } = Color.Default;
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image));
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
    }

    public class WebView : View
    {
        public WebViewSource Source { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentView : View
    {
        View _content;
        public View Content { get => _content; set { SetChild(_content, value); _content = value; } }
        public override IEnumerable<Element> LogicalChildren { get { if (_content != null) yield return _content; } }
    }

    public class Frame : ContentView
    {
        public float CornerRadius { get; set; }
    }

    public class ScrollView : ContentView
    {
        /// <summary>
        /// Completes at once without scrolling; Xamarin.Forms scrolls the content to bring the
        /// element into view.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : View where T : View
    {
        readonly ElementCollection<T> _children;
        protected Layout() { _children = new ElementCollection<T>(this); }
        public IList<T> Children => _children;
        public override IEnumerable<Element> LogicalChildren => _children;
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
    }

    public class Grid : Layout<View> { }

    public class ToolbarItem : Element
    {
        public ToolbarItem() { }
        /// <summary>
        /// The icon argument is dropped here; Xamarin.Forms uses it as the item's icon.
        /// </summary>
        public ToolbarItem(string name, string icon, Action activated) { Text = name; if (activated != null) Clicked += (s, e) => activated(); }
        public string Text { get; set; }
        public ImageSource IconImageSource { get; set; }
        public event EventHandler Clicked;
        public void Activate() => Forms.Gesture(() => Clicked?.Invoke(this, EventArgs.Empty));
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Completes at once with true and leaves the element unchanged; Xamarin.Forms animates the
        /// element's rotation to the given value over the given length in milliseconds and answers
        /// true only when the animation was cancelled.
        /// </summary>
        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
            => Task.FromResult(true);
    }

    public class Easing { }
}
