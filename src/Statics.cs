/*
 * Shared constants and helpers used across the program: counts that size every array and workbook
 * layout, naming rules for configuration folders and files, workbook row positions, sensor and
 * calibration values, and UI option tables. The helpers copy directory trees, scale images to a
 * bounded size, derive a day-based code, convert bitmaps for WPF display and start the on-screen
 * keyboard. ProductCount, MachineCount and BracketCount drive the flat indexing used for file
 * numbers, flag arrays and workbook columns, so changing them shifts where existing data is read
 * from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace SOLNONEX.COT.Shared
{
    public class Statics
    {
        /// <summary>
        /// Also the number of bracket lists per machine and the upper bound of the product loop;
        /// product target rows 0 to 49 sit just below the ProductRow header.
        /// </summary>
        public static readonly int ProductCount = 50;
        public static readonly int MachineCount = 5;
        /// <summary>
        /// Each machine takes a block of this many workbook columns and file numbers; with 5
        /// machines that is 250 slots.
        /// </summary>
        public static readonly int BracketCount = 50;

        // Tolerance is defined as percentage full scale. For instance, 0.07 tolerance means a value within 7% of the
        // target is acceptable.

        public static readonly double ToleranceValue = 0.7;

        public static String DefaultMachineNamePrefix = "Machine ";
        public static String DefaultProductNamePrefix = "Product ";

        /// <summary>
        /// Working copy of the configuration being edited; startNewConfig and
        /// moveToTempEditLocation delete it recursively, so anything else stored here is lost.
        /// </summary>
        public static String TempLocation = "C:\\MID-CONFIGURATIONS\\TEMP";
        /// <summary>
        /// Saved configurations become time-stamped subdirectories of this folder.
        /// </summary>
        public static String MIDLocation = "C:\\MID-CONFIGURATIONS" + Path.DirectorySeparatorChar;
        public static String MIDCOTConfigLocation = "C:\\MID-COT" + Path.DirectorySeparatorChar;

        // Standard Locations for Files and Directories
        // for local app functionality

        // Files not dependant on any one MID_COT setting, shared by all on this station.
        public static String LegacyMIDCOTLocation = "C:\\MID-startup-file\\COT_program.exe";
        public static String HistoryFileLocation = Path.Combine("Data", "changeover_history.csv"); // legacy
        // Backup location on local network drive
        public static readonly string BackupDriveFolder = "G:\\";





        // Images in MID_COT program are converted to this boundary.
        public static readonly int MaxImageXSize = 1200;
        /// <summary>
        /// ResizeImage applies these limits to the longer side of the image.
        /// </summary>
        public static readonly int MaxImageYSize = 1200;

        #region EXCEL_SERVICE
        // Which sheet in Excel spreadsheet has configuration data.
        // Change if we use a different Excel Sheet Name
        public static readonly string SheetName = "Sheet1";

        // Which Excel spreadsheet rows have what data. If the index of the spreadsheet changes, simply update this increment.
        public static readonly int ProductRow = 50;
        public static readonly int MachineRow = 51;
        public static readonly int BracketRow = 52;
        public static readonly int SequenceRow = 54;
        /// <summary>
        /// Header rows must stay at or above ProductCount so product target rows 0 to ProductCount
        /// - 1 never overwrite them.
        /// </summary>
        public static readonly int ToleranceRow = 55;




        // Spreadsheet used for storage of passcodes
        public static readonly string PasswordSheetName = "Sheet1";
        /// <summary>
        /// Row indices in the passcode sheet; column 0 of each holds the encoded value.
        /// </summary>
        public static readonly int UserPasscodeRow = 2;
        public static readonly int AdminPasscodeRow = 1;
        /// <summary>
        /// Returned when no stored passcode is found, as on a fresh configuration.
        /// </summary>
        public static readonly string DefaultUserPasscode = "1234";
        public static readonly string DefaultAdminPasscode = "1234";
        #endregion
        #region UPDATE_DATA

        #region FILE_NAMING_SCHEME

        // Configuration subdirectories are named according to a rigid format for date-name delimitation and sorting.
        // They follow the pattern <Date><DateDelimitator><Time><NameDelimitator><Configuration Name>
        public const char DateDelimitator = '@';
        /// <summary>
        /// Loading takes the text after the first DateDelimitator, then the text after the first
        /// NameDelimitator within it, as the configuration name.
        /// </summary>
        public const char NameDelimitator = '_';

        // Date format used when naming saved configuration subdirectories
        public const string AltDateFormat = "M_dd_yyyy @ HH\"h\"mm\"m\"_";
        #endregion

        #region FILE_LOCATIONS
        // Which directory, within a configuration directory, contains the actual configuration Excel file
        public const string DataSubDir = "Data";
        // Which file contains the encoded passcodes
        public const string PasswordFile = "system.mid";
        // Which directory, within a configuration directory, houses all bracket instructions
        public const string InstructionSubDir = "Instructions";
        // Which directory contains all the images for bracket instructions
        public const string ImageSubDir = "Photos";
        // What all images and rich instructions will be titled, will be suffixed with #position of machine*50+bracket
        public const string InstructionFilePrefix = "Text-"; // .rtf extension
        /// <summary>
        /// The image and instruction extensions are compared case-insensitively when scanning but
        /// used as written when building paths.
        /// </summary>
        public const string InstructionFileExtension = ".rtf";
        public const string ImageFilePrefix = "Location-";
        public const string ImageFileExtension = ".jpg";
        /// <summary>
        /// Holds the passcode file.
        /// </summary>
        public const string ConfigurationSubDir = "System";
        public const string DisclaimerSubDir = "Disclaimers";
        // PLEASE NOTE: Explicit paths to text files in the program are managed individually by the Configuration class and the Configuration directory
        public const string ExcelFile = "book11.mid";
        #endregion

        // Empty Bracket Paths
        public const string DefaultBracketImageName = "Location-X-Empty.jpg";
        /// <summary>
        /// Written into the instruction directory for new configurations, and used as the checklist
        /// path for every configuration.
        /// </summary>
        public const string DefaultReferenceProcedureName = "Checklist_4_Changeover_preparation.rtf";
        // Image numbers of the default empty bracket photos
        public const string EmptyBracketCode1 = "254";
        /// <summary>
        /// These codes are written as image numbers for new configurations; being above
        /// MachineCount * BracketCount, they never set an image flag when loaded.
        /// </summary>
        public const string EmptyBracketCode2 = "255";

        // MID_COT Manual File Naming Convention
        public static readonly string ManualFileName = "COT_Manual.pdf";

        // Disclaimer Formatting
        public const string DisclaimerExtension = ".rtf";

        // MID_COT Self-Update file name
        public static readonly string UpdatePackageName = "COT_Update.exe";
        #endregion

        #region BRACKET_ENUMERATION
        //***************************************BRACKET ENUMERATION*******************************


        public static readonly int ShortCalibrationPotVal = 123; // Determined by investigation of uncalibrated device
        public static readonly int LongCalibrationPotVal = 1131;
        public static readonly int CalibrationBracket = 255; // the position to use when calibrating the sensor
        public static readonly int BracketBase = 255; // minimum valid value corresponding to a bracket position (corresponding to 0 on actual device)

        // For measurement of success in calibration procedure
        // this value divde by BracketBase will give the fraction (percentage)
        // that the measured sensor value must be within.
        public static readonly int AcceptableCalError = 150;
        public static readonly int CalibrationAcceptanceFrameCount = 3;

        // Maximum voltage printed by COT sensor. After this, it is assumed
        // that the battery has been freshly replaced
        public static readonly double SensorMaxBattery = 3.6;
        // Minimum voltage the COT sensor will operate at. Will show sensor battery empty notification when critically low after busy-waiting.
        public static readonly double MinBatteryVoltage = 2.8;
        // Battery will alert user to switch out for charged battery at this voltage
        public static readonly double BatteryReplaceVoltage = 3.2;

        // the amount of milliseconds to wait for a sensor to receive/transmit both the position of a sensor and its encoding
        public static readonly int SensorTimeoutStep = 10;

        // The amount of cycles required to accept that we've successfully received a sensor read.
        public static readonly int ConfirmationFrames = 5;

        // Sensor timer values
        public static readonly int SensorTimer = 200;
        public static readonly int SlowSensorTimer = 500;

        // How many pot units on either side of target bracket position will cause the correct LEDs to flash
        public static readonly int ClosePotTolerance = 10;

        // Used to confirm that a goggle is positioned at a new bracket, eliminating "flicker"
        public static readonly int BracketSelectionFrames = 5;
        #endregion
        //***********************SENSOR SETTINGS************************
        // Sensor settings and display reference
        public static readonly String[] SensorRefreshSpeeds = { "1 second", "1/2 second" };

        // Sensor Refresh Speeds and Flags to send to Arduino
        // Please see Arduino Code (cot_batterysensor.ino) source for hardware level definition of these commands.
        public static readonly String[] SensorRefreshVals = { "0004", "0002" };

        // MID COT GENERAL SETTINGS

        public static readonly String[] ARGoggleScaleTitles = { "100%", "75%", "50%" };
        /// <summary>
        /// Pairs by index with ARGoggleScaleTitles.
        /// </summary>
        public static readonly int[] ARGoggleScaleVals = { 100, 75, 50 };

        public static readonly String[] ARGoggleBrightnessTitles = { "100%", "75%", "50%" };
        /// <summary>
        /// Pairs by index with the titles; 191 and 127 are 75% and 50% of 255, truncated from
        /// 191.25 and 127.5.
        /// </summary>
        public static readonly int[] ARGoggleBrightnessVals = { 255, 191, 127 };

        //********************** OTHER COT STATICS ****************************
        // Methods for copying entire directory structures, resizing images, handling WPF resources.
        public static void RecursiveDirectoryCopy(DirectoryInfo source, DirectoryInfo target)
        {
            // first, iterate through all files in our current directory
            Directory.CreateDirectory(target.FullName);
            // Creates the target if needed, copies each file with overwrite, then recurses into
            // each subdirectory; files already in the target but not in the source are left in
            // place.
            foreach (FileInfo fileinfo in source.GetFiles())
            {
                // second, copy all files in the directory
                fileinfo.CopyTo(Path.Combine(target.FullName, fileinfo.Name), true);
            }

            // then recursively call this method on the subdirectories
            foreach (DirectoryInfo subdir in source.GetDirectories())
            {
                // CreateSubdirectory also succeeds when the directory already exists, so copying
                // into an existing tree merges into it.
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(subdir.Name);
                RecursiveDirectoryCopy(subdir, nextTargetSubDir);
            }
        }

        // resize image to within reasonable bounds
        public static Bitmap ResizeImage(System.Drawing.Image image)
        {
            // Scales so the longer side becomes 1200 pixels and the other side keeps the aspect
            // ratio, truncated: 3000 by 2000 becomes 1200 by 800, and 600 by 900 becomes 800 by
            // 1200, so smaller images are enlarged. Square images take the else branch and become
            // 1200 by 1200.
            int newWidth, newHeight;
            if (image.Size.Width > image.Size.Height)
            {
                // if width greater than height, divide height by width to get aspect ratio, then with width as MaxImageXSize
                // multiple by aspect ratio to determine appropriate height size
                double widratio = (double)image.Size.Height / (double)image.Size.Width;
                newWidth = MaxImageXSize;
                newHeight = (int)(widratio * MaxImageXSize);
            }
            else
            {
                // if height greater than width, divide width by height to get aspect ratio, then with height as MaxImageYSize
                // multiple by aspect ratio to determine appropriate width size

                newWidth = (int)(((double)image.Size.Width / (double)image.Size.Height) * MaxImageYSize);
                newHeight = MaxImageYSize;
            }

            var destRect = new Rectangle(0, 0, newWidth, newHeight);
            var destImage = new Bitmap(newWidth, newHeight);
            // Copies the source DPI into the new bitmap's metadata.
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var graphics = System.Drawing.Graphics.FromImage(destImage))
            {
                // SourceCopy writes source pixels as they are instead of blending them with the
                // blank bitmap.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // TileFlipXY makes sampling at the edges mirror the image instead of reading
                    // transparent pixels, which avoids a faint border around the result.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }
            // The caller owns and must dispose the returned bitmap; the input image is not
            // disposed here.
            return destImage;
        }

        /// <summary>
        /// Derives a number from the whole days elapsed since a fixed reference date: days plus
        /// days / 7 in integer division, times 3, minus 17. With 700 days that is (700 + 100) * 3 -
        /// 17 = 2383. The value changes once per day at local midnight.
        /// </summary>
        public static string getMasterCode()
        {
            // assumes today's date
            DateTime beginning = new DateTime(1111, 1, 1);
            // create TimeSpan object, representing the time between the two dates!
            TimeSpan wait = DateTime.Now - beginning;
            return (((wait.Days + (wait.Days / 7)) * 3) - 17).ToString();

        }


        // Converts a Windows Forms Bitmap to a usable WPF image source via its HBitmap handle

        // used below. easy import for places where WPF resource handling needed.
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// GetHbitmap creates a GDI object that the garbage collector does not free, so the finally
        /// block deletes it even when conversion throws; the returned source keeps its own copy of
        /// the pixels.
        /// </summary>
        public static ImageSource ConvertFromBitmap(System.Drawing.Bitmap source)
        {
            var handle = source.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(handle);
            }
        }

        // called to launch the onscreen keyboard during text field input
        public static Process LaunchOnScreenKeyboard()
        {
            // Returns the started process so a caller can close it later; Process.Start can return
            // null when no new process is started.
            return Process.Start("osk.exe");
        }
    }
}
