/*
 * Wraps one in-memory workbook holding the configuration data and reads or writes machines,
 * products, target positions and tolerances at fixed cells of a single sheet. Rows 0 up to the
 * product count hold target positions, one row per product, while the rows named in Statics hold
 * product names, machine names, bracket counts, sequence and tolerances. Each machine owns a block
 * of BracketCount columns starting at machine * BracketCount. Every write rewrites the whole file
 * from the in-memory workbook under one lock, so concurrent saves never interleave their file
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.IO;

namespace SOLNONEX.COT.Shared
{
    internal class ExcelInterface
    {
        /// <summary>
        /// Loaded once in the constructor; all reads come from this copy, so later changes to the
        /// file on disk are not seen.
        /// </summary>
        private IWorkbook currentWorkbook;
        /// <summary>
        /// Destination of every write; it differs from the constructor argument when that file did
        /// not exist.
        /// </summary>
        private string path;
        /// <summary>
        /// Turns name cells into their displayed text, so a numeric cell still comes back as a
        /// string.
        /// </summary>
        private DataFormatter cellFormatter;
        /// <summary>
        /// Serializes the three write methods, which all change the workbook and truncate the same
        /// file.
        /// </summary>
        private object savingLock;

        // If no location found to load file from, specify a new path to save to
        public ExcelInterface(string path)
        {
            savingLock = new Object();
            cellFormatter = new DataFormatter();
            // if no location is provided, use a default, but in either case, specify
            // the path to the object instance so it knows where to save
            this.path = path;

            // If there is no specified path to an existing workbook, then create a new one and save it to local config location
            if (!File.Exists(path))
            {
                this.path = Path.Combine(Statics.TempLocation, Statics.DataSubDir, Statics.ExcelFile);
                this.currentWorkbook = new XSSFWorkbook();
                this.currentWorkbook.CreateSheet(Statics.SheetName);
            }
            else
            {
                // if we have a path, open and read excel file.

                // in a temporary stream
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    // create workbook using the stream
                    currentWorkbook = WorkbookFactory.Create(stream);
                }
            }
        }

        // retrieve a product description
        public Product getProduct(int id)
        {
            // id is a zero-based column in the product-name row; a missing row or cell returns
            // null, which the loader treats as the end of the list. The product's id is left for
            // the caller to assign.
            Product p = new Product();
            ISheet s = this.currentWorkbook.GetSheet(Statics.SheetName);
            IRow r = s.GetRow(Statics.ProductRow);
            if (r == null || r.GetCell(id) == null) { return null; }
            p.name = this.cellFormatter.FormatCellValue(r.GetCell(id));
            return p;
        }
        // retrieve a machine description
        public Machine getMachine(int id)
        {
            // Each header cell falls back on its own: no name cell gives the default name, no
            // bracket-count cell gives 0, no sequence cell gives 0. Numeric cells are truncated to
            // int, so 3.9 becomes 3.
            Machine m = new Machine();
            ISheet s = this.currentWorkbook.GetSheet(Statics.SheetName);
            IRow r = s.GetRow(Statics.MachineRow);
            if (r == null || r.GetCell(id) == null) { m.setDefaults(id); }
            else
            {
                m.name = this.cellFormatter.FormatCellValue(r.GetCell(id));
            }
            r = s.GetRow(Statics.BracketRow);
            if (r == null || r.GetCell(id) == null) { m.bracketCount = 0; }
            else
            {
                m.bracketCount = (int)r.GetCell(id).NumericCellValue;
            }
            r = s.GetRow(Statics.SequenceRow);
            if (r != null && r.GetCell(id) != null)
            {
                m.sequence = (int)r.GetCell(id).NumericCellValue;
            }
            else { m.sequence = 0; }
            return m;
        }

        // retrieve a product's brackets for a specific machine
        public List<Bracket> getBrackets(int machine, int product)
        {
            // Returns BracketCount brackets from the row numbered by product, at columns machine *
            // BracketCount + i; machine 2 bracket 4 reads column 104. Empty cells keep the default
            // target 0, and only targetPosition is filled.
            List<Bracket> brackets = new List<Bracket>();
            ISheet s = this.currentWorkbook.GetSheet(Statics.SheetName);
            IRow r = s.GetRow(product);
            for (int i = 0; i < Statics.BracketCount; i++)
            {
                Bracket b = new Bracket();
                // machine * BracketCount = index of first machine in series,
                // add i to account for the bracket number
                if (r != null && r.GetCell(machine * Statics.BracketCount + i) != null)
                {
                    b.targetPosition = (int)r.GetCell(machine * Statics.BracketCount + i).NumericCellValue;
                }
                brackets.Add(b);
            }
            return brackets;
        }

        public int[] getTolerances(int machine)
        {
            // One entry per bracket slot of the machine, zero where the row or a cell is missing.
            int[] toleranceList = new int[Statics.BracketCount];
            ISheet s = this.currentWorkbook.GetSheet(Statics.SheetName);
            IRow r = s.GetRow(Statics.ToleranceRow);
            if (r != null)
            {
                int index_start = machine * Statics.BracketCount;
                for (int i = 0; i < Statics.BracketCount; i++)
                {
                    ICell c = r.GetCell(index_start + i);
                    if (c != null) toleranceList[i] = (int)c.NumericCellValue;
                }
            }
            return toleranceList;
        }

        // SAVING-RELATED METHODS FOLLOW
        // Allows rapid saving of new target position while retaining all other information
        public string selective_save(int machine, int product, int bracket, int target_pos)
        {
            // Updates one cell in memory and rewrites the whole file, returning null on success or
            // the exception message instead of throwing. The in-memory change remains even when
            // the file write fails.
            lock (this.savingLock)
            {
                try
                {
                    ISheet s = this.currentWorkbook.GetSheet(Statics.SheetName);
                    IRow r;
                    // The product row is created on demand, so a product never saved before can
                    // still take a value.
                    if (s.GetRow(product) == null) { r = s.CreateRow(product); }
                    else { r = s.GetRow(product); }

                    int CellOffset = machine * Statics.BracketCount;
                    // CreateCell replaces any cell already at that column, so the old value is
                    // discarded.
                    ICell c = r.CreateCell(CellOffset + bracket, NPOI.SS.UserModel.CellType.Numeric);
                    c.SetCellValue(target_pos);

                    using (FileStream stream = new FileStream(this.path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        // OpenOrCreate keeps the old bytes, so the file is cut to zero first;
                        // otherwise a shorter workbook would leave stale trailing data.
                        stream.SetLength(0);
                        this.currentWorkbook.Write(stream);
                    }
                    return null;
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
        }

        // Allows rapid saving of a new tolerance while retaining all other information
        public string selective_save_tol(int machine, int product, int bracket, int tolerance)
        {
            // Same pattern as selective_save on the tolerance row; product is not used, so a
            // tolerance applies to its bracket slot across all products.
            lock (this.savingLock)
            {
                try
                {
                    ISheet s = this.currentWorkbook.GetSheet(Statics.SheetName);
                    IRow r;
                    if (s.GetRow(Statics.ToleranceRow) == null) { r = s.CreateRow(Statics.ToleranceRow); }
                    else { r = s.GetRow(Statics.ToleranceRow); }

                    int CellOffset = machine * Statics.BracketCount;
                    ICell c = r.CreateCell(CellOffset + bracket, NPOI.SS.UserModel.CellType.Numeric);
                    c.SetCellValue(tolerance);

                    using (FileStream stream = new FileStream(this.path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        stream.SetLength(0);
                        this.currentWorkbook.Write(stream);
                    }
                    return null;
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
        }

        /// <summary>
        /// Rebuilds the header rows and every product row from the configuration, then rewrites the
        /// file. Unlike the selective saves it returns true or lets exceptions propagate.
        /// </summary>
        public bool saveConfiguration(Configuration currentConfig)
        {
            lock (this.savingLock)
            {
                // Sheet "Sheet1" is MID_COT standard
                ISheet s = this.currentWorkbook.GetSheet(Statics.SheetName);
                if (s == null) { s = this.currentWorkbook.CreateSheet(Statics.SheetName); }
                // CreateRow replaces an existing row, so old names, counts and tolerances are
                // cleared before being written again.
                IRow tolerance_row = s.CreateRow(Statics.ToleranceRow);
                IRow machine_row = s.CreateRow(Statics.MachineRow);
                IRow bracket_row = s.CreateRow(Statics.BracketRow);
                IRow sequence_row = s.CreateRow(Statics.SequenceRow);
                IRow product_row = s.CreateRow(Statics.ProductRow);

                // form rows for products in all machines (regardless of machine bracket count)
                for (int i = 0; i < currentConfig.products.Count; i++)
                {
                    // Product rows are recreated empty, so targets for bracket slots beyond a
                    // machine's count are not kept.
                    s.CreateRow(i);
                }

                // iterate through all machines and set up columns for configuration
                for (int i = 0; i < currentConfig.machines.Count; i++)
                {
                    // Header rows use the machine index as the column, while target and tolerance
                    // rows use blocks of BracketCount columns.
                    machine_row.CreateCell(i, NPOI.SS.UserModel.CellType.String).SetCellValue(currentConfig.machines[i].name);
                    bracket_row.CreateCell(i, NPOI.SS.UserModel.CellType.Numeric).SetCellValue(currentConfig.machines[i].bracketCount);
                    sequence_row.CreateCell(i, NPOI.SS.UserModel.CellType.Numeric).SetCellValue(currentConfig.machines[i].sequence);

                    // for each product, insert all target positions for the amount of brackets the specific machine
                    // has in that column
                    for (int j = 0; j < currentConfig.products.Count; j++)
                    {
                        int indexstart = i * Statics.BracketCount;
                        IRow prodrow = s.GetRow(j);
                        // Only configured brackets are written; with bracketCount 3, machine 1
                        // fills columns 50 to 52 of each product row.
                        for (int k = 0; k < currentConfig.machines[i].bracketCount; k++)
                        {
                            // brackets[j] must already hold bracketCount entries, which
                            // updateBracketCount ensures during load and product removal.
                            prodrow.CreateCell(indexstart + k, NPOI.SS.UserModel.CellType.Numeric).SetCellValue(currentConfig.machines[i].brackets[j][k].targetPosition);
                        }
                    }

                    // set up our tolerance values
                    int tolstart = i * Statics.BracketCount;
                    for (int k = 0; k < currentConfig.machines[i].bracketCount; k++)
                    {
                        // Reads the tolerances array directly rather than through
                        // Machine.GetTolerance.
                        tolerance_row.CreateCell(tolstart + k, NPOI.SS.UserModel.CellType.Numeric).SetCellValue(currentConfig.machines[i].tolerances[k]);
                    }
                }

                for (int i = 0; i < currentConfig.products.Count; i++)
                {
                    product_row.CreateCell(i, NPOI.SS.UserModel.CellType.String).SetCellValue(currentConfig.products[i].name);
                }

                using (FileStream stream = new FileStream(this.path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    stream.SetLength(0);
                    this.currentWorkbook.Write(stream);
                }
                return true;
            }
        }
    }
}
