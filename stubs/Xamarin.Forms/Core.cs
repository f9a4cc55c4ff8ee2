// Stand-in for Xamarin.Forms (not served here): a plain, headless stand-in written from what AlteTix calls.
// Elements hold their state and raise their events; there is no layout, drawing or animation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public sealed class BindableProperty
    {
        BindableProperty(string name) { PropertyName = name; }
        public string PropertyName { get; }
        /// <summary>
        /// In this stub the property keeps only its name: the return type, declaring type and
        /// default value are ignored, whereas Xamarin.Forms keeps them and gives the default value
        /// while nothing is set.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
            => new BindableProperty(propertyName);
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path) { Path = path; }
        public string Path { get; set; } = ".";
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        // Reads the path from the source; "." is the source itself.
        public object Evaluate(object source)
        {
            object value = Source ?? source;
            if (value == null) return null;
            if (!string.IsNullOrEmpty(Path) && Path != ".")
                foreach (var part in Path.Split('.'))
                {
                    if (value == null) return null;
                    // Each path part is a plain public property name here, so an indexer step that
                    // Xamarin.Forms paths accept, such as Items[0], finds no property and gives
                    // null.
                    var prop = value.GetType().GetProperty(part);
                    if (prop == null) return null;
                    value = prop.GetValue(value);
                }
            return value;
        }

        internal object ValueFor(object source, Type targetType)
        {
            var value = Evaluate(source);
            if (Converter != null) value = Converter.Convert(value, targetType, ConverterParameter, CultureInfo.CurrentCulture);
            if (StringFormat != null && value != null && (targetType == typeof(string) || targetType == typeof(object)))
                value = string.Format(CultureInfo.CurrentCulture, StringFormat, value);
            return value;
        }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        object _bindingContext;
        bool _ownContext;
        readonly List<KeyValuePair<PropertyInfo, Binding>> _bindings = new List<KeyValuePair<PropertyInfo, Binding>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => _ownContext ? _bindingContext : InheritedBindingContext;
            set { _bindingContext = value; _ownContext = true; ApplyBindingContext(); }
        }

        internal virtual object InheritedBindingContext => null;
        internal bool HasOwnBindingContext => _ownContext;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void SetBinding(BindableProperty property, string path) => SetBinding(property.PropertyName, new Binding(path));

        /// <summary>
        /// Bindings in this stub are applied once, when set and again each time the binding context
        /// changes; the source's PropertyChanged is not listened to and nothing is written back.
        /// Xamarin.Forms bindings follow the source's changes and can be two-way.
        /// </summary>
        public void SetBinding(string propertyName, Binding binding)
        {
            var prop = GetType().GetProperty(propertyName) ?? throw new ArgumentException("No property " + propertyName + " on " + GetType().Name);
            _bindings.RemoveAll(b => b.Key.Name == propertyName);
            _bindings.Add(new KeyValuePair<PropertyInfo, Binding>(prop, binding));
            ApplyBinding(prop, binding);
        }

        void ApplyBinding(PropertyInfo prop, Binding binding)
        {
            var context = BindingContext;
            if (context == null && binding.Source == null) return;
            var value = binding.ValueFor(context, prop.PropertyType);
            if (value == null && prop.PropertyType.IsValueType) return; // a missing value keeps the property's own value
            prop.SetValue(this, Converters.ConvertTo(value, prop.PropertyType));
        }

        // Re-applies this object's bindings and hands the context on to the children that inherit it.
        internal void ApplyBindingContext()
        {
            foreach (var b in _bindings.ToList()) ApplyBinding(b.Key, b.Value);
            OnBindingContextChanged();
            if (this is Element element)
                foreach (var child in element.LogicalChildren.ToList())
                    if (child != null && !child.HasOwnBindingContext) child.ApplyBindingContext();
        }

        protected virtual void OnBindingContextChanged() { }
    }

    public class Element : BindableObject
    {
        Element _parent;
        internal Dictionary<string, object> NameScope;

        public Element Parent
        {
            get => _parent;
            set { _parent = value; if (!HasOwnBindingContext) ApplyBindingContext(); }
        }

        public string StyleId { get; set; }

        internal override object InheritedBindingContext => _parent?.BindingContext;

        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        protected void SetChild(Element oldChild, Element newChild)
        {
            if (oldChild != null && oldChild != newChild && oldChild.Parent == this) oldChild._parent = null;
            if (newChild != null) newChild.Parent = this;
        }
    }

    // A collection whose items become children of its owner.
    public class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Element _owner;
        public ElementCollection(Element owner) { _owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element e) e.Parent = _owner;
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            if (item is Element e) e.Parent = _owner;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out var found)) return (T)found;
            return default(T);
        }
    }

    public class ResourceDictionary : Dictionary<string, object> { }

    public struct Color
    {
        public Color(double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; }
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            if (hex.Length == 6) v |= 0xFF000000;
            return FromRgba((v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF, v >> 24);
        }

        static Color FromRgba(uint r, uint g, uint b, uint a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        /// <summary>
        /// This stub gives the color as #AARRGGBB, while Xamarin.Forms' Color.ToString gives a
        /// bracketed list of its A, R, G, B, hue, saturation and luminosity values.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}");

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color Green = FromHex("#008000");
        public static readonly Color Blue = FromHex("#0000FF");
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color DarkGray = FromHex("#A9A9A9");
        public static readonly Color SkyBlue = FromHex("#87CEEB");
    }

    public struct LayoutOptions
    {
        readonly string _name;
        LayoutOptions(string name) { _name = name; }
        public override string ToString() => _name;
        public static readonly LayoutOptions Start = new LayoutOptions("Start");
        public static readonly LayoutOptions Center = new LayoutOptions("Center");
        public static readonly LayoutOptions End = new LayoutOptions("End");
        public static readonly LayoutOptions Fill = new LayoutOptions("Fill");
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions("StartAndExpand");
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions("CenterAndExpand");
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions("EndAndExpand");
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions("FillAndExpand");
    }

    [Flags]
    public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, CapitalizeWord = 8, CapitalizeCharacter = 16, All = -1 }

    public class Keyboard
    {
        Keyboard(string name) { Name = name; }
        public string Name { get; }
        public static Keyboard Create(KeyboardFlags flags) => new Keyboard(flags.ToString());
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
    }

    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public abstract class ImageSource
    {
        public static ImageSource FromStream(Func<System.IO.Stream> stream) => new StreamImageSource { Stream = stream };
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        /// <summary>
        /// Every string becomes a file source in this stub, while Xamarin.Forms turns an absolute
        /// URI whose scheme is not file into a URI image source and makes file sources only of
        /// other strings.
        /// </summary>
        public static implicit operator ImageSource(string source) => source == null ? null : FromFile(source);
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<System.IO.Stream> Stream { get; set; }
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    public abstract class WebViewSource
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public sealed class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
    }

    // Conversions the XAML loader and bindings use: from strings as XAML writes them, and between value types.
    public static class Converters
    {
        public static object ConvertTo(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            if (value is string s) return FromString(s, target);
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            var implicitOp = target.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (implicitOp != null) return implicitOp.Invoke(null, new[] { value });
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public static object FromString(string s, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string) || target == typeof(object)) return s;
            if (target.IsEnum) return Enum.Parse(target, s, true);
            if (target == typeof(bool)) return bool.Parse(s.Trim());
            if (target == typeof(Color) && s.StartsWith("#")) return Color.FromHex(s);
            if (target == typeof(ImageSource)) return ImageSource.FromFile(s);
            if (target == typeof(WebViewSource)) return (WebViewSource)s;
            if (target == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            if (target == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (target.IsPrimitive || target == typeof(decimal)) return Convert.ChangeType(s, target, CultureInfo.InvariantCulture);
            const BindingFlags statics = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var field = target.GetField(s.Trim(), statics);
            if (field != null && target.IsAssignableFrom(field.FieldType)) return field.GetValue(null);
            var prop = target.GetProperty(s.Trim(), statics);
            if (prop != null && target.IsAssignableFrom(prop.PropertyType)) return prop.GetValue(null);
            throw new Xaml.XamlParseException($"Cannot convert \"{s}\" to {target.Name}");
        }
    }

    public static class ElementExtensions
    {
        // Every element below this one, realized list rows included, depth first.
        public static IEnumerable<Element> Descendants(this Element element)
        {
            foreach (var child in element.LogicalChildren)
            {
                if (child == null) continue;
                yield return child;
                foreach (var d in child.Descendants()) yield return d;
            }
        }

        public static string TextOf(Element element)
        {
            switch (element)
            {
                case Label l: return l.Text;
                case Button b: return b.Text;
                case InputView i: return i.Text;
                case ToolbarItem t: return t.Text;
                default: return null;
            }
        }

        // What a user reads on screen: the first element (a label, button or field) showing this text.
        public static T FindByText<T>(this Element element, string text) where T : Element
            => element.Descendants().OfType<T>().FirstOrDefault(e => TextOf(e) == text);

        public static Element FindByText(this Element element, string text) => element.FindByText<Element>(text);
    }
}
