using System;
using System.Linq.Expressions;
using System.Windows;
using ReactiveUI;
using WelmeTor.ViewModel;

namespace WelmeTor
{
    /// <summary>
    /// MainWindow binds some controls in the form control.Bind(ViewModel, viewModel => ...,
    /// view => view.control.Property). ReactiveUI binds from the view, so these hand the binding on
    /// to the window that holds the control.
    /// </summary>
    internal static class MainWindowBindingMixins
    {
        public static IDisposable OneWayBind<TVMProp, TVProp>(this FrameworkElement control, MainWindowViewModel viewModel, Expression<Func<MainWindowViewModel, TVMProp>> vmProperty, Expression<Func<MainWindow, TVProp>> viewProperty)
        {
            return ((MainWindow)Window.GetWindow(control)).OneWayBind(viewModel, vmProperty, viewProperty);
        }

        public static IDisposable Bind<TVMProp, TVProp>(this FrameworkElement control, MainWindowViewModel viewModel, Expression<Func<MainWindowViewModel, TVMProp>> vmProperty, Expression<Func<MainWindow, TVProp>> viewProperty)
        {
            return ((MainWindow)Window.GetWindow(control)).Bind(viewModel, vmProperty, viewProperty);
        }
    }
}
