using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls.Primitives;
using WelmeTor.Log;
using System;
using WelmeTor.ViewModel;

namespace WelmeTor
{
    public class VersionWindowViewBase : ReactiveWindow<VersionWindowViewModel>
    {
    }

    public partial class VersionWindow : VersionWindowViewBase
    {
        public VersionWindow()
        {
            this.InitializeComponent();
            this.ViewModel = new VersionWindowViewModel();
            // Bindings and subscriptions are set up on each activation and released with it.
            this.WhenActivated(this.InitializeProductInfoTab);
        }


        private void InitializeProductInfoTab (CompositeDisposable disposable)
        {
            this.Bind(this.ViewModel, viewModel => viewModel.ProductNameWithVersion, view => view._version.Content).DisposeWith(disposable);
            this.Bind(this.ViewModel, viewModel => viewModel.Copyright, view => view._copyright.Content).DisposeWith(disposable);
            // Besides the bindings, each value change is also written straight into its label, so
            // the label shows the latest view model value.
            this.WhenAnyValue(x => x.ViewModel.ProductNameWithVersion).Subscribe(x => this._version.Content = x).DisposeWith(disposable);
            this.WhenAnyValue(x => x.ViewModel.Copyright).Subscribe(x => this._copyright.Content = x).DisposeWith(disposable);

            this.Bind(this.ViewModel, viewModel => viewModel.OssLicenseText, view => view._txtLicense.Text).DisposeWith(disposable);
            this.WhenAnyValue(x => x.ViewModel.OssLicenseText).Subscribe(x => this._txtLicense.Text  = x).DisposeWith(disposable);

            // Closing the window ends activation, which disposes every subscription made here.
            this._btnClose.Events().Click.Subscribe(x => 
            {
                UserOperationLog.Write(ControlLog.Button, ActionLog.Click, "Close", "");
                this.Close();
            }).DisposeWith(disposable);
        }
    }
}
