/*
 * Checks Configuration through its life cycle: a new one in the TEMP working folder, edits to
 * machines, products and brackets, a save to a dated folder under MIDLocation, and a load back
 * from it. Each test instance points Statics at its own folder under the system temp path and
 * removes it afterwards, so saved folders from one test never reach another. Most tests start from
 * the same edited configuration and compare values read back from disk with those set in memory.
 */
using System;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SOLNONEX.COT.Shared;
using Xunit;

// The tests share the Statics settings, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLNONEX.COT.Shared.Tests
{
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a fresh GUID-named root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "cot-tests-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Statics.TempLocation = Path.Combine(root, "TEMP");
            Statics.MIDLocation = Path.Combine(root, "saved");
            // Only the save target is made here; TEMP is created by the Configuration constructor.
            Directory.CreateDirectory(Statics.MIDLocation);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        // a configuration "Line A" with 3 brackets on machine 1 and 2 on machine 3, and two products
        private Configuration edited()
        {
            Configuration config = new Configuration(null);
            config.name = "Line A";
            config.machines[0].updateBracketCount(3);
            config.machines[2].updateBracketCount(2);
            config.machines[2].name = "Press";
            config.machines[2].sequence = 4;
            config.addNewProduct("Widget");
            for (int b = 0; b < 3; b++)
            {
                config.machines[0].brackets[0][b].SetTargetPosition(300 + b);
                config.machines[0].brackets[1][b].SetTargetPosition(400 + b);
            }
            // Widget's second bracket on the third machine; its first bracket stays 0, as the load
            // test expects.
            config.machines[2].brackets[1][1].SetTargetPosition(777);
            config.machines[0].SetTolerance(2, 12);
            config.machines[2].SetTolerance(1, 9);
            return config;
        }

        private string savedFolder()
        {
            // Single fails unless exactly one saved folder exists, so a test may save only once
            // before calling this.
            return Directory.GetDirectories(Statics.MIDLocation).Single();
        }

        [Fact]
        public void NewConfigurationStartsTheTempFolderWithDefaults()
        {
            // A stale subfolder in TEMP must be gone after a new configuration is made.
            Directory.CreateDirectory(Path.Combine(Statics.TempLocation, "old"));
            Configuration config = new Configuration(null);

            Assert.Equal(Statics.TempLocation, config.location);
            Assert.False(Directory.Exists(Path.Combine(Statics.TempLocation, "old")));
            foreach (string dir in new[] { "Data", "Instructions", "Photos", "System", "Disclaimers" })
            {
                Assert.True(Directory.Exists(Path.Combine(Statics.TempLocation, dir)), dir);
            }
            Assert.StartsWith("{\\rtf1", File.ReadAllText(config.checklist_path));
            Assert.Equal(Path.Combine(Statics.TempLocation, "Instructions", "Checklist_4_Changeover_preparation.rtf"), config.checklist_path);
            foreach (string photo in new[] { "Location-254.jpg", "Location-255.jpg", "Location-X-Empty.jpg" })
            {
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(Path.Combine(Statics.TempLocation, "Photos", photo)))
                {
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);
                }
            }
            Assert.Equal(new[] { "Machine 1", "Machine 2", "Machine 3", "Machine 4", "Machine 5" }, config.machines.Select(m => m.name));
            Assert.All(config.machines, m => Assert.Equal(0, m.bracketCount));
            Assert.Equal("Product 1", config.products.Single().name);
            Assert.Empty(config.disclaimerFiles);
        }

        [Fact]
        public void EditingProductsKeepsTheirBracketsInStep()
        {
            Configuration config = edited();
            // Gadget becomes product index 2 with id 3, after Product 1 and Widget.
            config.addNewProduct("Gadget");
            config.machines[0].brackets[2][0].SetTargetPosition(500);

            Assert.Equal(new[] { "Product 1", "Widget", "Gadget" }, config.products.Select(p => p.name));
            Assert.Equal(3, config.products[2].id);
            // Adding a product leaves the tolerance set on bracket index 2 unchanged.
            Assert.Equal(12, config.machines[0].GetTolerance(2));

            // Removing Widget at index 1 shifts Gadget's bracket lists down: its 500 moves to
            // index 1, and machine 3's 777, which belonged to Widget, is gone.
            config.removeProduct(1);
            Assert.Equal(new[] { "Product 1", "Gadget" }, config.products.Select(p => p.name));
            Assert.Equal(500, config.machines[0].brackets[1][0].GetTargetPosition());
            Assert.Equal(0, config.machines[2].brackets[1][1].GetTargetPosition());

            // every product position keeps its brackets, so bracket counts can still change
            config.machines[0].updateBracketCount(1);
            Assert.All(config.machines[0].brackets, list => Assert.Single(list));
            // The outer list still has Statics.ProductCount entries although only two products
            // remain.
            Assert.Equal(Statics.ProductCount, config.machines[0].brackets.Count);
        }

        [Fact]
        public void SaveWritesTheWorkbookAndCopiesToADatedFolder()
        {
            Configuration config = edited();
            // The date is taken before and after saving, so a clock tick during the save still
            // matches one of them; the folder name is that date string followed by the
            // configuration name.
            string before = DateTime.Now.ToString(Statics.AltDateFormat);
            Assert.True(config.save());
            string after = DateTime.Now.ToString(Statics.AltDateFormat);

            string folder = Path.GetFileName(savedFolder());
            Assert.Contains(folder, new[] { before + "Line A", after + "Line A" });
            // Save writes the workbook in TEMP and then copies the whole working folder, photos
            // included, into the dated folder.
            Assert.True(File.Exists(Path.Combine(Statics.TempLocation, "Data", "book11.mid")));
            Assert.True(File.Exists(Path.Combine(savedFolder(), "Data", "book11.mid")));
            Assert.True(File.Exists(Path.Combine(savedFolder(), "Photos", "Location-X-Empty.jpg")));
        }

        [Fact]
        public void SavedConfigurationLoadsBackEqual()
        {
            Configuration config = edited();
            // Uses the default empty-location photo and the checklist as sources, giving a photo
            // to position (2, 1) and instructions to (0, 1).
            config.copyPhoto(2, 1, Path.Combine(config.location, "Photos", "Location-X-Empty.jpg"));
            config.copyRTF(0, 1, config.checklist_path);
            config.save();
            // With TEMP removed, the load must rebuild the working folder from the saved copy
            // alone.
            Directory.Delete(Statics.TempLocation, true);

            Configuration loaded = new Configuration(savedFolder());

            Assert.Equal("Line A", loaded.name);
            // Loading a saved folder copies it into TEMP and works there, so location is TEMP, not
            // the saved folder.
            Assert.Equal(Statics.TempLocation, loaded.location);
            Assert.True(File.Exists(Path.Combine(Statics.TempLocation, "Data", "book11.mid")));
            Assert.Equal(new[] { "Machine 1", "Machine 2", "Press", "Machine 4", "Machine 5" }, loaded.machines.Select(m => m.name));
            Assert.Equal(new[] { 3, 0, 2, 0, 0 }, loaded.machines.Select(m => m.bracketCount));
            Assert.Equal(4, loaded.machines[2].sequence);
            Assert.Equal(new[] { "Product 1", "Widget" }, loaded.products.Select(p => p.name));
            Assert.Equal(new[] { 300, 301, 302 }, loaded.machines[0].brackets[0].Select(b => b.targetPosition));
            Assert.Equal(new[] { 400, 401, 402 }, loaded.machines[0].brackets[1].Select(b => b.targetPosition));
            Assert.Equal(new[] { 0, 777 }, loaded.machines[2].brackets[1].Select(b => b.targetPosition));
            Assert.Equal(12, loaded.machines[0].GetTolerance(2));
            Assert.Equal(9, loaded.machines[2].GetTolerance(1));
            // The photo and help flags come back only for the positions given a file before
            // saving.
            Assert.True(loaded.hasImage(2, 1));
            Assert.False(loaded.hasImage(0, 0));
            Assert.True(loaded.hasHelp(0, 1));
            Assert.False(loaded.hasHelp(2, 1));

            // a static configuration is read where it is
            Configuration inPlace = new Configuration(savedFolder(), true);
            Assert.Equal(savedFolder(), inPlace.location);
            Assert.Equal(777, inPlace.machines[2].brackets[1][1].targetPosition);
        }

        [Fact]
        public void FolderNameWithoutDateAndNameLeavesTheNameUnset()
        {
            edited().save();
            string plain = Path.Combine(root, "plain");
            // Moved out of MIDLocation under a name without the date and name parts; the workbook
            // still loads, and only the name stays null.
            Directory.Move(savedFolder(), plain);

            Configuration loaded = new Configuration(plain);

            Assert.Null(loaded.name);
            Assert.Equal(2, loaded.products.Count);

            // a folder without its workbook loads default machines and no products
            File.Delete(Path.Combine(plain, "Data", "book11.mid"));
            loaded = new Configuration(plain);
            Assert.Equal("Machine 5", loaded.machines[4].name);
            // Unlike a new configuration, which has Product 1, a folder without its workbook gives
            // an empty product list.
            Assert.Empty(loaded.products);
        }

        [Fact]
        public void QuickSaveWritesOneValueToTheWorkbook()
        {
            Configuration config = edited();
            // a new workbook already has its sheet
            Assert.Null(config.update_target_pos(0, 0, 0, 1));
            Assert.Null(config.update_tolerance(0, 0, 0, 1));
            config.save();

            // As the reads below show, (0, 1, 2, 888) ends up as machines[0].brackets[1][2], and
            // (2, 0, 0, 5) as tolerance 5 on bracket 0 of machines[2]; a null result is taken as
            // success.
            Assert.Null(config.update_target_pos(0, 1, 2, 888));
            Assert.Null(config.update_tolerance(2, 0, 0, 5));

            // Read in place from TEMP, so only what the quick writes put into the workbook is
            // seen, with no save after them.
            Configuration read = new Configuration(Statics.TempLocation, true);
            Assert.Equal(888, read.machines[0].brackets[1][2].targetPosition);
            // Neighbouring values stay as saved: only the single addressed cell changes.
            Assert.Equal(401, read.machines[0].brackets[1][1].targetPosition);
            Assert.Equal(5, read.machines[2].GetTolerance(0));
            Assert.Equal(9, read.machines[2].GetTolerance(1));
        }

        [Fact]
        public void PhotosAndInstructionsAreCopiedToTheirBracketPositions()
        {
            Configuration config = new Configuration(null);
            string source = Path.Combine(root, "source.txt");
            // Any file is copied as given; the content is plain text, which the reads below
            // compare.
            File.WriteAllText(source, "bracket");

            config.copyPhoto(1, 3, source);
            config.copyRTF(1, 3, source);

            // Both copies land in the working folder under fixed names for position (1, 3), and
            // their content is the source unchanged.
            Assert.Equal(Path.Combine(Statics.TempLocation, "Photos", "Location-54.jpg"), config.getImage(1, 3));
            Assert.Equal(Path.Combine(Statics.TempLocation, "Instructions", "Text-54.rtf"), config.getInstruction(1, 3));
            Assert.Equal("bracket", File.ReadAllText(config.getImage(1, 3)));
            Assert.Equal("bracket", File.ReadAllText(config.getInstruction(1, 3)));
            Assert.True(config.hasImage(1, 3) && config.hasHelp(1, 3));
            // Other positions, including the swapped (3, 1), stay unset.
            Assert.False(config.hasImage(1, 2) || config.hasHelp(3, 1));

            // Clearing the flags makes hasImage and hasHelp false again.
            config.setImage(1, 3, false);
            config.setHelp(1, 3, false);
            Assert.False(config.hasImage(1, 3) || config.hasHelp(1, 3));
        }

        [Fact]
        public void DisclaimersAreListedInNumericOrder()
        {
            edited().save();
            string disclaimers = Path.Combine(savedFolder(), "Disclaimers");
            // Only .rtf files with numeric names are expected in the list; notes.rtf and 3.txt are
            // left out.
            foreach (string file in new[] { "10.rtf", "2.rtf", "notes.rtf", "3.txt" })
            {
                File.WriteAllText(Path.Combine(disclaimers, file), "{\\rtf1 }");
            }

            Configuration loaded = new Configuration(savedFolder());

            Assert.Equal(2, loaded.disclaimerFiles.Count);
            // Order is numeric, so 2 comes before 10, although 10.rtf sorts first as text.
            Assert.Equal(Path.Combine(Statics.TempLocation, "Disclaimers", "2.rtf"), loaded.getDisclaimerPath(0));
            Assert.Equal(Path.Combine(Statics.TempLocation, "Disclaimers", "10.rtf"), loaded.getDisclaimerPath(1));
            File.Delete(loaded.getDisclaimerPath(1));
            // getDisclaimerPath gives null once the listed file no longer exists.
            Assert.Null(loaded.getDisclaimerPath(1));
        }

        [Fact]
        public void PasscodesAreSavedEncodedAndLoadedBack()
        {
            Configuration config = edited();
            Assert.Equal("1234", config.userpasscode);
            Assert.Equal("1234", config.adminpasscode);
            config.userpasscode = "4321";
            config.adminpasscode = "9876";
            config.save();

            Configuration loaded = new Configuration(savedFolder());
            Assert.Equal("4321", loaded.userpasscode);
            Assert.Equal("9876", loaded.adminpasscode);

            using (FileStream file = File.OpenRead(Path.Combine(savedFolder(), "System", "system.mid")))
            {
                ISheet sheet = new XSSFWorkbook(file).GetSheetAt(0);
                // Reads column A of the first five rows of the system workbook; exactly two rows
                // hold values, and neither is a passcode as typed.
                string[] cells = Enumerable.Range(0, 5).Select(sheet.GetRow).Where(r => r != null).Select(r => r.GetCell(0).StringCellValue).ToArray();
                Assert.Equal(2, cells.Length);
                Assert.DoesNotContain("4321", cells);
                Assert.DoesNotContain("9876", cells);
            }

            // a folder with no System/system.mid gives the defaults
            File.Delete(Path.Combine(savedFolder(), "System", "system.mid"));
            loaded = new Configuration(savedFolder());
            Assert.Equal("1234", loaded.userpasscode);
            Assert.Equal("1234", loaded.adminpasscode);
        }
    }
}
