/*
 * Gathers the scanner's shared constants and process-wide settings. These are nested enums for
 * commands, processing steps and optical options, numeric id mappings for the processing enums,
 * and parsed service and characteristic GUIDs. It also holds request codes, file-name and
 * axis-label strings, and writable g-prefixed settings. The enum-to-id pairs are instance methods
 * that read only their argument, so any instance gives the same answers. All static members are
 * shared by every user in the process, and the writable ones have no synchronization of their own.
 */
namespace Pribevel.Cameras.NeoSpectra
{
    using System.Collections.Generic;

    using System;

    public class SpectrumContstants
    {
        /// <summary>
        /// Members take implicit values 0 to 3 in declaration order; gApodizationFunction keeps the
        /// chosen one as its name string, so renaming a member changes the stored text.
        /// </summary>
        public enum Apodization
        {
            Boxcar,
            Gaussian,
            HappGenzel,
            Lorenz,
        }


        /// <summary>
        /// Writable static with no initializer, so null until a caller sets it.
        /// </summary>
        public static string filterDate;
        /// <summary>
        /// Fifteen members numbered from 0 in declaration order with no explicit values, so
        /// inserting or reordering members shifts the number of every later one wherever a value is
        /// cast to int.
        /// </summary>
        public enum Command
        {
            Read_RunModule_ID,
            Run_PSD,
            Run_Background,
            Run_Absorbance,
            Run_GainAdjustment,
            Burn_Gain,
            Burn_Self,
            Burn_WLN,
            Run_SelfCorrection,
            Run_WavelengthCorrectionBackground,
            Run_WavelengthCorrection,
            Restore_Defaults,
            Set_Optical_Settings,
            Get_Calibration_Wells,
            Get_Calibration_Wells1
        }
        /// <summary>
        /// Declaration order does not match the ids from GetMethodFE and GetID: differentiate is
        /// sixth here (value 5) but maps to 201, so convert through those methods rather than by
        /// casting.
        /// </summary>
        public enum FeatureExtraction
        {
            none,
            differentiateMultipleLevels,
            integrate,
            integralPlusOriginal,
            covariance,
            differentiate,
            catIntegralDifferentiation,
            multiLevelCovariance,
            differentiateCat,
            detrending1,
            detrending2
        }
        /// <summary>
        /// none is 0, the default; regression has no id in GetTask or GetID(MainTasks), so it
        /// converts to -1, and -1 comes back as none.
        /// </summary>
        public enum MainTasks
        {
            none,
            regression,
            preProcessing,
            featureExtraction,
            scaling
        }
        public enum OTA_Functions
        {
            UPDATE_FIRMWARE,
            RESET_FIRMWARE
        }
        public enum OpticalGain
        {
            UseSettingsSavedonDVK,
            UseCalculatedSettings,
            UseExternalSettings
        }

        /// <summary>
        /// Disable is 0, Points_65 is 1 and so on, so the number in a member name is not its value;
        /// gInterpolationPoints stores the name text, such as "Points_129".
        /// </summary>
        public enum PointsCount
        {
            Disable,
            Points_65,
            Points_129,
            Points_257,
            Points_513,
            Points_1024,
            Points_2048,
            Points_4096
        }
        /// <summary>
        /// none is 0; the other six map to ids 101 to 106 in declaration order through
        /// GetPreProcessingMethod and GetID.
        /// </summary>
        public enum PreProcessing
        {
            none,
            osc1,
            osc2,
            emsc,
            sfs,
            oplec,
            snv
        }

        /// <summary>
        /// PCR, PLS, SVR and GPR map to ids 10, 20, 30 and 40, in declaration order.
        /// </summary>
        public enum Regression
        {
            none,
            PCR,
            PLS,
            SVR,
            GPR
        }

