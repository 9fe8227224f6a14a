/*
 * Shared definitions for the firmware update flow: numbered result codes, the states a device
 * reply can report while data and checksums are sent, dialog outcomes, the step at which a write
 * failed, and a table of localized status texts. Only the static text array holds data; it is
 * filled from resource strings by the static initializer, and instances of the class carry
 * nothing.
 */
using TalvilioComm;

namespace DesktopApp.FirmwareUpdates
{
    public class FWCommon
    {
        public FWCommon() { }
        /// <summary>
        /// Every member has an explicit value from 0 to 20, so a code keeps its number even if
        /// members are reordered.
        /// </summary>
        public enum Err
        {
            NoError = 0,

            Write_Complete = 1,

            Hex_File_Read_OK = 2,
            Hex_File_Read_err = 3,

            Port_Open_Disable = 4,
            No_Response = 5,
            PRS_No_Disable = 6,
            Reset_Disable = 7,
            Flash_Clear_Disable = 8,
            Flash_Write_Disable = 9,
            Checksum_Write_Disable = 10,

            GouzuSend_ReSendRequest = 11,

            DataSend_ErrorEnd = 12,
            DataSend_OK = 13,
            DataSend_Erasing = 14,
            DataSend_Writing = 15,
            DataSend_Error = 16,

            CheckSumSend_OK = 17,
            CheckSumSend_Error = 18,
            CheckSumSend_ReceiveByteNo_Error = 19,

            Hex_File_NoExist = 20,
        }

        /// <summary>
        /// Only Erasing is numbered; the rest follow in order as 1, 2 and 3, so moving a member
        /// changes its value.
        /// </summary>
        public enum DataSend_ReplyStatus
        {
            Erasing = 0,
            Writing,
            Error,
            OK
        }

        /// <summary>
        /// OK_End is 0 and the others take 1 to 3 by position.
        /// </summary>
        public enum CheckSumSend_ReplyStatus
        {
            OK_End = 0,
            Sum_Error,
            ReceiveByteNo_Error,
            Other_Error
        }

        /// <summary>
        /// Failure_NeedCheck takes the value 2 by position.
        /// </summary>
        public enum MBox
        {
            Complete = 0,
            Failure,
            Failure_NeedCheck,
        }


        /// <summary>
        /// Values run implicitly from 0 for _NoError to 10 for _VersionUpError.
        /// </summary>
        public enum WriteErrorStep
        {
            _NoError = 0,
            _PortOpenStepError,         // ポートオープン(4)
            _PRSReadStepError,          // PRSの読み出し(5)

            _GoToBootModeStepError,     // ブートモードへの移行(6)
            _FlashResetDisableError,    // FlashRead解除(7)
            _WriteDataStepError,        // データライト(9(8ms),512(100ms)Byte単位)
            _WriteEndCheckSumStepError, // チェックサムライト
            _SeiGyoKinsiError,          // 制御禁止

            _ProductResetError,         // 製品リセット
            _DataClearError,            // ライト終了後完了
            _VersionUpError,            // Ver UP
        }


        /// <summary>
        /// Thirteen entries: eleven status texts, then two message texts. Lookups go by position,
        /// so inserting an entry shifts every later index.
        /// </summary>
        public static string[] StsContent = new string[]
        {
            Properties.Resources.Firmware_Status_00,
            Properties.Resources.Firmware_Status_01,
            Properties.Resources.Firmware_Status_02,
            Properties.Resources.Firmware_Status_03,
            Properties.Resources.Firmware_Status_04,
            Properties.Resources.Firmware_Status_05,
            Properties.Resources.Firmware_Status_06,
            Properties.Resources.Firmware_Status_07,
            Properties.Resources.Firmware_Status_08,
            Properties.Resources.Firmware_Status_09,
            Properties.Resources.Firmware_Status_10,
            Properties.Resources.Firmware_Msg_00,
            Properties.Resources.Firmware_Msg_01
        };

    }
}
