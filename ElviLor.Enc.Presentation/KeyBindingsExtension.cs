/*
 * Turns a collection of definitions, each a gesture string plus a command, attached to a UIElement
 * into KeyBinding entries in that element's InputBindings. OnBindingsChanged subscribes a
 * per-element rebuild handler to the collection and registers its definitions. Every later
 * collection change makes that handler remove exactly the KeyBindings it added and register the
 * whole collection again. Each KeyBinding runs through a proxy that reads the definition's Command
 * and CommandParameter when the key is pressed, so bindings on those properties can resolve after
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace ElviLor.Enc.Presentation
{
    /// <summary>
    /// 행위(ICommand) 단위로 단축키를 부착하기 위한 정의.
    /// 컬렉션에 항목을 더하기만 하면 KeyBinding 등록은 KeyBindingsExtension이 담당한다.
    /// </summary>
    public class KeyBindingDefinition : Freezable
    {
        public static readonly DependencyProperty GestureProperty =
            DependencyProperty.Register("Gesture", typeof(string), typeof(KeyBindingDefinition));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(KeyBindingDefinition));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(KeyBindingDefinition));

        public string? Gesture
        {
            get => (string?)GetValue(GestureProperty);
            set => SetValue(GestureProperty, value);
        }

        public ICommand? Command
        {
            get => (ICommand?)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object? CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Freezable needs CreateInstanceCore to return a new instance of the exact type whenever
        /// it makes copies.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new KeyBindingDefinition();
    }

    /// <summary>XAML Resources에 둘 수 있는 KeyBindingDefinition 컬렉션 (Freezable).</summary>
    public sealed class KeyBindingDefinitionCollection : FreezableCollection<KeyBindingDefinition>
    {
        protected override Freezable CreateInstanceCore() => new KeyBindingDefinitionCollection();
    }

    /// <summary>KeyBindingDefinition를 요소의 InputBindings에 KeyBinding으로 부착.</summary>
    public static class KeyBindingsExtension
    {
        /// <summary>컬렉션이 바뀌면 등록을 다시 만들기 위한 요소별 핸들러.</summary>
        private static readonly DependencyProperty RebuildHandlerProperty =
            DependencyProperty.RegisterAttached("RebuildHandler", typeof(NotifyCollectionChangedEventHandler),
                typeof(KeyBindingsExtension));

        /// <summary>등록한 KeyBinding 목록 (해제 시 제거 대상).</summary>
        private static readonly DependencyProperty RegisteredProperty =
            DependencyProperty.RegisterAttached("Registered", typeof(List<KeyBinding>),
                typeof(KeyBindingsExtension));

        /// <summary>
        /// Registered under another name than its accessors, so the XAML reader goes through
        /// GetBindings instead of reading the still-null value directly.
        /// </summary>
        public static readonly DependencyProperty BindingsProperty =
            DependencyProperty.RegisterAttached("ShadowBindings", typeof(KeyBindingDefinitionCollection),
                typeof(KeyBindingsExtension), new PropertyMetadata(null, OnBindingsChanged));

        /// <summary>
        /// The collection is created on first read and stored, which raises OnBindingsChanged with
        /// an empty collection. Items that XAML adds afterwards arrive through CollectionChanged
        /// and the rebuild handler.
        /// </summary>
        public static KeyBindingDefinitionCollection GetBindings(DependencyObject target)
        {
            if (target.GetValue(BindingsProperty) is not KeyBindingDefinitionCollection collection)
            {
                collection = new KeyBindingDefinitionCollection();
                target.SetValue(BindingsProperty, collection);
            }
            return collection;
        }

        public static void SetBindings(DependencyObject target, KeyBindingDefinitionCollection value)
            => target.SetValue(BindingsProperty, value);

        private static void OnBindingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;

            // The old collection is handled first: its handler is detached and its KeyBindings are
            // removed before the new collection is registered. So the element never holds bindings
            // from two collections at once.
            if (e.OldValue is KeyBindingDefinitionCollection oldCollection)
            {
                ((INotifyCollectionChanged)oldCollection).CollectionChanged -= GetRebuildHandler(element);
                Unregister(element);
            }
            if (e.NewValue is KeyBindingDefinitionCollection newCollection)
            {
                ((INotifyCollectionChanged)newCollection).CollectionChanged += GetRebuildHandler(element);
                Register(element, newCollection);
            }
        }

        private static NotifyCollectionChangedEventHandler GetRebuildHandler(UIElement element)
        {
            // The delegate is created once per element and stored, because -= only detaches the
            // same delegate instance that was attached.
            if (element.GetValue(RebuildHandlerProperty) is not NotifyCollectionChangedEventHandler handler)
            {
                handler = (_, _) =>
                {
                    // A rebuild ignores what changed and re-registers the whole collection. For
                    // example, adding a third definition to two removes both bindings and adds
                    // three.
                    Unregister(element);
                    if (element.GetValue(BindingsProperty) is KeyBindingDefinitionCollection collection)
                        Register(element, collection);
                };
                element.SetValue(RebuildHandlerProperty, handler);
            }
            return handler;
        }

        private static void Register(UIElement element, KeyBindingDefinitionCollection bindings)
        {
            // The list records only the KeyBindings made here, so Unregister removes these and
            // leaves any other InputBindings on the element in place. A definition's Gesture is
            // read only at this point.
            var registered = new List<KeyBinding>();
            foreach (KeyBindingDefinition definition in bindings)
            {
                KeyGesture? gesture = ParseGesture(definition.Gesture);
                // A definition with an empty or unparsable gesture is skipped and adds nothing.
                if (gesture is null)
                    continue;
                // KeyBinding.Command을 공유하지 않고 정의별 프록시를 둔다.
                var binding = new KeyBinding(new DefinitionProxyCommand(definition), gesture);
                element.InputBindings.Add(binding);
                registered.Add(binding);
            }
            element.SetValue(RegisteredProperty, registered);
        }

        private static void Unregister(UIElement element)
        {
            if (element.GetValue(RegisteredProperty) is List<KeyBinding> registered)
            {
                foreach (KeyBinding binding in registered)
                    element.InputBindings.Remove(binding);
                element.ClearValue(RegisteredProperty);
            }
        }

        /// <summary>빈 값/잘못된 제스처는 null(부착 생략)로 처리한다.</summary>
        private static KeyGesture? ParseGesture(string? gesture)
        {
            if (string.IsNullOrWhiteSpace(gesture))
                return null;
            try
            {
                // KeyGestureConverter parses strings such as "Ctrl+S". A string it cannot turn
                // into a KeyGesture throws, and the error is traced instead of stopping the rest
                // of the registration.
                return (KeyGesture?)new KeyGestureConverter().ConvertFromString(gesture);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"[KeyBindingsExtension] 제스처 파싱 실패({gesture}): {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// 정의의 Command/CommandParameter를 실행 시점에 읽어 전달하는 전용 프록시.
        /// 정의의 Command가 나중에 바인딩되어도 그대로 반영된다.
        /// </summary>
        private sealed class DefinitionProxyCommand : ICommand
        {
            private readonly KeyBindingDefinition _definition;

            public DefinitionProxyCommand(KeyBindingDefinition definition)
            {
                _definition = definition;
            }

            /// <summary>
            /// Forwarding to CommandManager.RequerySuggested lets WPF re-ask CanExecute on its
            /// usual requery triggers, without the wrapped command raising anything.
            /// </summary>
            public event EventHandler? CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            /// <summary>
            /// The definition's CommandParameter takes precedence over the parameter that comes
            /// from the KeyBinding. With no Command bound, CanExecute returns false and Execute
            /// does nothing.
            /// </summary>
            public bool CanExecute(object? parameter)
                => _definition.Command?.CanExecute(_definition.CommandParameter ?? parameter) ?? false;

            public void Execute(object? parameter)
                => _definition.Command?.Execute(_definition.CommandParameter ?? parameter);
        }
    }
}
