using System.Reactive.Disposables;
using ReactiveUI;
using WelmeTor.ViewComponents.Windows;
using WelmeTor.ViewModel;
using System.Reactive.Linq;
using System.Windows.Controls;
using WelmeTor.Util;
using WelmeTor.Log;
using System.Reactive.Subjects;

namespace WelmeTor
{
    /// <summary>ConfigWindowのビュー基底クラスです。</summary>
    /// <remarks>
    /// 【引用】https://github.com/reactiveui/ReactiveUI/issues/1499
    /// </remarks>
    public class ConfigWindowViewBase : ReactiveWindow<ConfigWindowViewModel>
    {
    }
}
