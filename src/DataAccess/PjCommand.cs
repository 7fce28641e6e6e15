/*
 * Defines command identifiers grouped into three numbered ranges (0–24, 100–106 and 200–213), and
 * a separate Get/Set choice. Nothing here ties the two enums together.
 */
namespace WelmeTor.DataAccess
{
    public enum PjCommand
    {
        Class = 0,
        Error = 1,
        Power = 2,
        PowerOn = 3,
        PowerOff = 4,
        Mute = 5,
        AudioAndVideoMute = 6,
        AudioAndVideoMuteOff = 7,
        AudioMute = 8,
        AudioMuteOff = 9,
        VideoMute = 10,
        VideoMuteOff = 11,
        SerialNumber = 12,
        Version = 13,
        LampTime = 14,
        Other = 15,
        Model = 16,
        Company = 17,
        Input1 = 18,
        Input2 = 19,
        InputName = 20,
        InputList1 = 21,
        InputList2 = 22,
        InputChange1 = 23,
        InputChange2 = 24,
        /// <summary>
        /// Numbering jumps from 24 to 100 here, and to 200 at FirmwareMain. Every value is
        /// explicit, so adding or reordering members leaves these numbers unchanged.
        /// </summary>
        FirmwareDDP = 100,
        FirmwareLAN = 101,
        TempT1 = 102,
        TempT2 = 103,
        FanTargetSpeed = 104,
        FanCurrentSpeed = 105,
        Led = 106,
        FirmwareMain = 200,
        FirmwareF_MCU = 201,
        FirmwareA_MCU = 202,
        FirmwareScaler = 203,
        FirmwareFormatter = 204,
        FirmwareHDBaseT = 205,
        TempSystem = 206,
        TempDMDBoard = 207,
        TempEnvironment = 208,
        TempPW = 209,
        TempBLD = 210,
        FanInfo = 211,
        ErrorLog = 212,
        Search = 213
    }

    /// <summary>
    /// Get and Set have no explicit values, so Get is 0 and Set is 1, and reordering them swaps
    /// their numbers.
    /// </summary>
    public enum PjCommandMethod
    {
        Get,
        Set
    }
}