        /// <summary>
        /// gRunMode starts as the text "Single_Mode".
        /// </summary>
        public enum RunMode
        {
            Single_Mode,
            Continuous_Mode
        }
        public enum Service
        {
            P3_SERVICE,
            SYSTEM_STATUS_SERVICE,
            MEMORY_SERVICE,
            BATTERY_SERVICE
        }
        /// <summary>
        /// gCorrectionMode starts as the text "Self_Calibration".
        /// </summary>
        public enum WavelengthCorrection
        {
            Self_Calibration,
            Correction_Using_Reference_Calibrator
        }
        /// <summary>
        /// gFftPoints starts as the text "Points_8k", the member with value 0.
        /// </summary>
        public enum ZeroPadding
        {
            Points_8k,
            Points_16k,
            Points_32k
        }

        /// <summary>
        /// Inverse of GetID(MainTasks) for ids 1 to 3; any other int, including 0 and -1, gives
        /// none. For example, GetTask(2) is featureExtraction and GetTask(4) is none.
        /// </summary>
        public MainTasks GetTask(int id)
        {
            switch (id)
            {
                case 1:
                    return MainTasks.preProcessing;
                case 2:
                    return MainTasks.featureExtraction;
                case 3:
                    return MainTasks.scaling;
                default:
                    return MainTasks.none;
            }
        }

