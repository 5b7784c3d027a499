// Stand-in for MvvmCross 7 binding (MvvmCross.Binding.*; not served): binding contexts whose DataContext feeds their
// bindings, fluent binding sets (Bind/For/To/OneWay/TwoWay/Apply), target bindings and their factory
// registry. A binding reads the source path by reflection, sets the target once and again on PropertyChanged along the
// path; TwoWay writes the target's changes back. Converters are found by name ("X" → class XValueConverter/XConverter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxDataConsumer
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContext : IMvxDataConsumer
    {
        event EventHandler DataContextChanged;
        void RegisterBinding(object target, IMvxUpdateableBinding binding);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        readonly List<IMvxUpdateableBinding> _bindings = new List<IMvxUpdateableBinding>();
        object _dataContext;

        public MvxBindingContext(object dataContext = null)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                IMvxUpdateableBinding[] bindings;
                lock (_bindings) bindings = _bindings.ToArray();
                foreach (var binding in bindings)
                    binding.DataContext = value;
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RegisterBinding(object target, IMvxUpdateableBinding binding)
        {
            lock (_bindings) _bindings.Add(binding);
            binding.DataContext = _dataContext;
        }

        public void ClearAllBindings()
        {
            IMvxUpdateableBinding[] bindings;
            lock (_bindings) { bindings = _bindings.ToArray(); _bindings.Clear(); }
            foreach (var binding in bindings)
                binding.Dispose();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);

        public static MvxFluentBindingDescription<TTarget> CreateBinding<TTarget>(this IMvxBindingContextOwner owner, TTarget target)
            where TTarget : class
            => new MvxFluentBindingDescription<TTarget>(owner, target);

        public static void ClearAllBindings(this IMvxBindingContextOwner owner) => owner.BindingContext?.ClearAllBindings();
    }

    /// <summary>What a fluent description has gathered; Apply() turns it into a binding on the owner's context.</summary>
    public class MvxBaseFluentBindingDescription<TTarget> where TTarget : class
    {
        readonly IMvxBindingContextOwner _owner;
        readonly TTarget _target;
        protected readonly MvxBindingDescription Description = new MvxBindingDescription();

        protected MvxBaseFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target)
        {
            _owner = owner;
            _target = target;
        }

        protected static string PathOf(LambdaExpression expression)
        {
            var body = expression.Body;
            while (body is UnaryExpression unary) body = unary.Operand;
            var names = new List<string>();
            while (body is MemberExpression member) { names.Insert(0, member.Member.Name); body = member.Expression; }
            return string.Join(".", names);
        }

        public virtual void Apply()
        {
            var binding = new MvxFullBinding(_target, Description);
            _owner.BindingContext.RegisterBinding(_target, binding);
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : MvxBaseFluentBindingDescription<TTarget> where TTarget : class
    {
        public MvxFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target) : base(owner, target) { }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName) { Description.TargetName = targetPropertyName; return this; }
        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty) => For(PathOf(targetProperty));
        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePropertyPath) { Description.SourcePath = sourcePropertyPath; return this; }
        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty) => To(PathOf(sourceProperty));
        public MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode) { Description.Mode = mode; return this; }
        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => Mode(MvxBindingMode.OneWay);
        public MvxFluentBindingDescription<TTarget, TSource> TwoWay() => Mode(MvxBindingMode.TwoWay);
        public MvxFluentBindingDescription<TTarget, TSource> OneTime() => Mode(MvxBindingMode.OneTime);
        public MvxFluentBindingDescription<TTarget, TSource> OneWayToSource() => Mode(MvxBindingMode.OneWayToSource);
    }

    public class MvxFluentBindingDescription<TTarget> : MvxBaseFluentBindingDescription<TTarget> where TTarget : class
    {
        public MvxFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target) : base(owner, target) { }

        public MvxFluentBindingDescription<TTarget> For(string targetPropertyName) { Description.TargetName = targetPropertyName; return this; }
        public MvxFluentBindingDescription<TTarget> For(Expression<Func<TTarget, object>> targetProperty) => For(PathOf(targetProperty));
        public MvxFluentBindingDescription<TTarget> To(string sourcePropertyPath) { Description.SourcePath = sourcePropertyPath; return this; }
        public MvxFluentBindingDescription<TTarget> To<TSource>(Expression<Func<TSource, object>> sourceProperty) => To(PathOf(sourceProperty));
        public MvxFluentBindingDescription<TTarget> Mode(MvxBindingMode mode) { Description.Mode = mode; return this; }
        public MvxFluentBindingDescription<TTarget> OneWay() => Mode(MvxBindingMode.OneWay);
        public MvxFluentBindingDescription<TTarget> TwoWay() => Mode(MvxBindingMode.TwoWay);
        public MvxFluentBindingDescription<TTarget> OneTime() => Mode(MvxBindingMode.OneTime);
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        readonly TOwningTarget _owner;
        readonly List<Action> _applies = new List<Action>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TOwningTarget, TSource> Bind() => Bind(_owner);

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(_owner, childTarget);
            _applies.Add(description.Apply);
            return description;
        }

        public virtual void Apply()
        {
            foreach (var apply in _applies)
                apply();
            _applies.Clear();
        }
    }
}

