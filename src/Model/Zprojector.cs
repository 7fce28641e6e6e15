/*
 * Holds one projector's connection data and every value read back from it, as ReactiveUI
 * properties that raise a change only when the new value differs from the old one.
 * MainWindowViewModel.UpdateProjectors builds a fresh instance for each ProjectorSetting of the
 * selected group and fills only Name, IPAddress and Password. ZprojectorControl's basic and detail
 * reads fill the rest later, so every read value starts as null or false, and switching groups
 * drops what was read. DetailWindowViewModel copies these values into its own properties in
 * Update, and MainWindowViewModel.SelectProjector takes SupportInputs from here.
 */
using System.Collections.Generic;
using ReactiveUI;

namespace WelmeTor.Model
{
    /// <summary>
    /// One registered projector and what was last read from it. The reads fill it on worker
    /// threads while the lists show it, so every change raises PropertyChanged.
    /// </summary>
    public class Zprojector : ReactiveObject
    {
        /// <summary>
        /// Name, IPAddress and Password are copies of the group's ProjectorSetting values taken
        /// when the list is built, so changing them here writes nothing back to the saved
        /// configuration.
        /// </summary>
        private string _name;
        public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }

        private string _ipAddress;
        public string IPAddress { get => _ipAddress; set => this.RaiseAndSetIfChanged(ref _ipAddress, value); }

        private string _password;
        public string Password { get => _password; set => this.RaiseAndSetIfChanged(ref _password, value); }

        private string _class;
        public string Class { get => _class; set => this.RaiseAndSetIfChanged(ref _class, value); }

        private string _model;
        public string Model { get => _model; set => this.RaiseAndSetIfChanged(ref _model, value); }

        private string _company;
        public string Company { get => _company; set => this.RaiseAndSetIfChanged(ref _company, value); }

        /// <summary>
        /// Strings are compared by value, so a read that brings back the same text as before raises
        /// no PropertyChanged and the bound cell is left as is.
        /// </summary>
        private string _status;
        public string Status { get => _status; set => this.RaiseAndSetIfChanged(ref _status, value); }

        private string _error;
        public string Error { get => _error; set => this.RaiseAndSetIfChanged(ref _error, value); }

        private string _errorDetail;
        public string ErrorDetail { get => _errorDetail; set => this.RaiseAndSetIfChanged(ref _errorDetail, value); }

        private string _input;
        public string Input { get => _input; set => this.RaiseAndSetIfChanged(ref _input, value); }

        private string _mute;
        public string Mute { get => _mute; set => this.RaiseAndSetIfChanged(ref _mute, value); }

        private string _lampTime;
        public string LampTime { get => _lampTime; set => this.RaiseAndSetIfChanged(ref _lampTime, value); }

        private string _serialNumber;
        public string SerialNumber { get => _serialNumber; set => this.RaiseAndSetIfChanged(ref _serialNumber, value); }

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

        /// <summary>
        /// DetailError is a separate value from Error and ErrorDetail, and it is the only one of
        /// the three that DetailWindowViewModel copies.
        /// </summary>
        private string _detailError;
        public string DetailError { get => _detailError; set => this.RaiseAndSetIfChanged(ref _detailError, value); }

        /// <summary>
        /// Copied into DetailWindowViewModel.LedIndicatior.
        /// </summary>
        private string _ledIndicator;
        public string LedIndicator { get => _ledIndicator; set => this.RaiseAndSetIfChanged(ref _ledIndicator, value); }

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
        /// The support flags stay false until a read sets them. Nothing in this class ties
        /// IsRemoteOrWebAppSupport to IsRemoteControlSupport or IsWebAppSupport, so it holds
        /// whatever was last assigned to it.
        /// </summary>
        private bool _isZcommandSupport;
        public bool IsZcommandSupport { get => _isZcommandSupport; set => this.RaiseAndSetIfChanged(ref _isZcommandSupport, value); }

        private bool _isRemoteControlSupport;
        public bool IsRemoteControlSupport { get => _isRemoteControlSupport; set => this.RaiseAndSetIfChanged(ref _isRemoteControlSupport, value); }

        private bool _isWebAppSupport;
        public bool IsWebAppSupport { get => _isWebAppSupport; set => this.RaiseAndSetIfChanged(ref _isWebAppSupport, value); }

        private bool _isRemoteOrWebAppSupport;
        public bool IsRemoteOrWebAppSupport { get => _isRemoteOrWebAppSupport; set => this.RaiseAndSetIfChanged(ref _isRemoteOrWebAppSupport, value); }

        private bool _isDetailCommandSupport;
        public bool IsDetailCommandSupport { get => _isDetailCommandSupport; set => this.RaiseAndSetIfChanged(ref _isDetailCommandSupport, value); }

        /// <summary>
        /// MainWindowViewModel.SelectProjector falls back to an empty list when this is null, and
        /// DetailWindowViewModel keeps only each entry's Name. Lists are compared by reference, so
        /// only assigning a new list raises PropertyChanged, and adding to the current list raises
        /// nothing.
        /// </summary>
        private List<SupportInput> _supportInputs;
        public List<SupportInput> SupportInputs { get => _supportInputs; set => this.RaiseAndSetIfChanged(ref _supportInputs, value); }

        /// <summary>
        /// While a fan or temperature list is null, DetailWindowViewModel keeps its own blank list
        /// of fixed length: 10 for both fan-speed lists, 6 for TempBLDs and 16 for FanInfos.
        /// </summary>
        private List<string> _fanTargetSpeeds;
        public List<string> FanTargetSpeeds { get => _fanTargetSpeeds; set => this.RaiseAndSetIfChanged(ref _fanTargetSpeeds, value); }

        private List<string> _fanCurrentSpeeds;
        public List<string> FanCurrentSpeeds { get => _fanCurrentSpeeds; set => this.RaiseAndSetIfChanged(ref _fanCurrentSpeeds, value); }

        private List<string> _tempBLDs;
        public List<string> TempBLDs { get => _tempBLDs; set => this.RaiseAndSetIfChanged(ref _tempBLDs, value); }

        private List<string> _fanInfos;
        public List<string> FanInfos { get => _fanInfos; set => this.RaiseAndSetIfChanged(ref _fanInfos, value); }
    }
}