        /// <summary>
        /// none and regression both return -1, so the pair round-trips only for the three mapped
        /// tasks.
        /// </summary>
        public int GetID(MainTasks type)
        {
            switch (type)
            {
                case MainTasks.preProcessing:
                    return 1;
                case MainTasks.featureExtraction:
                    return 2;
                case MainTasks.scaling:
                    return 3;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Ids step by 10 from 10 to 40; values in between, such as 15, fall to none.
        /// </summary>
        public Regression GetRegMethod(int id)
        {
            switch (id)
            {
                case 10:
                    return Regression.PCR;
                case 20:
                    return Regression.PLS;
                case 30:
                    return Regression.SVR;
                case 40:
                    return Regression.GPR;
                default:
                    return Regression.none;
            }
        }

        /// <summary>
        /// Chosen by the Regression argument type; none returns -1, and GetRegMethod(-1) gives none
        /// back.
        /// </summary>
        public int GetID(Regression type)
        {
            switch (type)
            {
                case Regression.PCR:
                    return 10;
                case Regression.PLS:
                    return 20;
                case Regression.SVR:
                    return 30;
                case Regression.GPR:
                    return 40;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Maps 101 to 106 onto the members after none, in declaration order; for example, 104
        /// gives sfs, and 100 or 107 gives none.
        /// </summary>
        public PreProcessing GetPreProcessingMethod(int id)
        {
            switch (id)
            {
                case 101:
                    return PreProcessing.osc1;
                case 102:
                    return PreProcessing.osc2;
                case 103:
                    return PreProcessing.emsc;
                case 104:
                    return PreProcessing.sfs;
                case 105:
                    return PreProcessing.oplec;
                case 106:
                    return PreProcessing.snv;
                default:
                    return PreProcessing.none;
            }
        }

        /// <summary>
        /// none returns -1; the id ranges of the four families (1-3, 10-40, 101-106, 201-210) do
        /// not overlap, so an id alone shows which family it came from.
        /// </summary>
        public int GetID(PreProcessing type)
        {
            switch (type)
            {
                case PreProcessing.osc1:
                    return 101;
                case PreProcessing.osc2:
                    return 102;
                case PreProcessing.emsc:
                    return 103;
                case PreProcessing.sfs:
                    return 104;
                case PreProcessing.oplec:
                    return 105;
                case PreProcessing.snv:
                    return 106;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Ids follow their own order: 201 is differentiate and 202 is differentiateMultipleLevels,
        /// though the enum lists these two the other way round; 211 and above give none.
        /// </summary>
        public FeatureExtraction GetMethodFE(int id)
        {
            switch (id)
            {
                case 201:
                    return FeatureExtraction.differentiate;
                case 202:
                    return FeatureExtraction.differentiateMultipleLevels;
                case 203:
                    return FeatureExtraction.integrate;
                case 204:
                    return FeatureExtraction.integralPlusOriginal;
                case 205:
                    return FeatureExtraction.covariance;
                case 206:
                    return FeatureExtraction.catIntegralDifferentiation;
                case 207:
                    return FeatureExtraction.differentiateCat;
                case 208:
                    return FeatureExtraction.multiLevelCovariance;
                case 209:
                    return FeatureExtraction.detrending1;
                case 210:
                    return FeatureExtraction.detrending2;
                default:
                    return FeatureExtraction.none;
            }
        }

        /// <summary>
        /// Exact inverse of GetMethodFE for the ten mapped members; none returns -1.
        /// </summary>
        public int GetID(FeatureExtraction type)
        {
            switch (type)
            {
                case FeatureExtraction.differentiate:
                    return 201;
                case FeatureExtraction.differentiateMultipleLevels:
                    return 202;
                case FeatureExtraction.integrate:
                    return 203;
                case FeatureExtraction.integralPlusOriginal:
                    return 204;
                case FeatureExtraction.covariance:
                    return 205;
                case FeatureExtraction.catIntegralDifferentiation:
                    return 206;
                case FeatureExtraction.differentiateCat:
                    return 207;
                case FeatureExtraction.multiLevelCovariance:
                    return 208;
                case FeatureExtraction.detrending1:
                    return 209;
                case FeatureExtraction.detrending2:
                    return 210;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Parsed once when the type is first used; Guid.Parse throws on a malformed string, which
        /// would surface as a TypeInitializationException on any later access to the class.
        /// </summary>
        public static readonly Guid TX_POWER_UUID = Guid.Parse("00001804-0000-1000-8000-00805f9b34fb");
        public static readonly Guid TX_POWER_LEVEL_UUID = Guid.Parse("00002a07-0000-1000-8000-00805f9b34fb");
        public static readonly Guid CCCD = Guid.Parse("00002902-0000-1000-8000-00805f9b34fb");
        public static readonly Guid FIRMWARE_REVISON_UUID = Guid.Parse("00002a26-0000-1000-8000-00805f9b34fb");
        public static readonly Guid DIS_UUID = Guid.Parse("0000180a-0000-1000-8000-00805f9b34fb");

        public static readonly Guid P3_SERVICE_UUID = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        /// <summary>
        /// Guid.Parse ignores letter case, so these upper-case strings equal the same digits
        /// written in lower case.
        /// </summary>
        public static readonly Guid SYS_STAT_SERVICE_UUID = Guid.Parse("B100B100-B100-B100-B100-B100B100B100");
        public static readonly Guid MEM_SERVICE_UUID = Guid.Parse("C100C100-C100-C100-C100-C100C100C100");
        public static readonly Guid OTA_SERVICE_UUID = Guid.Parse("D100D100-D100-D100-D100-D100D100D100");
        public static readonly Guid BATTERY_SERVICE_UUID = Guid.Parse("E100E100-E100-E100-E100-E100E100E100");


        /// <summary>
        /// The P3 pair shares P3_SERVICE_UUID's digits apart from the first group.
        /// </summary>
        public static readonly Guid P3_RX_CHAR_UUID = Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly Guid P3_TX_CHAR_UUID = Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly Guid SYS_STAT_TX_CHAR_UUID = Guid.Parse("B101B101-B101-B101-B101-B101B101B101");
        public static readonly Guid SYS_STAT_RX_CHAR_UUID = Guid.Parse("B102B102-B102-B102-B102-B102B102B102");
        public static readonly Guid MEM_TX_CHAR_UUID = Guid.Parse("C101C101-C101-C101-C101-C101C101C101");
        public static readonly Guid MEM_RX_CHAR_UUID = Guid.Parse("C102C102-C102-C102-C102-C102C102C102");
        public static readonly Guid OTA_TX_CHAR_UUID = Guid.Parse("D101D101-D101-D101-D101-D101D101D101");
        public static readonly Guid OTA_RX_CHAR_UUID = Guid.Parse("D102D102-D102-D102-D102-D102D102D102");


        public static readonly string KEY_MODULE_ID = "MODULE_ID";
        public static readonly string KEY_ERROR_NOT_FOUND = "Not Found";
        public static readonly string FILE_NAME_RESULTS_old = "neoSpectraResultFile";
        public static readonly string FILE_NAME_RESULTS = "neoSpectra_resultFile";
        public static readonly string MILK_NAME = "Milk";
        public static readonly string INTENT_ACTION = "broadcast.Intent";
        public static readonly string HOME_INTENT_ACTION = "Home.broadcast.Intent";
        /// <summary>
        /// MEMORY_STATUS_REQUEST and SYSTEM_BATTERY_REQUEST are both 0, so these codes are not
        /// unique across the two groups.
        /// </summary>
        public static readonly int MEMORY_STATUS_REQUEST = 0;
        public static readonly int MEMORY_GET_SCANS_REQUEST = 1;
        public static readonly int MEMORY_CLEAR_REQUEST = 2;
        public static readonly int MEMORY_SAVE_DEFAULT_PARAM = 3;
        public static readonly int SYSTEM_BATTERY_REQUEST = 0x00;
        public static readonly int SYSTEM_P3_ID_REQUEST = 0x80;
        public static readonly int SYSTEM_TEMPERATURE_REQUEST = 0x81;
        public static readonly int SYSTEM_BATTERY_INFO = 0x82;
        public static readonly int defaultStorageSize = 20;
        public static readonly int OTA_MAX_TRANSMISSION_UNIT = 512;
        public static readonly int OTA_BT_MAX_TRANSMISSION_UNIT = 989;
        public static readonly int TYPE_FILTER_MODULE = 1;
        public static readonly int TYPE_FILTER_TIME = 2;
        public static readonly int MAX_SCANNER_MEMORY = 150;
        /// <summary>
        /// readonly fixes only the array reference; any caller can still overwrite the elements.
        /// </summary>
        public static readonly string[] FILTER_HEADERS = new string[] { "Modules", "Time" };
        public static readonly string[] FILTER_TIME_MODULE_ITEMS = new string[] { "All", "This Week" };
        /// <summary>
        /// A writable shared list that starts empty; every user of the class sees the same
        /// instance.
        /// </summary>
        public static List<string> filterModulesName = new List<string>();
        public static int scanTime = 2;
        public static readonly string SPECTRUMFILE_Y_AXIS_R_T = "y_Axis:%Reflectance";
        public static readonly string SPECTRUMFILE_Y_AXIS_A = "y_Axis:Absorbance";
        public static readonly string SPECTRUM_FILE_X_AXIS_CM = "x_Axis:Wavenumber (cm-1)";
        public static readonly string SPECTRUM_FILE_X_AXIS_NM = "x_Axis:Wavelength (nm)";
        public static readonly string SPECTRUM_DEFAULT_PATH_TEMPLATE = "Measurement";
        public static readonly string SPECTRUM_REFL_PATH_TEMPLATE = "_Perc_";
        public static readonly string SPECTRUM = ".Spectrum";
        public static readonly string SPECTRUM_ABS_PATH_TEMPLATE = "_Abs_";
        /// <summary>
        /// The g-prefixed settings store enum choices as member-name strings: gRunMode starts as
        /// "Single_Mode", gInterpolationPoints as "Points_129", gApodizationFunction as "Boxcar"
        /// and gFftPoints as "Points_8k". Turning one back into an enum needs Enum.Parse with the
        /// exact name.
        /// </summary>
        public static String gRunMode = RunMode.Single_Mode.ToString();
        public static Boolean gIsInterpolationEnabled = false;
        public static String gInterpolationPoints = PointsCount.Points_129.ToString();
        public static Boolean gIsFftEnabled = false;
        public static String gApodizationFunction = Apodization.Boxcar.ToString();
        public static String gFftPoints = ZeroPadding.Points_8k.ToString();
        /// <summary>
        /// One list of SpectraReading objects shared by the whole process, starting empty.
        /// </summary>
        public static List<SpectraReading> gAllSpectra = new List<SpectraReading>();
        public static String gDeviceName = "";
        public static bool mLastPressed = true;
        public static String gCorrectionMode = WavelengthCorrection.Self_Calibration.ToString();
        /// <summary>
        /// Fields without initializers take default values: progressBarPosition is 0,
        /// gOpticalGainSettings is null and gOpticalGainValue is 0.
        /// </summary>
        public static float progressBarPosition;
        public static string gOpticalGainSettings;
        public static int gOpticalGainValue;
    }
}
