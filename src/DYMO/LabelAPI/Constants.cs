namespace DYMO.LabelAPI
{
    /// <summary>
    /// Driver names here are exact strings, so they must match the installed driver name character
    /// for character.
    /// </summary>
    static public class Constants
    {
        /// <summary>
        /// File extension used for label files
        /// </summary>
        public const string LABEL_FILE_EXTENSION = ".label";

        /// <summary>
        /// File extension used for official files (compatible with LWv8)
        /// </summary>
        public const string OFFICIAL_FILE_EXTENSION = ".dlabel";

        /// <summary>
        /// Driver name for MobileLabeler
        /// </summary>
        public const string MLS_PRINTER_DRIVER_NAME = "DYMO MobileLabeler";

        /// <summary>
        /// The display name's filter name
        /// </summary>
        public const string PRINTER_NAME_FILTER = "DYMO";

        /// <summary>
        /// Driver name for LabelWriter Wireless printer
        /// </summary>
        public const string LW_WIRELESS_DRIVER_NAME = "DYMO LabelWriter Wireless";

        /// <summary>
        /// Driver name for LabelWriter 450 printer
        /// </summary>
        public const string LW_450_DRIVER_NAME = "DYMO LabelWriter 450";

        /// <summary>
        /// Driver name for LabelWriter 4XL printer
        /// </summary>
        public const string LW_4XL_DRIVER_NAME = "DYMO LabelWriter 4XL";

        /// <summary>
        /// Driver name for LabelWriter 450 Turbo printer
        /// </summary>
        public const string LW_450_TURBO_DRIVER_NAME = "DYMO LabelWriter 450 Turbo";

        /// <summary>
        /// Driver name for LabelWriter 450 Twin Turbo printer
        /// </summary>
        public const string LW_450_TWIN_TURBO_DRIVER_NAME = "DYMO LabelWriter 450 Twin Turbo";

        /// <summary>
        /// Driver name for LabelWriter 450 Duo printer
        /// </summary>
        public const string LW_450_DUO_LABEL_DRIVER_NAME = "DYMO LabelWriter 450 DUO Label";

        /// <summary>
        /// Driver name for LabelWriter 450 Duo Tape printer
        /// </summary>
        public const string LW_450_DUO_TAPE_DRIVER_NAME = "DYMO LabelWriter 450 DUO Tape";

        /// <summary>
        /// Driver name for LabelmManager 420P printers
        /// </summary>
        public const string LM_420P_DRIVER_NAME = "DYMO LabelManager 420P";

        /// <summary>
        /// Driver name for LabelmManager 280 printers
        /// </summary>
        public const string LM_280_DRIVER_NAME = "DYMO LabelManager 280";

        /// <summary>
        /// Driver name for LabelmManager 500TS printers
        /// </summary>
        public const string LM_500TS_DRIVER_NAME = "DYMO LabelManager 500TS";

        /// <summary>
        /// Driver name for LabelManager PnP printer
        /// </summary>
        public const string LM_PNP_DRIVER_NAME = "DYMO LabelManager PnP";

        /// <summary>
        /// Length of a Bonjour network scan, in seconds.
        /// </summary>
        public const int BONJOUR_SCAN_SECONDS = 10;

        public const string DURABLE_MATERIAL = "Durable";

        public const string UPDATE = "UpdateValues";


    }
}
