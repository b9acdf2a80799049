// Stands in for Xamarin.Forms (core): bindable objects, bindings, resources and styles, messaging, commands, the device and the value types. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>
    /// Keeps property values per object in dictionaries, follows binding paths by reflection, and
    /// looks up dynamic resources, theme values and implicit styles again on every live element
    /// whenever a resource dictionary changes. Values from a style never replace values set another
    /// way, and a direct SetValue drops the property's dynamic resource and any binding that is not
    /// TwoWay or OneWayToSource. Markup text and bound values reach properties through
    /// ValueConverter, which plays the part of the library's type converters. Messages are matched
    /// by name and types, and delivered by reflection to subscribers that are still alive.
    /// </summary>
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;

        /// <summary>
        /// Unlike the library, this Create has no validateValue or other callback parameters, takes
        /// propertyChanged as its sixth argument, and accepts a null name without the
        /// ArgumentNullException the library throws; a null returnType fails here with
        /// NullReferenceException instead.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty { PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue, DefaultBindingMode = defaultBindingMode, Changed = propertyChanged };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);
        }
    }

    /// <summary>
    /// Unlike the library's BindableObject, this one has no PropertyChanging event, so only
    /// PropertyChanged is raised when a value changes.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly HashSet<BindableProperty> fromStyle = new HashSet<BindableProperty>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        internal bool ContextInherited = true;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            lock (values)
            {
                return values.TryGetValue(property, out var value) ? value : property.DefaultValue;
            }
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty)
                ContextInherited = false;
            if (bindings.TryGetValue(property, out var binding) && binding.Mode != BindingMode.TwoWay && binding.Mode != BindingMode.OneWayToSource)
                RemoveBinding(property);
            ClearDynamic(property);
            SetValueCore(property, value);
            if (bindings.TryGetValue(property, out binding))
                binding.UpdateSource();
        }

        public void SetBinding(BindableProperty property, BindingBase binding)
        {
            RemoveBinding(property);
            var expression = new BindingExpression(this, property, (Binding)binding);
            bindings[property] = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (bindings.Remove(property, out var old))
                old.Detach();
        }

        internal virtual void ClearDynamic(BindableProperty property)
        {
        }

        internal void SetValueCore(BindableProperty property, object value, bool styled = false)
        {
            object old;
            lock (values)
            {
                if (styled && values.ContainsKey(property) && !fromStyle.Contains(property))
                    return;
                old = values.TryGetValue(property, out var o) ? o : property.DefaultValue;
                values[property] = value;
                if (styled)
                    fromStyle.Add(property);
                else
                    fromStyle.Remove(property);
            }
            if (Equals(old, value))
                return;
            property.Changed?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            if (property == BindingContextProperty)
                OnBindingContextChanged();
        }

        internal void SetInheritedBindingContext(object context)
        {
            if (ContextInherited)
                SetValueCore(BindingContextProperty, context);
        }

        protected virtual void OnBindingContextChanged()
        {
            foreach (var binding in bindings.Values.ToList())
                binding.Apply();
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The library's BindingBase also has FallbackValue and TargetNullValue; here a path that
    /// cannot be followed always gives the target property's default value.
    /// </summary>
    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; } = ".";
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    /// <summary>
    /// One binding applied to one target property: follows every step of the path and writes back in TwoWay mode.
    /// </summary>
    internal sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly Binding binding;
        readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        bool applying;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
        }

        public BindingMode Mode { get; }

        /// <summary>
        /// Only dot-separated property names are followed; an indexer step such as Items[0], which
        /// the library accepts, is looked up here as a property name, is not found and leaves the
        /// target at its default.
        /// </summary>
        string[] Parts => (binding.Path ?? ".").Split('.', StringSplitOptions.RemoveEmptyEntries);

        public void Detach()
        {
            foreach (var source in watched)
                source.PropertyChanged -= SourceChanged;
            watched.Clear();
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            Apply();
        }

        public void Apply()
        {
            Detach();
            object current = binding.Source ?? target.BindingContext;
            bool found = current != null;
            foreach (var part in Parts)
            {
                if (current == null)
                {
                    found = false;
                    break;
                }
                if (current is INotifyPropertyChanged notifying && Mode != BindingMode.OneTime)
                {
                    notifying.PropertyChanged += SourceChanged;
                    watched.Add(notifying);
                }
                var info = FindProperty(current.GetType(), part);
                if (info == null)
                {
                    found = false;
                    break;
                }
                current = info.GetValue(current);
            }
            if (Mode == BindingMode.OneWayToSource)
                return;
            object value = property.DefaultValue;
            if (found)
            {
                if (binding.Converter != null)
                    current = binding.Converter.Convert(current, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentCulture);
                if (binding.StringFormat != null)
                    current = string.Format(binding.StringFormat, current);
                if (!ValueConverter.TryConvert(current, property.ReturnType, out value))
                    return;
            }
            applying = true;
            try
            {
                target.SetValueCore(property, value);
            }
            finally
            {
                applying = false;
            }
        }

        public void UpdateSource()
        {
            if (applying || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource))
                return;
            object current = binding.Source ?? target.BindingContext;
            var parts = Parts;
            for (int i = 0; i < parts.Length - 1 && current != null; i++)
                current = FindProperty(current.GetType(), parts[i])?.GetValue(current);
            var info = current == null || parts.Length == 0 ? null : FindProperty(current.GetType(), parts[parts.Length - 1]);
            if (info == null || !info.CanWrite)
                return;
            object value = target.GetValue(property);
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, info.PropertyType, binding.ConverterParameter, CultureInfo.CurrentCulture);
            if (ValueConverter.TryConvert(value, info.PropertyType, out var converted))
                info.SetValue(current, converted);
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null)
                    return info;
            }
            return type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
        }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// A value that an element works out again whenever resources or the theme change (DynamicResource, AppThemeBinding).
    /// </summary>
    internal interface IDynamicValue
    {
        bool TryResolve(Element element, out object value);
    }

    internal sealed class DynamicResourceValue : IDynamicValue
    {
        public DynamicResourceValue(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public bool TryResolve(Element element, out object value) => element.TryFindResource(Key, out value);
    }

    internal sealed class AppThemeValue : IDynamicValue
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        public object Default { get; set; }

        public bool TryResolve(Element element, out object value)
        {
            value = Application.Current?.RequestedTheme == OSAppTheme.Dark ? Dark ?? Default : Light ?? Default;
            return value != null;
        }
    }

    public abstract class Element : BindableObject
    {
        static readonly List<WeakReference<Element>> Live = new List<WeakReference<Element>>();
        readonly Dictionary<BindableProperty, (IDynamicValue Value, bool Styled)> dynamics = new Dictionary<BindableProperty, (IDynamicValue, bool)>();
        Element parent;
        Style implicitStyle;
        internal Xaml.NameScope NameScope;

        protected Element()
        {
            lock (Live)
            {
                Live.Add(new WeakReference<Element>(this));
            }
        }

        public Element Parent
        {
            get => parent;
            set
            {
                parent = value;
                if (value != null)
                    SetInheritedBindingContext(value.BindingContext);
                RefreshResourcesDeep();
            }
        }

        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        public void SetDynamicResource(BindableProperty property, string key)
        {
            SetDynamicValue(property, new DynamicResourceValue(key), false);
        }

        internal void SetDynamicValue(BindableProperty property, IDynamicValue value, bool styled)
        {
            if (styled && dynamics.TryGetValue(property, out var existing) && !existing.Styled)
                return;
            dynamics[property] = (value, styled);
            if (value.TryResolve(this, out var resolved) && ValueConverter.TryConvert(resolved, property.ReturnType, out var converted))
                SetValueCore(property, converted, styled);
        }

        internal override void ClearDynamic(BindableProperty property)
        {
            dynamics.Remove(property);
        }

        internal bool TryFindResource(string key, out object value)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                if (element.OwnResources != null && element.OwnResources.TryGetValue(key, out value))
                    return true;
            }
            value = null;
            return Application.Current?.OwnResources != null && Application.Current.OwnResources.TryGetValue(key, out value);
        }

        internal virtual ResourceDictionary OwnResources => null;

        internal virtual INavigation ChildNavigation => null;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in LogicalChildren.ToList())
                child?.SetInheritedBindingContext(BindingContext);
        }

        internal void RefreshResourcesDeep()
        {
            RefreshResources();
            foreach (var child in LogicalChildren.ToList())
                child?.RefreshResourcesDeep();
        }

        /// <summary>
        /// Works out again the dynamic resources, theme bindings and the implicit style of this element.
        /// </summary>
        internal void RefreshResources()
        {
            if (this is VisualElement visual && TryFindResource(GetType().FullName, out var found) && found is Style style && style != implicitStyle)
            {
                implicitStyle = style;
                style.ApplyTo(visual);
            }
            foreach (var entry in dynamics.ToList())
            {
                if (entry.Value.Value.TryResolve(this, out var resolved) && ValueConverter.TryConvert(resolved, entry.Key.ReturnType, out var converted))
                    SetValueCore(entry.Key, converted, entry.Value.Styled);
            }
        }

        /// <summary>
        /// Called when a resource dictionary or the theme changes: every live element looks its values up again.
        /// </summary>
        internal static void RefreshAll()
        {
            List<Element> elements = new List<Element>();
            lock (Live)
            {
                Live.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var weak in Live)
                {
                    if (weak.TryGetTarget(out var element))
                        elements.Add(element);
                }
            }
            foreach (var element in elements)
                element.RefreshResources();
        }
    }

    public class ResourceDictionary
    {
        readonly Dictionary<string, object> items = new Dictionary<string, object>();
        readonly ObservableCollection<ResourceDictionary> merged = new ObservableCollection<ResourceDictionary>();

        public ResourceDictionary()
        {
            merged.CollectionChanged += (s, e) => Element.RefreshAll();
        }

        public ICollection<ResourceDictionary> MergedDictionaries => merged;

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key);
            set
            {
                items[key] = value;
                Element.RefreshAll();
            }
        }

        public void Add(string key, object value)
        {
            this[key] = value;
        }

        public void Add(Style style)
        {
            this[style.TargetType.FullName] = style;
        }

        public void Add(ResourceDictionary mergedResourceDictionary)
        {
            merged.Add(mergedResourceDictionary);
        }

        public bool TryGetValue(string key, out object value)
        {
            if (items.TryGetValue(key, out value))
                return true;
            foreach (var dictionary in merged.Reverse())
            {
                if (dictionary.TryGetValue(key, out value))
                    return true;
            }
            return false;
        }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void ApplyTo(VisualElement element)
        {
            foreach (var setter in Setters)
            {
                if (setter.Property == null || !setter.Property.DeclaringType.IsInstanceOfType(element) && setter.Property.DeclaringType != typeof(VisualStateManager))
                    continue;
                if (setter.Value is IDynamicValue dynamic)
                    element.SetDynamicValue(setter.Property, dynamic, true);
                else if (ValueConverter.TryConvert(setter.Value, setter.Property.ReturnType, out var value))
                    element.SetValueCore(setter.Property, value, true);
            }
        }
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Only the attached property exists here, with no GoToState, so the setters of a VisualState
    /// are stored but never applied, unlike in the library.
    /// </summary>
    public static class VisualStateManager
    {
        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(VisualStateGroupList), typeof(VisualStateManager), null);
    }

    public class VisualStateGroupList : List<VisualStateGroup>
    {
    }

    [ContentProperty(nameof(States))]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
    }

    [ContentProperty(nameof(Setters))]
    public sealed class VisualState
    {
        public string Name { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate;
        }

        public DataTemplate(Type type)
        {
            loadTemplate = () => Activator.CreateInstance(type);
        }

        /// <summary>
        /// With no loader this returns null, even on a DataTemplateSelector, where the library
        /// throws InvalidOperationException.
        /// </summary>
        public object CreateContent() => loadTemplate?.Invoke();
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public string Message;
            public Type SenderType;
            public Type ArgsType;
            public WeakReference Target;
            public MethodInfo Method;
            public bool IsStatic;
        }

        static readonly List<Subscription> Subscriptions = new List<Subscription>();

        /// <summary>
        /// The source argument is ignored, so senders of a matching type all reach the callback;
        /// the library delivers only when the sender is that source.
        /// </summary>
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), null, callback);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), typeof(TArgs), callback);
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), null);
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            Deliver(sender, message, typeof(TSender), null, new object[] { sender });
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            Deliver(sender, message, typeof(TSender), typeof(TArgs), new object[] { sender, args });
        }

        static void Add(object subscriber, string message, Type senderType, Type argsType, Delegate callback)
        {
            lock (Subscriptions)
            {
                Subscriptions.Add(new Subscription { Subscriber = new WeakReference(subscriber), Message = message, SenderType = senderType, ArgsType = argsType, Target = new WeakReference(callback.Target), Method = callback.Method, IsStatic = callback.Target == null });
            }
        }

        static void Remove(object subscriber, string message, Type senderType, Type argsType)
        {
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => s.Subscriber.Target == subscriber && s.Message == message && s.SenderType == senderType && s.ArgsType == argsType);
            }
        }

        internal static int Deliver(object sender, string message, Type senderType, Type argsType, object[] arguments)
        {
            List<Subscription> matching;
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => !s.Subscriber.IsAlive || !s.IsStatic && !s.Target.IsAlive);
                // A subscription for a base sender type also receives messages sent with a derived
                // TSender here; the library matches TSender exactly.
                matching = Subscriptions.Where(s => s.Message == message && s.SenderType.IsAssignableFrom(senderType) && s.ArgsType == argsType).ToList();
            }
            foreach (var subscription in matching)
            {
                var target = subscription.Target.Target;
                if (subscription.IsStatic || target != null)
                    subscription.Method.Invoke(target, arguments);
            }
            return matching.Count;
        }
    }

    /// <summary>
    /// A null execute action is accepted here and fails only when Execute runs, with
    /// NullReferenceException; the library's constructors throw ArgumentNullException at once.
    /// </summary>
    public sealed class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public Command(Action execute) : this(o => execute())
        {
        }

        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>The platform's name; the host sets it.</summary>
        public static string RuntimePlatform { get; set; }

        /// <summary>The kind of device; the host sets it.</summary>
        public static TargetIdiom Idiom { get; set; }

        /// <summary>The host's UI thread, where main-thread work is posted; none means run at once.</summary>
        public static SynchronizationContext MainThread { get; set; }

        public static IReadOnlyList<string> Flags { get; private set; } = new string[0];

        public static void SetFlags(IReadOnlyList<string> flags)
        {
            Flags = flags;
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (MainThread == null)
                action();
            else
                MainThread.Post(_ => action(), null);
        }
    }

    public enum OSAppTheme { Unspecified, Light, Dark }

    public class AppThemeChangedEventArgs : EventArgs
    {
        public AppThemeChangedEventArgs(OSAppTheme appTheme)
        {
            RequestedTheme = appTheme;
        }

        public OSAppTheme RequestedTheme { get; }
    }

    /// <summary>
    /// Turns XAML text and bound values into the type a property takes, as Xamarin.Forms' type converters do.
    /// </summary>
    public static class ValueConverter
    {
        /// <summary>
        /// Named sizes turn into these fixed numbers for every double property on every platform,
        /// whereas the library works them out per platform and control, and only through its
        /// font-size converter.
        /// </summary>
        static readonly Dictionary<string, double> NamedSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            ["Default"] = 14, ["Micro"] = 10, ["Small"] = 12, ["Medium"] = 16, ["Large"] = 20, ["Body"] = 16, ["Header"] = 14, ["Title"] = 24, ["Subtitle"] = 20, ["Caption"] = 12,
        };

        public static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                    result = Activator.CreateInstance(type);
                return true;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            try
            {
                if (value is string text)
                    result = FromString(text, type);
                else if (type == typeof(string))
                    result = Convert.ToString(value, CultureInfo.CurrentCulture);
                else if (FindImplicit(value.GetType(), type) is MethodInfo implicitOperator)
                    result = implicitOperator.Invoke(null, new[] { value });
                else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                    result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                else
                    return false;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException)
            {
                return false;
            }
        }

        internal static MethodInfo FindImplicit(Type from, Type to)
        {
            return to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
        }

        public static object FromString(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text.Replace('|', ','), true);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type == typeof(double))
                return NamedSizes.TryGetValue(text, out var size) ? size : double.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Color))
                return Color.Parse(text);
            if (type == typeof(LayoutOptions))
                return typeof(LayoutOptions).GetField(text.Trim()).GetValue(null);
            if (type == typeof(Thickness))
                return Thickness.Parse(text);
            if (type == typeof(GridLength))
                return GridLength.Parse(text);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Keyboard))
                return typeof(Keyboard).GetProperty(text.Trim()).GetValue(null);
            if (FindImplicit(typeof(string), type) is MethodInfo implicitOperator)
                return implicitOperator.Invoke(null, new object[] { text });
            if (typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            throw new FormatException($"Cannot convert \"{text}\" to {type.Name}");
        }
    }

    public struct Color
    {
        static readonly Dictionary<string, Color> Named = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);

        public Color(double r, double g, double b, double a = 1)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color White => FromHex("#FFFFFF");
        public static Color Black => FromHex("#000000");
        public static Color Transparent => new Color(1, 1, 1, 0);
        public static Color Gray => FromHex("#808080");
        public static Color Red => FromHex("#FF0000");
        public static Color LightGray => FromHex("#D3D3D3");
        public static Color DarkGray => FromHex("#A9A9A9");
        public static Color LightSlateGray => FromHex("#778899");
        public static Color DarkGreen => FromHex("#006400");

        /// <summary>
        /// A length other than 3, 4, 6 or 8 digits throws FormatException here; the library's
        /// FromHex returns Color.Default instead, and this stub has no Color.Default.
        /// </summary>
        public static Color FromHex(string hex)
        {
            var digits = hex.TrimStart('#');
            if (digits.Length == 3 || digits.Length == 4)
                digits = string.Concat(digits.Select(c => new string(c, 2)));
            if (digits.Length == 6)
                digits = "FF" + digits;
            if (digits.Length != 8)
                throw new FormatException("Not a colour: " + hex);
            int Part(int index) => int.Parse(digits.Substring(index * 2, 2), NumberStyles.HexNumber);
            return new Color(Part(1) / 255.0, Part(2) / 255.0, Part(3) / 255.0, Part(0) / 255.0);
        }

        /// <summary>
        /// Names resolve only to the nine static colours defined on this struct, so any other
        /// colour name throws FormatException, while the library's converter knows the full set of
        /// named colours.
        /// </summary>
        internal static Color Parse(string text)
        {
            text = text.Trim();
            if (text.StartsWith("#"))
                return FromHex(text);
            var property = typeof(Color).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return property != null ? (Color)property.GetValue(null) : throw new FormatException("Not a colour: " + text);
        }

        public override string ToString() => $"[Color: A={A:0.##}, R={R:0.##}, G={G:0.##}, B={B:0.##}]";
    }

    public struct LayoutOptions
    {
        public LayoutOptions(string alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public string Alignment { get; }
        public bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions("Start", false);
        public static readonly LayoutOptions Center = new LayoutOptions("Center", false);
        public static readonly LayoutOptions End = new LayoutOptions("End", false);
        public static readonly LayoutOptions Fill = new LayoutOptions("Fill", false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions("Start", true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions("Center", true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions("End", true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions("Fill", true);
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize, uniformSize, uniformSize, uniformSize);

        /// <summary>
        /// Three values give a uniform thickness from the first value here; the library's converter
        /// accepts only one, two or four values and throws on other counts.
        /// </summary>
        internal static Thickness Parse(string text)
        {
            var parts = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return parts.Length == 4 ? new Thickness(parts[0], parts[1], parts[2], parts[3])
                : parts.Length == 2 ? new Thickness(parts[0], parts[1], parts[0], parts[1])
                : new Thickness(parts[0], parts[0], parts[0], parts[0]);
        }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        internal static GridLength Parse(string text)
        {
            text = text.Trim();
            if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                return new GridLength(1, GridUnitType.Auto);
            if (text.EndsWith("*"))
                return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    /// <summary>
    /// Only Default and Text exist, so markup that names another keyboard the library provides,
    /// such as Numeric, makes FromString fail with NullReferenceException.
    /// </summary>
    public sealed class Keyboard
    {
        readonly string name;

        Keyboard(string name)
        {
            this.name = name;
        }

        public static Keyboard Default { get; } = new Keyboard(nameof(Default));
        public static Keyboard Text { get; } = new Keyboard(nameof(Text));

        public override string ToString() => name;
    }
}
