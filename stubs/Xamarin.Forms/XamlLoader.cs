// Stand-in for Xamarin.Forms (not served here): loads a page's unchanged .xaml from its assembly's embedded
// resources at run time. Attributes for properties the stand-in does not have are appearance and are skipped;
// an event handler the page lacks, or whose signature does not fit, is a load error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception inner = null) : base(message, inner) { }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }

    internal static class XamlLoader
    {
        internal const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        internal const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly Dictionary<Assembly, Dictionary<string, XElement>> s_documents = new Dictionary<Assembly, Dictionary<string, XElement>>();

        public static void Load(object root, Type type)
        {
            XElement xaml;
            lock (s_documents)
            {
                if (!s_documents.TryGetValue(type.Assembly, out var docs))
                {
                    docs = new Dictionary<string, XElement>();
                    foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                        using (var stream = type.Assembly.GetManifestResourceStream(name))
                        {
                            var doc = XDocument.Load(stream);
                            var cls = (string)doc.Root.Attribute(XName.Get("Class", XNs));
                            if (cls != null) docs[cls] = doc.Root;
                        }
                    s_documents[type.Assembly] = docs;
                }
                if (!docs.TryGetValue(type.FullName, out xaml)) throw new XamlParseException("No XAML resource with x:Class " + type.FullName);
            }
            var context = new LoadContext(root, false);
            try { context.Apply(root, xaml); }
            catch (Exception e) when (!(e is XamlParseException)) { throw new XamlParseException($"{type.FullName}: {e.Message}", e); }
            if (root is Element element)
            {
                element.NameScope = context.Names;
                element.ApplyBindingContext();
            }
        }
    }

    internal sealed class LoadContext
    {
        readonly object _root;
        readonly bool _inTemplate;
        public readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public LoadContext(object root, bool inTemplate) { _root = root; _inTemplate = inTemplate; }

        public object Create(XElement node)
        {
            var typeArguments = (string)node.Attribute(XName.Get("TypeArguments", XamlLoader.XNs));
            if (node.Name.NamespaceName == XamlLoader.XNs || Resolve(node) == typeof(string)) return node.Value;
            // An OnPlatform element gives the raw Value string of the first On whose Platform list
            // names the running platform, or null when none matches, and no Default is read;
            // Xamarin.Forms instead builds an OnPlatform<T> that converts its value to T and falls
            // back to Default.
            if (node.Name.LocalName == "OnPlatform" && typeArguments != null)
                return node.Elements().Where(on => ((string)on.Attribute("Platform") ?? "").Split(',').Select(p => p.Trim()).Contains(Device.RuntimePlatform))
                    .Select(on => (string)on.Attribute("Value")).FirstOrDefault();
            if (node.Name.LocalName == "DataTemplate")
            {
                var content = node.Elements().First();
                return new DataTemplate(() => new LoadContext(_root, true).Create(content));
            }
            var type = Resolve(node) ?? throw new XamlParseException($"Unknown element {node.Name}");
            var instance = Activator.CreateInstance(type);
            Apply(instance, node);
            return instance;
        }

        Type Resolve(XElement node)
        {
            var ns = node.Name.NamespaceName;
            string clrNamespace;
            if (ns == XamlLoader.FormsNs) clrNamespace = "Xamarin.Forms";
            else if (ns.StartsWith("clr-namespace:")) clrNamespace = ns.Substring("clr-namespace:".Length).Split(';')[0];
            else return null;
            return TypeByName(clrNamespace + "." + node.Name.LocalName);
        }

        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        Type TypeByName(string fullName)
        {
            lock (s_types)
            {
                if (!s_types.TryGetValue(fullName, out var type) && (type = Search(fullName)) != null) s_types[fullName] = type;
                return type;
            }
        }

        Type Search(string fullName)
        {
            var assemblies = new List<Assembly> { _root.GetType().Assembly, typeof(Element).Assembly };
            foreach (var reference in _root.GetType().Assembly.GetReferencedAssemblies())
                try { assemblies.Add(Assembly.Load(reference)); } catch (Exception) { }
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            return assemblies.Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        public void Apply(object target, XElement node)
        {
            var type = target.GetType();
            foreach (var attribute in node.Attributes())
            {
                if (attribute.IsNamespaceDeclaration) continue;
                if (attribute.Name.NamespaceName == XamlLoader.XNs)
                {
                    if (attribute.Name.LocalName == "Name" && !_inTemplate) Names[attribute.Value] = target;
                    continue;
                }
                var evt = type.GetEvent(attribute.Name.LocalName);
                if (evt != null) { Wire(target, evt, attribute.Value); continue; }
                var prop = type.GetProperty(attribute.Name.LocalName);
                // Xamarin.Forms reports a property that does not exist or cannot be set as a
                // XamlParseException, while this stub skips the attribute without error.
                if (prop == null || !prop.CanWrite) continue;
                SetValue(target, prop, attribute.Value);
            }

            foreach (var child in node.Elements())
            {
                var name = child.Name.LocalName;
                if (name.Contains('.')) SetPropertyElement(target, name.Substring(name.LastIndexOf('.') + 1), child);
                else AddContent(target, child);
            }
        }

        void Wire(object target, EventInfo evt, string handlerName)
        {
            var methods = _root.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == handlerName).ToList();
            var handler = methods.Select(m => Delegate.CreateDelegate(evt.EventHandlerType, _root, m, false)).FirstOrDefault(d => d != null);
            if (handler == null)
                throw new XamlParseException(methods.Count == 0
                    ? $"{_root.GetType().Name} has no handler {handlerName} for {evt.Name}"
                    : $"{_root.GetType().Name}.{handlerName} does not fit {evt.Name} ({evt.EventHandlerType.Name})");
            evt.AddEventHandler(target, handler);
        }

        void SetValue(object target, PropertyInfo prop, string text)
        {
            // Text starting with the "{}" escape is passed on with the "{}" still in front,
            // whereas Xamarin.Forms strips the escape and uses only the rest as a literal.
            if (text.StartsWith("{") && !text.StartsWith("{}"))
            {
                var markup = Markup.Parse(text);
                if (markup.Name == "Binding")
                {
                    var binding = ToBinding(markup);
                    if (typeof(BindingBase).IsAssignableFrom(prop.PropertyType)) prop.SetValue(target, binding);
                    else ((BindableObject)target).SetBinding(prop.Name, binding);
                    return;
                }
                var value = Evaluate(markup);
                if (value == null) return;
                prop.SetValue(target, value is string s ? Converters.FromString(s, prop.PropertyType) : Converters.ConvertTo(value, prop.PropertyType));
                return;
            }
            prop.SetValue(target, Converters.FromString(text, prop.PropertyType));
        }

        Binding ToBinding(Markup markup)
        {
            // Only Path (positional or named), StringFormat and Converter are read; keys such as
            // Mode, Source or ConverterParameter are ignored here, unlike Xamarin.Forms, which
            // applies them to the binding.
            var binding = new Binding((markup.Positional ?? markup.Get("Path") as string) ?? ".");
            binding.StringFormat = markup.Get("StringFormat") as string;
            if (markup.Get("Converter") is Markup converter) binding.Converter = (IValueConverter)Evaluate(converter);
            return binding;
        }

        object Evaluate(Markup markup)
        {
            switch (markup.Name)
            {
                case "StaticResource":
                    // The search walks up from the page being loaded, not from the element being
                    // set, and stops at the top of that chain; Xamarin.Forms looks up from the
                    // element itself and also falls back to Application.Current.Resources.
                    for (var e = _root as Element; e != null; e = e.Parent)
                        if (e is VisualElement v && v.Resources.TryGetValue(markup.Positional, out var found)) return found;
                    throw new XamlParseException("No resource " + markup.Positional);
                case "OnPlatform":
                    return Choose(markup, Device.RuntimePlatform);
                case "OnIdiom":
                    return Choose(markup, Device.Idiom.ToString());
                case "x:Null":
                    return null;
                default:
                    // Extensions Xamarin.Forms supports, such as DynamicResource, x:Static, x:Type
                    // and TemplateBinding, are load errors in this stub.
                    throw new XamlParseException("Unknown markup extension " + markup.Name);
            }
        }

        object Choose(Markup markup, string key)
        {
            var value = markup.Get(key) ?? markup.Get("Default");
            return value is Markup inner ? Evaluate(inner) : value;
        }

        void SetPropertyElement(object target, string propertyName, XElement node)
        {
            var prop = target.GetType().GetProperty(propertyName);
            if (prop == null) return;
            if (prop.PropertyType == typeof(DataTemplate))
            {
                var content = node.Elements().First();
                prop.SetValue(target, content.Name.LocalName == "DataTemplate" ? Create(content) : new DataTemplate(() => new LoadContext(_root, true).Create(content)));
                return;
            }
            var current = prop.GetValue(target);
            if (current is IDictionary dictionary)
            {
                foreach (var entry in node.Elements())
                    if (entry.Name.LocalName == nameof(ResourceDictionary)) AddResources(dictionary, entry);
                    else dictionary[(string)entry.Attribute(XName.Get("Key", XamlLoader.XNs))] = Create(entry);
                return;
            }
            if (current is IList list && !prop.CanWrite)
            {
                foreach (var entry in node.Elements()) list.Add(Create(entry));
                return;
            }
            var value = Create(node.Elements().Single());
            if (value != null) prop.SetValue(target, value is string s ? Converters.FromString(s, prop.PropertyType) : value);
        }

        void AddResources(IDictionary dictionary, XElement node)
        {
            foreach (var entry in node.Elements())
                dictionary[(string)entry.Attribute(XName.Get("Key", XamlLoader.XNs))] = Create(entry);
        }

        void AddContent(object target, XElement node)
        {
            var attribute = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)
                ?? throw new XamlParseException($"{target.GetType().Name} takes no content ({node.Name.LocalName})");
            SetPropertyElement(target, attribute.Name, new XElement("content", node));
        }
    }

    // A parsed markup extension: {Name positional, Key=value, Key={Nested ...}, Key='quoted, text'}.
    internal sealed class Markup
    {
        public string Name;
        public string Positional;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object Get(string key) => _values.TryGetValue(key, out var v) ? v : null;

        public static Markup Parse(string text)
        {
            int i = 0;
            return Parse(text, ref i);
        }

        static Markup Parse(string text, ref int i)
        {
            i++; // '{'
            var markup = new Markup();
            var start = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '}') i++;
            markup.Name = text.Substring(start, i - start);
            while (i < text.Length && text[i] != '}')
            {
                while (i < text.Length && (char.IsWhiteSpace(text[i]) || text[i] == ',')) i++;
                if (text[i] == '}') break;
                var key = new StringBuilder();
                object value = null;
                while (i < text.Length && text[i] != '=' && text[i] != ',' && text[i] != '}') key.Append(text[i++]);
                if (i < text.Length && text[i] == '=')
                {
                    i++;
                    value = ReadValue(text, ref i);
                    markup._values[key.ToString().Trim()] = value;
                }
                else markup.Positional = key.ToString().Trim();
            }
            i++; // '}'
            return markup;
        }

        static object ReadValue(string text, ref int i)
        {
            while (char.IsWhiteSpace(text[i])) i++;
            if (text[i] == '{') return Parse(text, ref i);
            if (text[i] == '\'')
            {
                var end = text.IndexOf('\'', i + 1);
                var quoted = text.Substring(i + 1, end - i - 1);
                i = end + 1;
                return quoted;
            }
            var start = i;
            while (i < text.Length && text[i] != ',' && text[i] != '}') i++;
            return text.Substring(start, i - start).Trim();
        }
    }
}
