/*
 * Gives a XAML property a value kept in view-side state under a key. ProvideValue creates a
 * ViewStateProxy for the target element and binds the property to the proxy's Value. Until the
 * element is loaded, the proxy holds the default locally. On load it finds the element's
 * StateScope and gets or adds the entry for the key, seeded with the local value. From then on,
 * reads and writes go through that entry's State<object>, and its changes are passed on as Value
 * changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// XAML에서 뷰에만 상태를 남기는 확장 마크업.
/// <para>
/// 사용 예:
/// {a:UseState Key=ShowHomeInformation, Default=True}
/// </para>
/// </summary>
[MarkupExtensionReturnType(typeof(object))]
public class UseStateExtension : MarkupExtension
{
    public UseStateExtension()
    {
    }

    public UseStateExtension(string key)
    {
        Key = key;
    }

    [ConstructorArgument("key")]
    public string? Key { get; set; }

    public object? Default { get; set; }

    public bool Persist { get; set; }

    public BindingMode Mode { get; set; }

    public UpdateSourceTrigger UpdateSourceTrigger { get; set; } = UpdateSourceTrigger.Default;

    public IValueConverter? Converter { get; set; }

    public string? StringFormat { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // A missing or empty Key throws when the XAML loads instead of silently binding to
        // nothing.
        if (string.IsNullOrEmpty(Key))
        {
            throw new InvalidOperationException("[UseState] Key는 필수입니다.");
        }

        var targetProvider = serviceProvider.GetService(typeof(IProvideValueTarget))
            as IProvideValueTarget;

        if (targetProvider?.TargetObject is not DependencyObject target
            || targetProvider.TargetProperty is not DependencyProperty)
        {
            // Returning the extension itself puts off the work when the target is not a dependency
            // property on a DependencyObject, as while templates are being parsed.
            return this;
        }

        // Each target gets its own proxy; elements sharing a key meet only through the shared
        // state found in Resolve.
        var proxy = new ViewStateProxy(
            target,
            Key,
            Default,
            Persist);

        // Mode has no initializer, so it is BindingMode's zero value, TwoWay, and edits go back
        // into the proxy's Value setter unless Mode is set.
        var binding = new Binding(nameof(ViewStateProxy.Value))
        {
            Source = proxy,
            Mode = Mode,
            UpdateSourceTrigger = UpdateSourceTrigger,
            Converter = Converter,
            StringFormat = StringFormat,
        };

        return binding.ProvideValue(serviceProvider);
    }

    private sealed class ViewStateProxy : INotifyPropertyChanged
    {
        private readonly DependencyObject _target;
        private readonly string _key;
        private readonly bool _persist;

        private object? _local;
        private State<object>? _state;

        public ViewStateProxy(
            DependencyObject target,
            string key,
            object? defaultValue,
            bool persist)
        {
            _target = target;
            _key = key;
            _persist = persist;
            _local = defaultValue;

            // A target that is already loaded resolves at once; otherwise resolution waits for its
            // first Loaded event. A DependencyObject that is neither kind never resolves and keeps
            // the local value.
            if ((target is FrameworkElement { IsLoaded: true })
                || (target is FrameworkContentElement { IsLoaded: true }))
            {
                Resolve();
                return;
            }

            if (target is FrameworkElement element)
            {
                element.Loaded += OnLoaded;
            }
            else if (target is FrameworkContentElement content)
            {
                content.Loaded += OnLoaded;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public object? Value
        {
            // Before Resolve the local value is read and written; after it, the shared state is.
            get => _state is null ? _local : _state.Value;
            set
            {
                if (_state is not null)
                {
                    _state.Set(value);
                }
                else
                {
                    _local = value;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // Unsubscribes so that a reload doesn't go through this handler again; Resolve
                // also returns early once the state is set.
                element.Loaded -= OnLoaded;
            }
            else if (sender is FrameworkContentElement content)
            {
                content.Loaded -= OnLoaded;
            }

            Resolve();
        }

        private void Resolve()
        {
            if (_state is not null)
            {
                return;
            }

            ViewStateDictionary states = StateScope.GetStates(
                StateScope.FindScope(_target));

            // Passes the current local value, which includes anything the binding wrote before
            // load.
            ViewStateEntry entry = states.GetOrAddEntry(
                _key,
                _local,
                _persist,
                out bool existed);

            _state = entry.State;
            // Relays changes from the shared state, so other views using the same key update this
            // target. The subscription is weak, so a scope's state that outlives a discarded view
            // does not keep this proxy and its element alive.
            PropertyChangedEventManager.AddHandler(_state, (_, _) => PropertyChanged?.Invoke(
                this,
                ValueArgs), string.Empty);

            // Notifies when the key is new, or when an existing entry differs from what the target
            // shows: with Default=True and the scope already holding False, the element switches
            // to False.
            if (!existed || !Equals(_state.Value, _local))
            {
                PropertyChanged?.Invoke(this, ValueArgs);
            }
        }

        /// <summary>
        /// One shared args instance serves every notification, since it only carries the property
        /// name.
        /// </summary>
        private static readonly PropertyChangedEventArgs ValueArgs =
            new(nameof(Value));
    }
}
