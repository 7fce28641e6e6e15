/*
 * Fixes ReactiveUI's generic ReactiveWindow to DetailWindowViewModel as a plain,
 * parameterless-constructible window class.
 */
using System.Windows;
using ReactiveUI;
using WelmeTor.ViewModel;

namespace WelmeTor
{
    public class DetailWindowViewBase : ReactiveWindow<DetailWindowViewModel>
    {
        public DetailWindowViewBase()
            : base()
        {
        }
    }
}
