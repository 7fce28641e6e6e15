using ReactiveUI;

namespace WelmeTor.Model
{
    /// <summary>
    /// One projector found by the search. IsSelected is the check box of the result grid.
    /// </summary>
    public class SearchResult : ReactiveObject
    {
        private bool _isSelected;
        public bool IsSelected { get => _isSelected; set => this.RaiseAndSetIfChanged(ref _isSelected, value); }

        public string Name { get; set; }

        public string IPAddress { get; set; }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public string MACAddress { get; set; }
    }
}
