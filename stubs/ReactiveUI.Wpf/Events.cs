// STAND-IN for the ReactiveUI.Events.WPF package, which no registry here serves: Events() with only
// the events the program's windows subscribe to, each an observable of its event args. As in that
// package, each Events() lives in the namespace of the control type it extends.
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows
{
    public static class EventsMixin
    {
        public static UIElementEvents Events(this UIElement item) => new UIElementEvents(item);

        public static FrameworkElementEvents Events(this FrameworkElement item) => new FrameworkElementEvents(item);

        public static WindowEvents Events(this Window item) => new WindowEvents(item);
    }

    /// <summary>
    /// Only these two UIElement events are offered here. The ReactiveUI.Events package has an
    /// observable for every event a type declares; the same holds for each Events class below.
    /// </summary>
    public class UIElementEvents
    {
        private readonly UIElement _data;

        public UIElementEvents(UIElement data)
        {
            _data = data;
        }

        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp =>
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => _data.PreviewMouseRightButtonUp += h, h => _data.PreviewMouseRightButtonUp -= h).Select(x => x.EventArgs);

        public IObservable<KeyEventArgs> PreviewKeyDown =>
            Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(h => _data.PreviewKeyDown += h, h => _data.PreviewKeyDown -= h).Select(x => x.EventArgs);
    }

    public class FrameworkElementEvents : UIElementEvents
    {
        private readonly FrameworkElement _data;

        public FrameworkElementEvents(FrameworkElement data) : base(data)
        {
            _data = data;
        }

        public IObservable<SizeChangedEventArgs> SizeChanged =>
            Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(h => _data.SizeChanged += h, h => _data.SizeChanged -= h).Select(x => x.EventArgs);
    }

    public class WindowEvents : FrameworkElementEvents
    {
        private readonly Window _data;

        public WindowEvents(Window data) : base(data)
        {
            _data = data;
        }

        public IObservable<CancelEventArgs> Closing =>
            Observable.FromEventPattern<CancelEventHandler, CancelEventArgs>(h => _data.Closing += h, h => _data.Closing -= h).Select(x => x.EventArgs);
    }
}

namespace System.Windows.Controls
{
    public static class EventsMixin
    {
        public static ControlEvents Events(this Control item) => new ControlEvents(item);

        public static ExpanderEvents Events(this Expander item) => new ExpanderEvents(item);

        public static MenuItemEvents Events(this MenuItem item) => new MenuItemEvents(item);

        public static TreeViewEvents Events(this TreeView item) => new TreeViewEvents(item);
    }

    public class ControlEvents : FrameworkElementEvents
    {
        private readonly Control _data;

        public ControlEvents(Control data) : base(data)
        {
            _data = data;
        }

        public IObservable<MouseButtonEventArgs> MouseDoubleClick =>
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => _data.MouseDoubleClick += h, h => _data.MouseDoubleClick -= h).Select(x => x.EventArgs);
    }

    public class ExpanderEvents : ControlEvents
    {
        private readonly Expander _data;

        public ExpanderEvents(Expander data) : base(data)
        {
            _data = data;
        }

        public IObservable<RoutedEventArgs> Expanded =>
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => _data.Expanded += h, h => _data.Expanded -= h).Select(x => x.EventArgs);
    }

    public class MenuItemEvents : ControlEvents
    {
        private readonly MenuItem _data;

        public MenuItemEvents(MenuItem data) : base(data)
        {
            _data = data;
        }

        public IObservable<RoutedEventArgs> Click =>
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => _data.Click += h, h => _data.Click -= h).Select(x => x.EventArgs);
    }

    public class TreeViewEvents : ControlEvents
    {
        private readonly TreeView _data;

        public TreeViewEvents(TreeView data) : base(data)
        {
            _data = data;
        }

        public IObservable<RoutedPropertyChangedEventArgs<object>> SelectedItemChanged =>
            Observable.FromEventPattern<RoutedPropertyChangedEventHandler<object>, RoutedPropertyChangedEventArgs<object>>(h => _data.SelectedItemChanged += h, h => _data.SelectedItemChanged -= h).Select(x => x.EventArgs);
    }
}

namespace System.Windows.Controls.Primitives
{
    public static class EventsMixin
    {
        public static ButtonBaseEvents Events(this ButtonBase item) => new ButtonBaseEvents(item);

        public static SelectorEvents Events(this Selector item) => new SelectorEvents(item);

        public static TextBoxBaseEvents Events(this TextBoxBase item) => new TextBoxBaseEvents(item);

        public static RangeBaseEvents Events(this RangeBase item) => new RangeBaseEvents(item);
    }

    public class ButtonBaseEvents : ControlEvents
    {
        private readonly ButtonBase _data;

        public ButtonBaseEvents(ButtonBase data) : base(data)
        {
            _data = data;
        }

        public IObservable<RoutedEventArgs> Click =>
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => _data.Click += h, h => _data.Click -= h).Select(x => x.EventArgs);
    }

    public class SelectorEvents : ControlEvents
    {
        private readonly Selector _data;

        public SelectorEvents(Selector data) : base(data)
        {
            _data = data;
        }

        public IObservable<SelectionChangedEventArgs> SelectionChanged =>
            Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(h => _data.SelectionChanged += h, h => _data.SelectionChanged -= h).Select(x => x.EventArgs);
    }

    public class TextBoxBaseEvents : ControlEvents
    {
        private readonly TextBoxBase _data;

        public TextBoxBaseEvents(TextBoxBase data) : base(data)
        {
            _data = data;
        }

        public IObservable<TextChangedEventArgs> TextChanged =>
            Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(h => _data.TextChanged += h, h => _data.TextChanged -= h).Select(x => x.EventArgs);
    }

    public class RangeBaseEvents : ControlEvents
    {
        private readonly RangeBase _data;

        public RangeBaseEvents(RangeBase data) : base(data)
        {
            _data = data;
        }

        public IObservable<RoutedPropertyChangedEventArgs<double>> ValueChanged =>
            Observable.FromEventPattern<RoutedPropertyChangedEventHandler<double>, RoutedPropertyChangedEventArgs<double>>(h => _data.ValueChanged += h, h => _data.ValueChanged -= h).Select(x => x.EventArgs);
    }
}