namespace MvvmCross.Binding.Attributes
{
    /// <summary>Marks a view property whose bound value is set back to null when the binding goes.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MvxSetToNullAfterBindingAttribute : Attribute
    {
    }
}

namespace MvvmCross.Binding.Bindings
{
    using MvvmCross.Binding.BindingContext;

    public interface IMvxBinding : IDisposable
    {
    }

    public interface IMvxUpdateableBinding : IMvxBinding, IMvxDataConsumer
    {
    }

    public abstract class MvxBinding : IMvxBinding
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposing) { }
    }

    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public string SourcePath { get; set; }
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object FallbackValue { get; set; }
        public MvxBindingMode Mode { get; set; }

        /// <summary>One clause of a layout's MvxBind: "Text Name", "Visibility Visibility(Shown)", "Text Price, Converter=Money, ConverterParameter=x, Mode=TwoWay".</summary>
        public static IEnumerable<MvxBindingDescription> Parse(string text)
        {
            // Clauses are split on every ';' and the source and options on every ',', with no
            // quoting, so a ';' or ',' inside a converter parameter or fallback string cuts the
            // clause; MvvmCross's own binding parser reads quoted literals and nested converter
            // calls.
            foreach (var clause in (text ?? "").Split(';').Select(c => c.Trim()).Where(c => c.Length > 0))
            {
                var space = clause.IndexOf(' ');
                var description = new MvxBindingDescription { TargetName = space < 0 ? clause : clause.Substring(0, space) };
                var rest = space < 0 ? "" : clause.Substring(space + 1).Trim();
                var parts = rest.Split(',').Select(p => p.Trim()).ToList();
                var source = parts.Count > 0 ? parts[0] : "";
                var open = source.IndexOf('(');
                if (open > 0 && source.EndsWith(")"))
                {
                    description.Converter = MvxValueConverterLookup.Find(source.Substring(0, open));
                    var inner = rest.Substring(rest.IndexOf('(') + 1, rest.LastIndexOf(')') - rest.IndexOf('(') - 1).Split(',');
                    source = inner[0].Trim();
                    if (inner.Length > 1) description.ConverterParameter = inner[1].Trim().Trim('\'', '"');
                    parts = rest.Substring(rest.LastIndexOf(')') + 1).Split(',').Select(p => p.Trim()).ToList();
                    parts.Insert(0, source);
                }
                description.SourcePath = source;
                foreach (var part in parts.Skip(1))
                {
                    var eq = part.IndexOf('=');
                    if (eq < 0) continue;
                    var key = part.Substring(0, eq).Trim();
                    var value = part.Substring(eq + 1).Trim().Trim('\'', '"');
                    if (key == "Converter") description.Converter = MvxValueConverterLookup.Find(value);
                    else if (key == "ConverterParameter") description.ConverterParameter = value;
                    else if (key == "FallbackValue") description.FallbackValue = value;
                    else if (key == "Mode" && Enum.TryParse(value, out MvxBindingMode mode)) description.Mode = mode;
                }
                yield return description;
            }
        }
    }

    /// <summary>Finds converters by their binding name among the loaded assemblies; "Visibility" and "InvertedVisibility" are built in.</summary>
    public static class MvxValueConverterLookup
    {
        static Dictionary<string, Type> _types;

        public static IMvxValueConverter Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (typeof(MvxValueConverterLookup))
            {
                if (_types == null)
                {
                    _types = new Dictionary<string, Type>();
                    foreach (var type in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(MvxTypes.Of)
                                 .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(IMvxValueConverter).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
                    {
                        var key = type.Name.EndsWith("ValueConverter") ? type.Name.Substring(0, type.Name.Length - 14)
                            : type.Name.EndsWith("Converter") ? type.Name.Substring(0, type.Name.Length - 9) : type.Name;
                        if (!_types.ContainsKey(key)) _types[key] = type;
                    }
                }
                // Each lookup makes a new converter instance, and converters are gathered from
                // every loaded assembly, whereas MvvmCross registers one instance per name from
                // the assemblies its setup names.
                if (_types.TryGetValue(name, out var found)) return (IMvxValueConverter)Activator.CreateInstance(found);
            }
            if (name == "Visibility") return new MvxVisibilityValueConverter(false);
            if (name == "InvertedVisibility") return new MvxVisibilityValueConverter(true);
            MvvmCross.Logging.MvxLog.Instance?.Log(MvvmCross.Logging.MvxLogLevel.Warn, () => "Binding: no converter named " + name, null);
            return null;
        }

        sealed class MvxVisibilityValueConverter : IMvxValueConverter
        {
            readonly bool _inverted;
            public MvxVisibilityValueConverter(bool inverted) { _inverted = inverted; }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var shown = value is bool b ? b : value is int i ? i != 0 : value is string s ? s.Length > 0 : value != null;
                return shown != _inverted ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => value is Android.Views.ViewStates v && (v == Android.Views.ViewStates.Visible) != _inverted;
        }
    }

    static class MvxTypes
    {
        public static Type[] Of(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
            catch (Exception) { return new Type[0]; }
        }

        /// <summary>A value made fit for a target of the given type (strings, numbers, enums, nullables); null gives the type's default.</summary>
        public static object Fit(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null) return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            var target = underlying ?? type;
            try
            {
                if (target.IsEnum) return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
                if (value is IConvertible) return System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            }
            catch (Exception) { }
            return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// A binding of one target property (through a target binding from the registry) to a source path on the data context.
    /// </summary>
    public class MvxFullBinding : MvxBinding, IMvxUpdateableBinding
    {
        readonly MvxBindingDescription _description;
        readonly IMvxTargetBinding _targetBinding;
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object _dataContext;
        bool _updatingSource;

        public MvxFullBinding(object target, MvxBindingDescription description)
        {
            _description = description;
            _targetBinding = MvxTargetBindingFactoryRegistry.Current.CreateBinding(target, description.TargetName);
            if (_targetBinding == null)
            {
                MvvmCross.Logging.MvxLog.Instance?.Log(MvvmCross.Logging.MvxLogLevel.Warn,
                    () => $"Binding: no target '{description.TargetName}' on {target?.GetType().Name}", null);
                return;
            }
            if (Mode == MvxBindingMode.TwoWay || Mode == MvxBindingMode.OneWayToSource)
            {
                _targetBinding.SubscribeToEvents();
                _targetBinding.ValueChanged += OnTargetValueChanged;
            }
        }

        MvxBindingMode Mode => _description.Mode != MvxBindingMode.Default ? _description.Mode
            : _targetBinding?.DefaultMode is MvxBindingMode mode && mode != MvxBindingMode.Default ? mode : MvxBindingMode.OneWay;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                Unsubscribe();
                if (_targetBinding == null || Mode == MvxBindingMode.OneWayToSource) return;
                UpdateTarget();
                if (Mode != MvxBindingMode.OneTime) Subscribe();
            }
        }

        /// <summary>
        /// Each step is taken as a plain public property name, so an indexed step such as Items[2]
        /// or a dictionary key finds no property and the fallback value is used, whereas
        /// MvvmCross's source paths support indexers.
        /// </summary>
        string[] Path => string.IsNullOrEmpty(_description.SourcePath) || _description.SourcePath == "." ? new string[0] : _description.SourcePath.Split('.');

        static PropertyInfo PropertyOf(object source, string name)
        {
            try { return source?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance); }
            catch (AmbiguousMatchException) { return source.GetType().GetProperties().First(p => p.Name == name); }
        }

        bool TryRead(out object value, out object owner, out PropertyInfo leaf)
        {
            value = _dataContext;
            owner = null;
            leaf = null;
            foreach (var name in Path)
            {
                owner = value;
                leaf = PropertyOf(owner, name);
                if (leaf == null || leaf.GetIndexParameters().Length > 0) return false;
                value = leaf.GetValue(owner);
            }
            return true;
        }

        void UpdateTarget()
        {
            object value;
            try
            {
                if (!TryRead(out value, out _, out _)) value = _description.FallbackValue;
                if (_description.Converter != null)
                    value = _description.Converter.Convert(value, _targetBinding.TargetValueType, _description.ConverterParameter, CultureInfo.CurrentCulture);
            }
            catch (Exception ex)
            {
                MvvmCross.Logging.MvxLog.Instance?.Log(MvvmCross.Logging.MvxLogLevel.Warn, () => "Binding: reading " + _description.SourcePath + " failed", ex);
                return;
            }
            if (value == MvxBindingConstant.DoNothing) return;
            if (value == MvxBindingConstant.UnsetValue) value = _description.FallbackValue;
            try { _targetBinding.SetValue(value); }
            catch (Exception ex) { MvvmCross.Logging.MvxLog.Instance?.Log(MvvmCross.Logging.MvxLogLevel.Warn, () => "Binding: setting " + _description.TargetName + " failed", ex); }
        }

        void Subscribe()
        {
            object source = _dataContext;
            foreach (var name in Path.DefaultIfEmpty(null))
            {
                if (source is INotifyPropertyChanged notifying)
                {
                    var watched = name;
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (_updatingSource || (watched != null && !string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != watched)) return;
                        Unsubscribe();
                        UpdateTarget();
                        Subscribe();
                    };
                    notifying.PropertyChanged += handler;
                    lock (_subscriptions) _subscriptions.Add((notifying, handler));
                }
                if (name == null) break;
                var property = PropertyOf(source, name);
                if (property == null || property.GetIndexParameters().Length > 0) break;
                try { source = property.GetValue(source); } catch (Exception) { break; }
            }
        }

        void Unsubscribe()
        {
            lock (_subscriptions)
            {
                foreach (var (source, handler) in _subscriptions) source.PropertyChanged -= handler;
                _subscriptions.Clear();
            }
        }

        void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            if (!TryRead(out _, out var owner, out var leaf) || leaf == null || !leaf.CanWrite) return;
            var value = e.Value;
            if (_description.Converter != null)
                value = _description.Converter.ConvertBack(value, leaf.PropertyType, _description.ConverterParameter, CultureInfo.CurrentCulture);
            if (value == MvxBindingConstant.DoNothing || value == MvxBindingConstant.UnsetValue) return;
            _updatingSource = true;
            try { leaf.SetValue(owner, MvxTypes.Fit(value, leaf.PropertyType)); }
            catch (Exception ex) { MvvmCross.Logging.MvxLog.Instance?.Log(MvvmCross.Logging.MvxLogLevel.Warn, () => "Binding: writing " + _description.SourcePath + " failed", ex); }
            finally { _updatingSource = false; }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (!isDisposing) return;
            Unsubscribe();
            if (_targetBinding != null)
            {
                _targetBinding.ValueChanged -= OnTargetValueChanged;
                _targetBinding.Dispose();
            }
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value) { Value = value; }
        public object Value { get; }
    }

    public interface IMvxTargetBinding : IMvxBinding
    {
        Type TargetValueType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        void SubscribeToEvents();
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public abstract class MvxTargetBinding : MvxBinding, IMvxTargetBinding
    {
        readonly WeakReference _target;

        protected MvxTargetBinding(object target)
        {
            _target = new WeakReference(target);
        }

        protected object Target => _target.Target;

        public abstract Type TargetValueType { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public virtual void SubscribeToEvents() { }

        public abstract void SetValue(object value);

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        protected virtual void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));
    }

    public abstract class MvxTargetBinding<TTarget, TValue> : MvxTargetBinding where TTarget : class
    {
        protected MvxTargetBinding(TTarget target) : base(target) { }

        protected new TTarget Target => base.Target as TTarget;

        public override Type TargetValueType => typeof(TValue);

        public override void SetValue(object value)
        {
            var target = Target;
            if (target != null) SetValue((TValue)MvxTypes.Fit(value, typeof(TValue)));
        }

        protected abstract void SetValue(TValue value);
    }

    /// <summary>Sets the target through SetValueImpl; changes it reports while being set by the binding are not sent back.</summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        bool _isUpdatingTarget;

        protected MvxConvertingTargetBinding(object target) : base(target) { }

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null) return;
            _isUpdatingTarget = true;
            try { SetValueImpl(target, MakeSafeValue(value)); }
            finally { _isUpdatingTarget = false; }
        }

        protected virtual object MakeSafeValue(object value) => MvxTypes.Fit(value, TargetValueType);

        protected abstract void SetValueImpl(object target, object value);

        protected sealed override void FireValueChanged(object newValue)
        {
            if (_isUpdatingTarget) return;
            base.FireValueChanged(newValue);
        }
    }

    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target)
        {
            TargetPropertyInfo = targetPropertyInfo;
        }

        protected PropertyInfo TargetPropertyInfo { get; }

        public override Type TargetValueType => TargetPropertyInfo.PropertyType;

        protected override void SetValueImpl(object target, object value) => TargetPropertyInfo.SetValue(target, value);
    }

    public class MvxPropertyInfoTargetBinding<T> : MvxPropertyInfoTargetBinding where T : class
    {
        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo) { }

        protected T View => Target as T;
    }

    /// <summary>A property binding that reports the target's own changes through one of its events (TwoWay).</summary>
    public class MvxEventPropertyTargetBinding : MvxPropertyInfoTargetBinding
    {
        readonly EventInfo _event;
        readonly Func<object, object> _readArgs;
        Delegate _handler;

        readonly MvxBindingMode _defaultMode;

        public MvxEventPropertyTargetBinding(object target, PropertyInfo property, EventInfo changeEvent, Func<object, object> readArgs = null,
            MvxBindingMode defaultMode = MvxBindingMode.TwoWay)
            : base(target, property)
        {
            _event = changeEvent;
            _readArgs = readArgs;
            _defaultMode = defaultMode;
        }

        public override MvxBindingMode DefaultMode => _defaultMode;

        public override void SubscribeToEvents()
        {
            var target = Target;
            if (target == null || _event == null || _handler != null) return;
            Action<object, object> raise = (s, e) => FireValueChanged(_readArgs != null ? _readArgs(e) : TargetPropertyInfo.GetValue(Target));
            var parameters = _event.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            var call = Expression.Invoke(Expression.Constant(raise), Expression.Convert(parameters[0], typeof(object)), Expression.Convert(parameters[1], typeof(object)));
            _handler = Expression.Lambda(_event.EventHandlerType, call, parameters).Compile();
            _event.AddEventHandler(target, _handler);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _handler != null && Target != null) _event.RemoveEventHandler(Target, _handler);
            _handler = null;
            base.Dispose(isDisposing);
        }
    }

    /// <summary>Runs a bound command when the target raises an event (Click, ItemClick ...), with the item for list events.</summary>
    public class MvxEventCommandTargetBinding : MvxTargetBinding
    {
        readonly EventInfo _event;
        readonly Func<object, object, object> _parameter;
        Delegate _handler;
        ICommand _command;

        public MvxEventCommandTargetBinding(object target, EventInfo targetEvent, Func<object, object, object> parameter = null) : base(target)
        {
            _event = targetEvent;
            _parameter = parameter;
            Action<object, object> run = (s, e) =>
            {
                var argument = _parameter?.Invoke(Target, e);
                if (_command != null && _command.CanExecute(argument)) _command.Execute(argument);
            };
            var parameters = _event.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            var call = Expression.Invoke(Expression.Constant(run), Expression.Convert(parameters[0], typeof(object)), Expression.Convert(parameters[1], typeof(object)));
            _handler = Expression.Lambda(_event.EventHandlerType, call, parameters).Compile();
            _event.AddEventHandler(target, _handler);
        }

        public override Type TargetValueType => typeof(ICommand);

        public override void SetValue(object value) => _command = value as ICommand;

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _handler != null && Target != null) _event.RemoveEventHandler(Target, _handler);
            _handler = null;
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactory
    {
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    public interface IMvxTargetBindingFactoryRegistry : IMvxTargetBindingFactory
    {
        void RegisterFactory(IMvxPluginTargetBindingFactory factory);
    }

    public interface IMvxPluginTargetBindingFactory : IMvxTargetBindingFactory
    {
        IEnumerable<(Type TargetType, string Name)> SupportedTypes { get; }
    }

    public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory where TTarget : class
    {
        readonly string _name;
        readonly Func<TTarget, IMvxTargetBinding> _creator;

        public MvxCustomBindingFactory(string targetFakePropertyName, Func<TTarget, IMvxTargetBinding> targetBindingCreator)
        {
            _name = targetFakePropertyName;
            _creator = targetBindingCreator;
        }

        public IEnumerable<(Type TargetType, string Name)> SupportedTypes => new[] { (typeof(TTarget), _name) };

        public IMvxTargetBinding CreateBinding(object target, string targetName) => target is TTarget t && targetName == _name ? _creator(t) : null;
    }

    public class MvxSimplePropertyInfoTargetBindingFactory : IMvxPluginTargetBindingFactory
    {
        readonly Type _bindingType, _targetType;
        readonly string _propertyName;

        public MvxSimplePropertyInfoTargetBindingFactory(Type bindingType, Type targetType, string propertyName)
        {
            _bindingType = bindingType;
            _targetType = targetType;
            _propertyName = propertyName;
        }

        public IEnumerable<(Type TargetType, string Name)> SupportedTypes => new[] { (_targetType, _propertyName) };

        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            if (!_targetType.IsInstanceOfType(target) || targetName != _propertyName) return null;
            var property = target.GetType().GetProperty(_propertyName);
            return property == null ? null : (IMvxTargetBinding)Activator.CreateInstance(_bindingType, target, property);
        }
    }

    /// <summary>
    /// The registered factories (the most recently registered for the most derived type first), then the defaults: a
    /// command bound to an event of that name (Click, ItemClick ...), a property with a change event (Text, Checked ...:
    /// TwoWay), a plain property (OneWay).
    /// </summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        readonly List<IMvxPluginTargetBindingFactory> _factories = new List<IMvxPluginTargetBindingFactory>();
        static MvxTargetBindingFactoryRegistry _fallback;

        public static IMvxTargetBindingFactoryRegistry Current
            => Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<IMvxTargetBindingFactoryRegistry>(out var registry) ? registry
                : _fallback ?? (_fallback = new MvxTargetBindingFactoryRegistry());

        public void RegisterFactory(IMvxPluginTargetBindingFactory factory)
        {
            lock (_factories) _factories.Insert(0, factory);
        }

        public virtual IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            if (target == null || string.IsNullOrEmpty(targetName)) return null;
            IMvxPluginTargetBindingFactory[] factories;
            lock (_factories) factories = _factories.ToArray();
            for (var type = target.GetType(); type != null; type = type.BaseType)
                foreach (var factory in factories.Where(f => f.SupportedTypes.Any(s => s.TargetType == type && s.Name == targetName)))
                    if (factory.CreateBinding(target, targetName) is IMvxTargetBinding made) return made;
            foreach (var factory in factories)
                if (factory.CreateBinding(target, targetName) is IMvxTargetBinding made) return made;
            return CreateDefaultBinding(target, targetName);
        }

        /// <summary>
        /// Only names that match a public writable property or an event of the target are bound;
        /// custom names that MvvmCross's Android setup registers by default, such as Visible or
        /// Hidden on a view, find nothing here, and the binding only logs a warning.
        /// </summary>
        protected virtual IMvxTargetBinding CreateDefaultBinding(object target, string targetName)
        {
            var type = target.GetType();
            var property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == targetName && p.CanWrite)
                .OrderBy(p => p.DeclaringType == type ? 0 : 1).FirstOrDefault();
            var targetEvent = type.GetEvent(targetName);
            if (targetEvent != null && (property == null || !typeof(ICommand).IsAssignableFrom(property.PropertyType)))
                return new MvxEventCommandTargetBinding(target, targetEvent, ListItem);
            if (property == null) return null;
            var changed = type.GetEvent(targetName + "Changed") ?? type.GetEvent(targetName + "Change")
                          ?? (targetName == "Text" ? type.GetEvent("TextChanged") : null);
            var twoWay = target is Android.Widget.EditText || target is Android.Widget.CompoundButton ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;
            if (changed != null) return new MvxEventPropertyTargetBinding(target, property, changed, null, twoWay);
            // A preference reports its new value before keeping it.
            if (type.GetEvent("PreferenceChange") is EventInfo preferenceChange)
                return new MvxEventPropertyTargetBinding(target, property, preferenceChange,
                    e => e?.GetType().GetProperty("NewValue")?.GetValue(e)?.ToString(), MvxBindingMode.OneWay);
            return new MvxPropertyInfoTargetBinding(target, property);
        }

        /// <summary>The item behind a list event (the args' Position in the target's adapter), else nothing.</summary>
        static object ListItem(object target, object args)
        {
            var position = args?.GetType().GetProperty("Position")?.GetValue(args);
            if (!(position is int index)) return null;
            var adapter = target.GetType().GetProperty("Adapter")?.GetValue(target);
            var raw = adapter?.GetType().GetMethod("GetRawItem", new[] { typeof(int) });
            return raw?.Invoke(adapter, new object[] { index });
        }
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class
            => registry.RegisterFactory(new MvxCustomBindingFactory<TView>(customName, creator));

        public static void RegisterPropertyInfoBindingFactory(this IMvxTargetBindingFactoryRegistry registry, Type bindingType, Type targetType, string targetName)
            => registry.RegisterFactory(new MvxSimplePropertyInfoTargetBindingFactory(bindingType, targetType, targetName));
    }
}
