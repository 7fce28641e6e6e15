// STAND-IN for the ReactiveUI.WPF package, which no registry here serves: only what the program's
// windows call. ReactiveWindow<T>, its activation from Loaded and Unloaded, dependency-property
// change observation for Bind and OneWayBind, a bool to Visibility converter and
// RxApp.MainThreadScheduler on the WPF dispatcher. The windows never register these, so the first
// ReactiveWindow registers them itself.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Splat;

namespace ReactiveUI
{
    /// <summary>A Window that is the view of a TViewModel.</summary>
    public class ReactiveWindow<TViewModel> : Window, IViewFor<TViewModel>, ICanActivate
        where TViewModel : class
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(TViewModel), typeof(ReactiveWindow<TViewModel>), new PropertyMetadata(null));

        static ReactiveWindow()
        {
            WpfRegistrations.Register();
        }

        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        IObservable<Unit> ICanActivate.Activated =>
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => Loaded += h, h => Loaded -= h).Select(_ => Unit.Default);

        IObservable<Unit> ICanActivate.Deactivated =>
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => Unloaded += h, h => Unloaded -= h).Select(_ => Unit.Default)
                .Merge(Observable.FromEventPattern(h => Closed += h, h => Closed -= h).Select(_ => Unit.Default));
    }

    /// <summary>How OneWayBind turns a bool into a Visibility.</summary>
    [Flags]
    public enum BooleanToVisibilityHint
    {
        /// <summary>true: Visible, false: Collapsed.</summary>
        None = 0,
        /// <summary>false: Visible, true: hidden.</summary>
        Inverse = 1 << 1,
        /// <summary>Hidden instead of Collapsed.</summary>
        UseHidden = 1 << 2,
    }

    internal static class WpfRegistrations
    {
        private static bool s_registered;

        public static void Register()
        {
            if (s_registered)
            {
                return;
            }

            s_registered = true;
            Locator.CurrentMutable.RegisterConstant(new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
            Locator.CurrentMutable.RegisterConstant(new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));
            RxApp.MainThreadScheduler = new DispatcherScheduler(Application.Current?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher);
        }
    }

    /// <summary>Observes a dependency property, so that changes in a control flow to the view model.</summary>
    public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            return typeof(DependencyObject).IsAssignableFrom(type) && FindProperty(type, propertyName) != null ? 4 : 0;
        }

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, System.Linq.Expressions.Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(FindProperty(sender.GetType(), propertyName), sender.GetType());
            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return () => descriptor.RemoveValueChanged(sender, handler);
            });
        }

        private static DependencyProperty FindProperty(Type type, string propertyName)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => f.Name == propertyName + "Property" && f.FieldType == typeof(DependencyProperty))
                .Select(f => (DependencyProperty)f.GetValue(null))
                .FirstOrDefault();
        }
    }

    /// <summary>bool to Visibility, honouring BooleanToVisibilityHint.</summary>
    public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            return fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            var hint = conversionHint is BooleanToVisibilityHint h ? h : BooleanToVisibilityHint.None;
            bool visible = (bool)from ^ hint.HasFlag(BooleanToVisibilityHint.Inverse);
            result = visible ? Visibility.Visible : hint.HasFlag(BooleanToVisibilityHint.UseHidden) ? Visibility.Hidden : Visibility.Collapsed;
            return true;
        }
    }
}
