/*
 * Fixes ReactiveUI's generic ReactiveWindow to MainWindowViewModel as a plain, non-generic window
 * base class.
 */
using ReactiveUI;
using WelmeTor.ViewModel;

namespace WelmeTor
{
    public class MainWindowViewBase : ReactiveWindow<MainWindowViewModel>
    {
        public MainWindowViewBase()
        {

        }
    }
}
