using System.IO;
using System.Reflection;
using ReactiveUI;

namespace WelmeTor.ViewModel
{
    /// <summary>
    /// バージョン画面のビューモデル
    /// </summary>
    public class VersionWindowViewModel : ReactiveObject
    {
        private const string OSS_LICENSE_FILENAME = "OssLicense.txt";

        private string _productNameWithVersion;
        private string _copyright;
        private string _ossLicenseText;

        public VersionWindowViewModel()
        {
            var assembly = typeof(VersionWindowViewModel).Assembly;
            ProductNameWithVersion = $"{assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product} Version {assembly.GetName().Version}";
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            // The license file is looked up next to the assembly file, not in the current
            // directory. If it is missing, the constructor throws.
            OssLicenseText = File.ReadAllText(Path.Combine(Path.GetDirectoryName(assembly.Location), OSS_LICENSE_FILENAME));
        }

        public string ProductNameWithVersion { get => _productNameWithVersion; set => this.RaiseAndSetIfChanged(ref _productNameWithVersion, value); }

        public string Copyright { get => _copyright; set => this.RaiseAndSetIfChanged(ref _copyright, value); }

        public string OssLicenseText { get => _ossLicenseText; set => this.RaiseAndSetIfChanged(ref _ossLicenseText, value); }
    }
}
