/*
 * Holds constant values: application and brand names, file extensions for current, older and
 * legacy project, backup and variable-storage files, templates for header and identification text,
 * and sizes for a saved-file layout. Because the members are const, their values are compiled into
 * any code that reads them, so changing one means rebuilding every project that uses it.
 */
namespace MShowConvertor
{

    public class Definitions
    {
        public const string szAppBaseName = "Manager";
        public const string szAppBaseCompactName = "Manager";
        public const string szAppDeviceName = "Manager";
        public const string szMarkBaseName = "Alrotec";
        public const string szEditionBaseName = "";

        // **********************************
        public const string szProjectFileExt = "mngProj";
        /// <summary>
        /// Every extension and folder suffix here is stored without a leading dot, so a caller must
        /// add the "." itself when it builds a file name.
        /// </summary>
        public const string szBackupFileFileExt = "mngBckProj";
        /// <summary>
        /// Older formats keep one extension for each kind and version. V4 and V5 use short codes,
        /// while V6 adds a trailing 6 to the current-style name.
        /// </summary>
        public const string szOldProjectV4FileExt = "mpf4";
        public const string szOldProjectV5FileExt = "mpf5";
        public const string szOldProjectV6FileExt = "mngProj6";
        public const string szOldBackupV6FileFileExt = "mngBckProj6";
        public const string szOldBackupV4FileFileExt = "mbf4";
        public const string szOldBackupV5FileFileExt = "mbf5";

        public const string szVarStorageFileExt = "mngVarStor";
        public const string szOldVarStorageV6FileExt = "mngVarStor6";
        public const string szOldVarStorageV5FileExt = "mvs5";
        public const string szOldVarStorageV4FileExt = "mvs4";

        public const string szTmpVarStorageFileExt = "mngTmpVarStor";

        public const string szExportFileExt = "mngExport";

        public const string szImageFolderExt = "ImageFolder";
        public const string szUserDataFolderExt = "UserData";

        /// <summary>
        /// These templates use C-style placeholders, such as %d and zero-padded %02d and %05d, not
        /// .NET {0} slots, so string.Format leaves them untouched and they must be filled some
        /// other way.
        /// </summary>
        public const string szProjectHeaderFileBase = "ALROTEC MANAGER PROJECT FILE V%d.%02d-%05d";
        public const string szTaskHeaderFileBase = "ALROTEC MANAGER TASKUNT FILE V%d.%02d-%05d";
        public const string szPersVarHeaderFileBase = "ALROTEC MANAGER PERSVAR FILE V%d.%02d-%05d";

        /// <summary>
        /// The quotes around the attribute values are escaped, and the two %s slots fill the
        /// edition and version attributes of the ident element.
        /// </summary>
        public const string szSenseDataBase = "<sensedata><ident name=\"manager\" edition=\"%s\" version=\"%s\" /></sensedata>";

        //*************************************************************************************
        // These defintions are to do the Legacy convertions
        // Project & backup file formats for SWM Pro

        public const string szProjectProFileExt = "swmProProj6";
        public const string szBackupProjectProFileExt = "swmProBckProj6";

        // Project & backup file formats for SWM LE

        public const string szProjectLEFileExt = "swmLEProj6";
        public const string szBackupProjectLEFileExt = "swmLEBckProj6";

        public const string szCurrentProjectFileExt = "mng7Proj";
        public const string szCurrentBackupProjectFileExt = "mng7BckProj";

        public const int SAVEFILE_ENCODERMASK = 0x53;  //83

        /// <summary>
        /// Each size is written in hex, with its decimal value in the trailing comment; for
        /// example, 0x400 is 1024.
        /// </summary>
        public const int SAVEFILE_HEADERBUFFERSIZE = 0x40;  //64
        public const int SAVEFILE_HEADERTEXTSIZE = 0x29;    //41
        public const int SAVEFILE_VERSIONSIZE = 0x10;   //16
        public const int SAVEFILE_EXTRASIZE = 0x400;    //1024
        public const int SAVEFILE_PWDSIZE = 0x200;  //512
        public const int SAVEFILE_ENCODESIZE = 0x10;    //16
        public const int SAVEFILE_LEGACYINFOSIZE = 0x10;    //16
        public const int SAVEFILE_HEADERVERSIONSIZE = 0x10; //16

        public const int SAVEFILE_CODEDCRC32SIZE = 0xD;  //13

        // For speed up (now set to 256Kb)
        public const int SAVEFILE_BUFFERSIZE = 0x40000;

    }
}
