/*
 * Stores the user and admin passcodes in a small workbook in the configuration's system
 * subdirectory, one per row in column 0, in an arithmetic encoding. Reading falls back to the
 * default passcode whenever the sheet, row or cell is missing, and saving rewrites the whole file.
 */
using NPOI.SS.UserModel;
using System.IO;
using NPOI.XSSF.UserModel;
using System;

// Handles storage of the encoded passcodes
namespace SOLNONEX.COT.Shared
{
    internal class PasswordExcelInterface
    {
        IWorkbook currentWorkbook;
        string path;
        /// <summary>
        /// Returns false on any exception, including a passcode that is not an integer; by then the
        /// rows may already be recreated in memory.
        /// </summary>
        public bool savePasscodes(string admin, string user)
        {
            try
            {
                ISheet s = this.currentWorkbook.GetSheet(Statics.PasswordSheetName);
                // If the configuration sheet is missing for some reason, create it
                if (s == null) { s = this.currentWorkbook.CreateSheet(Statics.PasswordSheetName); }
                IRow admin_row = s.CreateRow(Statics.AdminPasscodeRow);
                IRow user_row = s.CreateRow(Statics.UserPasscodeRow);

                admin_row.CreateCell(0, NPOI.SS.UserModel.CellType.String).SetCellValue(this.encode(admin));
                user_row.CreateCell(0, NPOI.SS.UserModel.CellType.String).SetCellValue(this.encode(user));

                using (FileStream stream = new FileStream(this.path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    stream.SetLength(0);
                    this.currentWorkbook.Write(stream);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Only computes the file path; a missing file gives an empty workbook, so the getters
        /// return defaults until the first save.
        /// </summary>
        public PasswordExcelInterface(string directory)
        {
            this.path = Path.Combine(directory, Statics.ConfigurationSubDir, Statics.PasswordFile);
            if (!File.Exists(path))
            {

                this.currentWorkbook = new XSSFWorkbook();
            }
            else
            {
                // if we have a path, open and read excel file.

                // in a temporary stream
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    // create workbook using the stream
                    currentWorkbook = new XSSFWorkbook(stream);
                }
            }
        }
        public string getAdminPassword()
        {
            ISheet s = this.currentWorkbook.GetSheet(Statics.PasswordSheetName);
            if (s == null) { return Statics.DefaultAdminPasscode; }
            IRow r = s.GetRow(Statics.AdminPasscodeRow);
            if (r == null) { return Statics.DefaultAdminPasscode; }
            ICell c = r.GetCell(0);
            if (c == null) { return Statics.DefaultAdminPasscode; }
            // The stored text is turned back into a number, so leading zeros of an entered
            // passcode are lost: 0100 comes back as 100.
            return this.decode(c.StringCellValue).ToString();
        }

        public string getUserPassword()
        {
            ISheet s = this.currentWorkbook.GetSheet(Statics.PasswordSheetName);
            if (s == null) { return Statics.DefaultUserPasscode; }
            IRow r = s.GetRow(Statics.UserPasscodeRow);
            if (r == null) { return Statics.DefaultUserPasscode; }
            ICell c = r.GetCell(0);
            if (c == null) { return Statics.DefaultUserPasscode; }
            return this.decode(c.StringCellValue).ToString();
        }

        /// <summary>
        /// Reverses encode: parse as hex, add 37, divide by 13. For 100, encode gives 100 * 13 - 37
        /// = 1263, stored as hex 4EF, and decode returns (1263 + 37) / 13 = 100.
        /// </summary>
        private int decode(string codestring)
        {
            return (int.Parse(codestring, System.Globalization.NumberStyles.HexNumber) + 37) / 13;
        }
        /// <summary>
        /// int.Parse throws on text that is not a whole number or is out of range, and
        /// savePasscodes turns that into false; large values wrap when multiplied, without an
        /// error.
        /// </summary>
        private string encode(string code)
        {
            return String.Format("{0:X}", int.Parse(code) * 13 - 37);
        }
    }
}
