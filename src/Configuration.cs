/*
 * Central in-memory model of one configuration: machines, products, per-bracket help and image
 * flags, passcodes, disclaimer files and the working directory that holds them. The constructor
 * either builds a default configuration in the temporary edit directory or loads an existing
 * directory, normally copying it there first so edits never touch the source folder. Bracket
 * target positions and tolerances come from ExcelInterface and passcodes from
 * PasswordExcelInterface; both write back through save or the single-cell update methods. Images
 * and instructions are numbered files whose number is machine * BracketCount + bracket + 1, and
 * their flags sit at that number minus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SOLNONEX.COT.Shared
{
    public class Configuration
    {
        // allows us to have images and instructions for brackets that don't have positions assigned
        public bool[] hasHelpFile;
        /// <summary>
        /// Flat array of MachineCount * BracketCount flags indexed by machine * BracketCount +
        /// bracket; with BracketCount 50, machine 1 bracket 3 is index 53.
        /// </summary>
        public bool[] hasImageFile;

        /// <summary>
        /// Holds MachineCount entries once either constructor path has run; each machine carries
        /// one bracket list per product position.
        /// </summary>
        public List<Machine> machines;
        /// <summary>
        /// A product's position in this list is the workbook row that holds its target positions,
        /// and the index into each machine's bracket lists.
        /// </summary>
        public List<Product> products;
        /// <summary>
        /// Working directory for all file paths; after startNewConfig or a normal load it is the
        /// temporary edit directory, not the folder that was opened.
        /// </summary>
        public string location;
        /// <summary>
        /// Set only by startNewConfig or loadExistingConfiguration, so save, update_target_pos and
        /// update_tolerance need one of those to have run.
        /// </summary>
        private ExcelInterface excelinterface;
        private PasswordExcelInterface passwordinterface;

        // This setting is saved together with the primary configuration
        public string name;
        // Passcodes for user and admin level sign-on
        public string userpasscode;
        public string adminpasscode;
        // Path to the changeover procedure
        public string checklist_path;
        // Path to disclaimer files, with ordering as supplied in sorted list
        public SortedList<int, string> disclaimerFiles;
        // A configuration object handles all pertinent configuration-related information
        // and serves as a central data-handler for program logic
        //
        // A configuration object may be initiated with a path to a location
        // containing a configuration directory in order to load an existing
        // configuration.

        public string getDisclaimerPath(int index)
        {
            // index is a position in key order, not a key: with files 3.rtf and 7.rtf, index 1
            // resolves Keys[1] = 7 and returns the path of 7.rtf. An index at or past the count
            // throws from the SortedList.
            string path = Path.Combine(this.location, Statics.DisclaimerSubDir, disclaimerFiles[disclaimerFiles.Keys[index]]);
            // Returns null when the listed file no longer exists, so callers must check before
            // opening.
            if (File.Exists(path)) { return path; }
            else { return null; }
        }

        /// <summary>
        /// Same flat indexing as the file numbers minus one; a bracket value of BracketCount or
        /// more lands in the next machine's slots.
        /// </summary>
        public bool hasImage(int machine, int bracket) { return this.hasImageFile[machine * Statics.BracketCount + bracket]; }
        public void setImage(int machine, int bracket, bool value) { this.hasImageFile[machine * Statics.BracketCount + bracket] = value; }

        /// <summary>
        /// Builds the path whether or not the file exists, so check hasImage first. With
        /// BracketCount 50, machine 0 bracket 0 gives file number 1 and machine 2 bracket 4 gives
        /// 105.
        /// </summary>
        public string getImage(int machine, int bracket)
        {
            // machine * BracketCount = index of first machine in series,
            // add bracket to account for the bracket number
            int imagepos = machine * Statics.BracketCount + bracket + 1;
            // inner index point to location of images, add prefix and suffix extension
            return Path.Combine(location, Statics.ImageSubDir, Statics.ImageFilePrefix + imagepos.ToString() + Statics.ImageFileExtension);
        }

        /// <summary>
        /// Same one-based numbering as getImage but in the instruction directory with the
        /// instruction prefix and extension; the path is returned even when no such file exists.
        /// </summary>
        public string getInstruction(int machine, int bracket)
        {
            // machine * BracketCount = index of first machine in series,
            // add bracket to account for the bracket number
            int instructionpos = machine * Statics.BracketCount + bracket + 1;
            // inner index point to location of instructions, add prefix and suffix extension
            return Path.Combine(location, Statics.InstructionSubDir, Statics.InstructionFilePrefix + instructionpos.ToString() + Statics.InstructionFileExtension);
        }

        /// <summary>
        /// Places the file in the current location, normally the temporary edit directory, so it
        /// reaches a saved configuration folder only when save runs.
        /// </summary>
        public void copyRTF(int machine, int bracket, string file)
        {
            // machine * BracketCount = index of first machine in series,
            // add bracket to account for the bracket number
            int instructionpos = machine * Statics.BracketCount + bracket + 1;
            // The overwrite flag replaces an earlier file for that slot; a missing source file
            // throws here, before the help flag is set.
            File.Copy(file, Path.Combine(location, Statics.InstructionSubDir, Statics.InstructionFilePrefix + instructionpos.ToString() + Statics.InstructionFileExtension), true);

            // The flag index is one less than the file number because the flags are zero-based and
            // file numbers are one-based.
            this.hasHelpFile[machine * Statics.BracketCount + bracket] = true;
        }

        /// <summary>
        /// Mirrors copyRTF for images: the source is copied byte for byte under the image name,
        /// with no resizing or format conversion, and then the image flag is set.
        /// </summary>
        public void copyPhoto(int machine, int bracket, string file)
        {
            // machine * BracketCount = index of first machine in series,
            // add bracket to account for the bracket number
            int imagepos = machine * Statics.BracketCount + bracket + 1;
            File.Copy(file, Path.Combine(location, Statics.ImageSubDir, Statics.ImageFilePrefix + imagepos.ToString() + Statics.ImageFileExtension), true);

            this.hasImageFile[machine * Statics.BracketCount + bracket] = true;
        }

        /// <summary>
        /// Replaces the temporary directory with a full copy of location and then points location
        /// at it, so every later read and write uses the copy.
        /// </summary>
        public void moveToTempEditLocation()
        {
            // ensure that our temporary directory is empty
            if (Directory.Exists(Statics.TempLocation))
            {
                // The recursive delete clears files left from an earlier session, so they are not
                // merged into the fresh copy.
                Directory.Delete(Statics.TempLocation, true);
            }
            Directory.CreateDirectory(Statics.TempLocation);
            // copy all files and subdirectories from our current location to our temporary edit location.
            Statics.RecursiveDirectoryCopy(new DirectoryInfo(location), new DirectoryInfo(Statics.TempLocation));
            // update our current location to point to the temporary edit location
            this.location = Statics.TempLocation;
        }

        /// <summary>
        /// Same flat indexing as hasImage, for the instruction flags.
        /// </summary>
        public bool hasHelp(int machine, int bracket) { return this.hasHelpFile[machine * Statics.BracketCount + bracket]; }
        public void setHelp(int machine, int bracket, bool value) { this.hasHelpFile[machine * Statics.BracketCount + bracket] = value; }

        /// <summary>
        /// productID is a zero-based list position, not the one-based id field; removing it shifts
        /// later products down by one, and each machine's bracket lists are shifted the same way so
        /// positions stay aligned.
        /// </summary>
        public void removeProduct(int productID)
        {
            products.RemoveAt(productID);
            for (int i = 0; i < machines.Count; i++)
            {
                // Dropping this list moves every later product's brackets down one slot, matching
                // the shifted products list.
                machines[i].brackets.RemoveAt(productID);
                // keep a bracket list for every product position
                machines[i].brackets.Add(new List<Bracket>());
                // The list appended above is empty; updateBracketCount fills it with default
                // brackets so every product slot again holds bracketCount entries.
                machines[i].updateBracketCount(machines[i].bracketCount);
            }
        }

        /// <summary>
        /// Writes the workbook, then the passcodes, returning false at the first reported failure;
        /// only after both does it copy the temporary directory into a new time-stamped folder
        /// under the configurations root. Exceptions thrown by the workbook write propagate instead
        /// of becoming false.
        /// </summary>
        public bool save()
        {
            if (!this.excelinterface.saveConfiguration(this))
            {
                return false;
            }
            if (!this.passwordinterface.savePasscodes(this.adminpasscode, this.userpasscode))
            {
                return false;
            }

            // The folder name is the formatted timestamp followed by the name, which yields the
            // date @ time _ name pattern that loadExistingConfiguration splits to recover the
            // name.
            string subdirname = DateTime.Now.ToString(Statics.AltDateFormat) + this.name;

            if (!Directory.Exists(Path.Combine(Statics.MIDLocation, subdirname)))
            {
                Directory.CreateDirectory(Path.Combine(Statics.MIDLocation, subdirname));
            }


            // The timestamp has minute resolution, so two saves with the same name in the same
            // minute copy into one folder and the later files overwrite the earlier ones.
            Statics.RecursiveDirectoryCopy(new DirectoryInfo(Statics.TempLocation), new DirectoryInfo(Path.Combine(Statics.MIDLocation, subdirname)));

            return true;
        }

        /// <summary>
        /// Writes one target position straight to the workbook file and returns null on success or
        /// the exception message on failure; the Bracket objects held in machines are not changed
        /// by this call.
        /// </summary>
        public string update_target_pos(int machine, int product, int bracket, int target_pos)
        {
            return excelinterface.selective_save(machine, product, bracket, target_pos);
        }
        /// <summary>
        /// Same contract as update_target_pos for one tolerance cell; ExcelInterface writes it to
        /// the single tolerance row, so product does not select a different cell.
        /// </summary>
        public string update_tolerance(int machine, int product, int bracket, int tolerance)
        {
            return excelinterface.selective_save_tol(machine, product, bracket, tolerance);
        }

        // Override this in dev mode to allow a locked configuration to load
        public Configuration(string location, bool static_configuration = false)
        {
            // Sized before either path runs because loading and the copy methods index into these
            // arrays.
            this.hasHelpFile = new bool[Statics.MachineCount * Statics.BracketCount];
            this.hasImageFile = new bool[Statics.MachineCount * Statics.BracketCount];
            // A null location means nothing exists on disk yet, so a default configuration is
            // built in the temporary directory.
            if (location == null) { startNewConfig(); }
            else
            {
                this.location = location;
                // With static_configuration true the directory is read in place instead of being
                // copied to the temporary location first.
                loadExistingConfiguration(static_configuration);
            }
        }

        /// <summary>
        /// setDefaults gets the current count, so the default name number and the id both equal
        /// count + 1 before the name is replaced; with 3 products the new one gets id 4. Each
        /// Machine already holds ProductCount bracket lists, so no bracket data is added here.
        /// </summary>
        public void addNewProduct(string name)
        {
            Product p = new Product();
            p.setDefaults(products.Count);
            p.name = name;
            p.id = products.Count + 1;
            products.Add(p);
        }

        /// <summary>
        /// Builds MachineCount default machines with zero brackets and one default product, then
        /// deletes and rebuilds the temporary directory with the standard subdirectories and
        /// bundled default files.
        /// </summary>
        public void startNewConfig()
        {
            this.name = "";
            machines = new List<Machine>();
            products = new List<Product>();
            for (int i = 0; i < Statics.MachineCount; i++)
            {
                Machine m = new Machine();
                m.setDefaults(i);
                m.id = i + 1;
                machines.Add(m);
            }
            // initial products
            Product p = new Product();
            p.setDefaults(0);
            p.id = 1;
            products.Add(p);


            // Any unsaved edits left in the temporary directory are discarded by the delete below.
            location = Statics.TempLocation;
            // if our temporary directory already exists, ensure that it's fully deleted and recreated
            if (Directory.Exists(location)) { Directory.Delete(location, true); }

            // Because no configuration has been loaded, there are no disclaimers or
            // reference procedures to open. So we will add the default procedure and use it instead.
            disclaimerFiles = new SortedList<int, string>();
            // Points at the bundled checklist that is written into the instruction directory after
            // the directories exist.
            checklist_path = Path.Combine(location, Statics.InstructionSubDir, Statics.DefaultReferenceProcedureName);

            // The subdirectories must exist before the default files below are written into them.
            Directory.CreateDirectory(location);
            Directory.CreateDirectory(Path.Combine(location, Statics.DataSubDir));
            Directory.CreateDirectory(Path.Combine(location, Statics.InstructionSubDir));
            Directory.CreateDirectory(Path.Combine(location, Statics.ImageSubDir));
            Directory.CreateDirectory(Path.Combine(location, Statics.ConfigurationSubDir));
            Directory.CreateDirectory(Path.Combine(location, Statics.DisclaimerSubDir));

            // copy default location files
            File.WriteAllText(checklist_path, SOLNONEX.COT.Shared.Properties.Resources.Checklist_4_Changeover_preparation);
            // Each bundled picture is an image object, so it is encoded to JPEG through a memory
            // stream and the resulting bytes are written to disk.
            var temp = new MemoryStream();
            SOLNONEX.COT.Shared.Properties.Resources.Location_254.Save(temp, System.Drawing.Imaging.ImageFormat.Jpeg);
            // Named with the empty-bracket codes so they sit among the numbered location images.
            File.WriteAllBytes(Path.Combine(location, Statics.ImageSubDir, Statics.ImageFilePrefix + Statics.EmptyBracketCode1 + Statics.ImageFileExtension), temp.ToArray());
            temp.Close();
            temp = new MemoryStream();
            SOLNONEX.COT.Shared.Properties.Resources.Location_255.Save(temp, System.Drawing.Imaging.ImageFormat.Jpeg);
            File.WriteAllBytes(Path.Combine(location, Statics.ImageSubDir, Statics.ImageFilePrefix + Statics.EmptyBracketCode2 + Statics.ImageFileExtension), temp.ToArray());
            temp.Close();
            temp = new MemoryStream();
            SOLNONEX.COT.Shared.Properties.Resources.Location_X_Empty.Save(temp, System.Drawing.Imaging.ImageFormat.Jpeg);
            File.WriteAllBytes(Path.Combine(location, Statics.ImageSubDir, Statics.DefaultBracketImageName), temp.ToArray());
            temp.Close();

            // A null path makes ExcelInterface start a blank workbook aimed at the data file
            // inside the temporary directory.
            excelinterface = new ExcelInterface(null);
            // No passcode file exists yet in the fresh directory, so the getters below return the
            // default passcodes.
            passwordinterface = new PasswordExcelInterface(location);
            userpasscode = passwordinterface.getUserPassword();
            adminpasscode = passwordinterface.getAdminPassword();
        }

        /// <summary>
        /// Needs location set and throws FileNotFoundException if that directory is missing.
        /// Recovers the name from the folder name, normally moves to the temporary copy, ensures
        /// the subdirectories, indexes disclaimers, then reads machines, brackets, tolerances and
        /// products from the workbook and flags the image and instruction files present.
        /// </summary>
        public void loadExistingConfiguration(bool static_configuration = false)
        {
            if (!Directory.Exists(location)) { throw new FileNotFoundException(); }
            String directoryName = new DirectoryInfo(this.location).Name;
            // The name is taken only when an underscore follows the first @: after the @, text
            // such as " 14h07m_Line A" splits at its first underscore and trims to "Line A".
            // Otherwise name is left unset.
            if (directoryName.Contains(Statics.DateDelimitator) && directoryName.Contains(Statics.NameDelimitator) &&
                directoryName.Split(new char[]{Statics.DateDelimitator}, 2).Length == 2 &&
                directoryName.Split(new char[]{Statics.DateDelimitator}, 2)[1].Split(new char[]{Statics.NameDelimitator}, 2).Length == 2)
            {
                this.name = directoryName.Split(new char[]{Statics.DateDelimitator}, 2)[1].Split(new char[]{Statics.NameDelimitator}, 2)[1].Trim();
            }

            // if we are running COT normally, we will NOT read from the original configuration directory,
            // instead copying it to our temporary directory for editing.
            if (!static_configuration)
            {
                // From here on location is the temporary copy, so everything below reads from and
                // creates directories in it.
                moveToTempEditLocation();
            } // otherwise, we will read static data from the original location even if it has a locked
              // configuration directory

            // lets assume that STATIC data from the configuration is as it is expected
            // and not perform safety checks

            if(!Directory.Exists(Path.Combine(location, Statics.InstructionSubDir)))
            {
                // Missing subdirectories are created so the scans below and later copies into them
                // succeed; in static mode these are created inside the source directory.
                Directory.CreateDirectory(Path.Combine(location, Statics.InstructionSubDir));
            }
            if (!Directory.Exists(Path.Combine(location, Statics.ImageSubDir)))
            {
                Directory.CreateDirectory(Path.Combine(location, Statics.ImageSubDir));
            }
            if (!Directory.Exists(Path.Combine(location, Statics.ConfigurationSubDir)))
            {
                Directory.CreateDirectory(Path.Combine(location, Statics.ConfigurationSubDir));
            }
            if (!Directory.Exists(Path.Combine(location, Statics.DisclaimerSubDir)))
            {
                Directory.CreateDirectory(Path.Combine(location, Statics.DisclaimerSubDir));
            }

            disclaimerFiles = new SortedList<int, string>();
            if (Directory.Exists(Path.Combine(location, Statics.DisclaimerSubDir)))
            {
                foreach (FileInfo f in new DirectoryInfo(Path.Combine(location, Statics.DisclaimerSubDir)).GetFiles())
                {
                    int index;
                    // Only files whose extension matches exactly are indexed; the comparison is
                    // case-sensitive.
                    if (f.Extension == Statics.DisclaimerExtension) // check only for rtfs

                    {
                        // The bare file name must parse as an integer, which becomes the sort key:
                        // 2.rtf gets key 2 and intro.rtf is skipped. Two names that parse to the
                        // same number, such as 1.rtf and 01.rtf, make Add throw.
                        if (int.TryParse(f.Name.Substring(0, f.Name.Length - f.Extension.Length), out index))
                        {
                            disclaimerFiles.Add(index, f.Name);
                        }
                    }
                }
            }

            checklist_path = Path.Combine(location, Statics.InstructionSubDir, Statics.DefaultReferenceProcedureName);

            // Opens the workbook in the data subdirectory; if it is absent, ExcelInterface starts
            // a blank workbook that saves into the temporary directory.
            this.excelinterface = new ExcelInterface(Path.Combine(this.location, Statics.DataSubDir, Statics.ExcelFile));
            this.passwordinterface = new PasswordExcelInterface(this.location);
            this.userpasscode = this.passwordinterface.getUserPassword();
            this.adminpasscode = this.passwordinterface.getAdminPassword();
            this.machines = new List<Machine>();
            this.products = new List<Product>();

            // load machines
            for (int i = 0; i < Statics.MachineCount; i++)
            {
                // getMachine supplies the default name and zero brackets when the header cells for
                // this column are empty.
                Machine m = this.excelinterface.getMachine(i);
                m.id = i + 1;

                // load brackets based on bracket count
                for (int p = 0; p < Statics.ProductCount; p++)
                {
                    // Reads BracketCount cells for every product row whatever the machine's count;
                    // updateBracketCount below trims each list to the real count.
                    m.brackets[p] = this.excelinterface.getBrackets(i, p);
                }

                // load tolerances
                m.tolerances = this.excelinterface.getTolerances(i);

                // Ensure there are the proper amount of brackets and product positions
                // as stated by the machine data set
                m.updateBracketCount(m.bracketCount);

                machines.Add(m);
            }

            // load products
            for (int i = 0; i < Statics.ProductCount; i++)
            {
                // Products are read left to right and the first empty name cell ends the list, so
                // a gap hides every product after it.
                Product p = this.excelinterface.getProduct(i);
                if (p == null) { break; }
                // ids are one-based list positions.
                p.id = i + 1;
                products.Add(p);
            }

            // check for images
            DirectoryInfo pathinfo = new DirectoryInfo(Path.Combine(location, Statics.ImageSubDir));
            foreach (FileInfo finf in pathinfo.GetFiles())
            {
                // Evaluated extension
                if (finf.Extension.ToLower() != Statics.ImageFileExtension.ToLower()) { continue; }
                // Evaluated filename
                if (!finf.Name.Contains(Statics.ImageFilePrefix)) { continue; }

                // convert the filename to a bracket index
                int bracketindex;
                // The prefix is removed from the lowercased name and the rest must parse:
                // Location-53.jpg becomes 53 and then flag 52. The X-Empty default fails to parse,
                // and the empty-bracket images 254 and 255 give 253 and 254, past the 250 flags,
                // so the range check drops them. The name must contain the prefix in its exact
                // case to get here.
                if (!int.TryParse(finf.Name.ToLower().Replace("location-", "").Replace(Statics.ImageFileExtension, ""), out bracketindex)) continue;
                bracketindex -= 1; // because zero-based vs. one-based
                if (bracketindex >= 0 && bracketindex < this.hasImageFile.Length)
                {
                    this.hasImageFile[bracketindex] = true;
                }
            }

            // check for rtfs
            DirectoryInfo instpathinfo = new DirectoryInfo(Path.Combine(location, Statics.InstructionSubDir));
            foreach (FileInfo finf in instpathinfo.GetFiles())
            {

                // Evaluate extension
                if (finf.Extension.ToLower() != Statics.InstructionFileExtension.ToLower()) { continue; }
                // Evaluate filename
                if (!finf.Name.Contains(Statics.InstructionFilePrefix)) { continue; }

                // Evaluate indexing
                int bracketindex;
                // Same scheme for instructions: Text-7.rtf gives 7 and then flag 6; the default
                // checklist file lacks the prefix and was skipped above.
                if (!int.TryParse(finf.Name.ToLower().Replace("text-", "").Replace(Statics.InstructionFileExtension, ""), out bracketindex)) continue;
                bracketindex -= 1; // because zero-based vs. one-based
                if (bracketindex >= 0 && bracketindex < this.hasHelpFile.Length)
                {
                    this.hasHelpFile[bracketindex] = true;
                }
            }
        }
    }
}
