/*
 * Mirrors one Zprojector into properties of its own for the detail screen. Update copies every
 * value across, once at construction and again after GetDetailInfosAsync has run, and it derives
 * two model flags from the model name. Because the values are copies, the screen does not follow
 * later changes to the Zprojector until the next Update. The list properties start out filled with
 * blank strings and keep that content while the projector has no list of its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using WelmeTor.Model;

namespace WelmeTor.ViewModel
{
    /// <summary>
    /// 詳細画面のビューモデル
    /// </summary>
    public class DetailWindowViewModel : ReactiveObject
    {
        /// <summary>
        /// Handed to GetDetailInfosAsync and read back by Update; this class never replaces it.
        /// </summary>
        private readonly Zprojector _pj;

        private string _projectorName;
        public string ProjectorName { get => _projectorName; set => this.RaiseAndSetIfChanged(ref _projectorName, value); }

        private string _ipAddress;
        public string IpAddress { get => _ipAddress; set => this.RaiseAndSetIfChanged(ref _ipAddress, value); }

        private string _password;
        public string Password { get => _password; set => this.RaiseAndSetIfChanged(ref _password, value); }

        private string _lampTime;
        public string LampTime { get => _lampTime; set => this.RaiseAndSetIfChanged(ref _lampTime, value); }

        private string _status;
        public string Status { get => _status; set => this.RaiseAndSetIfChanged(ref _status, value); }

        private string _model;
        public string Model { get => _model; set => this.RaiseAndSetIfChanged(ref _model, value); }

        private string _serialNumber;
        public string SerialNumber { get => _serialNumber; set => this.RaiseAndSetIfChanged(ref _serialNumber, value); }

        private string _class;
        public string Class { get => _class; set => this.RaiseAndSetIfChanged(ref _class, value); }

        private string _otherInformation;
        public string OtherInformation { get => _otherInformation; set => this.RaiseAndSetIfChanged(ref _otherInformation, value); }

        private string _firmwareDDP;
        public string FirmwareDDP { get => _firmwareDDP; set => this.RaiseAndSetIfChanged(ref _firmwareDDP, value); }

        private string _firmwareLAN;
        public string FirmwareLAN { get => _firmwareLAN; set => this.RaiseAndSetIfChanged(ref _firmwareLAN, value); }

        private string _tempT1;
        public string TempT1 { get => _tempT1; set => this.RaiseAndSetIfChanged(ref _tempT1, value); }

        private string _tempT2;
        public string TempT2 { get => _tempT2; set => this.RaiseAndSetIfChanged(ref _tempT2, value); }

        private string _detailError;
        public string DetailError { get => _detailError; set => this.RaiseAndSetIfChanged(ref _detailError, value); }

        private string _ledIndicatior;
        public string LedIndicatior { get => _ledIndicatior; set => this.RaiseAndSetIfChanged(ref _ledIndicatior, value); }

        private string _firmwareMain;
        public string FirmwareMain { get => _firmwareMain; set => this.RaiseAndSetIfChanged(ref _firmwareMain, value); }

        private string _firmwareF_MCU;
        public string FirmwareF_MCU { get => _firmwareF_MCU; set => this.RaiseAndSetIfChanged(ref _firmwareF_MCU, value); }

        private string _firmwareA_MCU;
        public string FirmwareA_MCU { get => _firmwareA_MCU; set => this.RaiseAndSetIfChanged(ref _firmwareA_MCU, value); }

        private string _firmwareScaler;
        public string FirmwareScaler { get => _firmwareScaler; set => this.RaiseAndSetIfChanged(ref _firmwareScaler, value); }

        private string _firmwareFormatter;
        public string FirmwareFormatter { get => _firmwareFormatter; set => this.RaiseAndSetIfChanged(ref _firmwareFormatter, value); }

        private string _firmwareHDBaseT;
        public string FirmwareHDBaseT { get => _firmwareHDBaseT; set => this.RaiseAndSetIfChanged(ref _firmwareHDBaseT, value); }

        private string _tempSystem;
        public string TempSystem { get => _tempSystem; set => this.RaiseAndSetIfChanged(ref _tempSystem, value); }

        private string _tempDMDBoard;
        public string TempDMDBoard { get => _tempDMDBoard; set => this.RaiseAndSetIfChanged(ref _tempDMDBoard, value); }

        private string _tempEnvironment;
        public string TempEnvironment { get => _tempEnvironment; set => this.RaiseAndSetIfChanged(ref _tempEnvironment, value); }

        private string _tempPW;
        public string TempPW { get => _tempPW; set => this.RaiseAndSetIfChanged(ref _tempPW, value); }

        /// <summary>
        /// Holds only the input names, taken from the projector's SupportInputs.
        /// </summary>
        private List<string> _inputs = new List<string>();
        public List<string> Inputs { get => _inputs; set => this.RaiseAndSetIfChanged(ref _inputs, value); }

        /// <summary>
        /// There are 10 slots each for target and current fan speed, 6 for TempBLDs and 16 for
        /// FanInfos. A list from the projector replaces the blank one whole, whatever its length.
        /// </summary>
        private List<string> _fanTargetSpeeds = NewList(10);
        public List<string> FanTargetSpeeds { get => _fanTargetSpeeds; set => this.RaiseAndSetIfChanged(ref _fanTargetSpeeds, value); }

        private List<string> _fanCurrentSpeeds = NewList(10);
        public List<string> FanCurrentSpeeds { get => _fanCurrentSpeeds; set => this.RaiseAndSetIfChanged(ref _fanCurrentSpeeds, value); }

        private List<string> _tempBLDs = NewList(6);
        public List<string> TempBLDs { get => _tempBLDs; set => this.RaiseAndSetIfChanged(ref _tempBLDs, value); }

        private List<string> _fanInfos = NewList(16);
        public List<string> FanInfos { get => _fanInfos; set => this.RaiseAndSetIfChanged(ref _fanInfos, value); }

        /// <summary>
        /// The two flags are never both true, because Update sets IsFpZModel only while
        /// IsFpZuhModel is false.
        /// </summary>
        private bool _isFpZModel;
        public bool IsFpZModel { get => _isFpZModel; set => this.RaiseAndSetIfChanged(ref _isFpZModel, value); }

        private bool _isFpZuhModel;
        public bool IsFpZuhModel { get => _isFpZuhModel; set => this.RaiseAndSetIfChanged(ref _isFpZuhModel, value); }

        public DetailWindowViewModel(Zprojector pj)
        {
            _pj = pj;
            Update();
        }

        /// <summary>
        /// 詳細情報を取得して表示する。awaitの後はUIスレッドで値を設定する
        /// </summary>
        public async Task GetProjectorDetailStatusAsync()
        {
            // If the read throws, Update is skipped and the values shown before stay in place.
            await ZprojectorControl.GetDetailInfosAsync(_pj);
            Update();
        }

        /// <summary>
        /// 一覧は初めから全長を持ち、インデックスのバインドが成り立つようにする
        /// </summary>
        private static List<string> NewList(int count)
        {
            // Example: NewList(6) gives six empty strings rather than nulls, so the slots show
            // blank text.
            return Enumerable.Repeat(string.Empty, count).ToList();
        }

        private void Update()
        {
            ProjectorName = _pj.Name;
            IpAddress = _pj.IPAddress;
            Password = _pj.Password;
            LampTime = _pj.LampTime;
            Status = _pj.Status;
            Model = _pj.Model;
            // A null SupportInputs gives an empty list. A new list is built on every call, so
            // Inputs raises a change each time.
            Inputs = _pj.SupportInputs?.Select(i => i.Name).ToList() ?? new List<string>();
            SerialNumber = _pj.SerialNumber;
            Class = _pj.Class;
            OtherInformation = _pj.OtherInformation;
            FirmwareDDP = _pj.FirmwareDDP;
            FirmwareLAN = _pj.FirmwareLAN;
            TempT1 = _pj.TempT1;
            TempT2 = _pj.TempT2;
            DetailError = _pj.DetailError;
            LedIndicatior = _pj.LedIndicator;
            // The ?? keeps the current list when the projector has none. Example: after a read
            // that returned speeds, a later null leaves those earlier speeds on screen.
            FanTargetSpeeds = _pj.FanTargetSpeeds ?? FanTargetSpeeds;
            FanCurrentSpeeds = _pj.FanCurrentSpeeds ?? FanCurrentSpeeds;
            FirmwareMain = _pj.FirmwareMain;
            FirmwareF_MCU = _pj.FirmwareF_MCU;
            FirmwareA_MCU = _pj.FirmwareA_MCU;
            FirmwareScaler = _pj.FirmwareScaler;
            FirmwareFormatter = _pj.FirmwareFormatter;
            FirmwareHDBaseT = _pj.FirmwareHDBaseT;
            TempSystem = _pj.TempSystem;
            TempDMDBoard = _pj.TempDMDBoard;
            TempEnvironment = _pj.TempEnvironment;
            TempPW = _pj.TempPW;
            TempBLDs = _pj.TempBLDs ?? TempBLDs;
            FanInfos = _pj.FanInfos ?? FanInfos;
            // FP-ZUHもFP-Zで始まるため、先に判定する
            IsFpZuhModel = _pj.Model != null && _pj.Model.StartsWith("FP-ZUH");
            // StartsWith here is case-sensitive. Example: a model starting "FP-ZUH" sets only
            // IsFpZuhModel, any other model starting "FP-Z" sets only IsFpZModel, and a null model
            // clears both.
            IsFpZModel = _pj.Model != null && _pj.Model.StartsWith("FP-Z") && !IsFpZuhModel;
        }
    }
}
