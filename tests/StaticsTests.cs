/*
 * Exercises static helpers of Statics: the date-based master code, image scaling, recursive folder
 * copying and launching the on-screen keyboard. The copy test works in its own temp folder and
 * removes it in finally, and the keyboard test kills the process it started.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using SOLNONEX.COT.Shared;
using Xunit;

namespace SOLNONEX.COT.Shared.Tests
{
    public class StaticsTests
    {
        [Fact]
        public void MasterCodeComesFromTodaysDate()
        {
            // Whole days from 1 January 1111 to today; with days = 700 the expected code is (700 +
            // 100) * 3 - 17 = 2383.
            int days = (int)(DateTime.Today - new DateTime(1111, 1, 1)).TotalDays;
            Assert.Equal(((days + days / 7) * 3 - 17).ToString(), Statics.getMasterCode());
        }

        [Fact]
        public void ResizeImageFitsTheBoundsKeepingTheAspect()
        {
            using (Bitmap wide = new Bitmap(300, 150))
            using (Bitmap tall = new Bitmap(100, 200))
            {
                // as a photo does, both carry a resolution
                wide.SetResolution(72, 72);
                tall.SetResolution(72, 72);
                using (Bitmap resizedWide = Statics.ResizeImage(wide))
                using (Bitmap resizedTall = Statics.ResizeImage(tall))
                {
                    // 300x150 is scaled by 4 and 100x200 by 6, so in both the longer side reaches
                    // 1200 and the 2:1 ratio is kept.
                    Assert.Equal(new Size(1200, 600), resizedWide.Size);
                    Assert.Equal(new Size(600, 1200), resizedTall.Size);
                }
            }
        }

        [Fact]
        public void RecursiveDirectoryCopyCopiesFilesAndSubfoldersOverwriting()
        {
            string root = Path.Combine(Path.GetTempPath(), "cot-copy-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(root, "source");
            string target = Path.Combine(root, "target");
            Directory.CreateDirectory(Path.Combine(source, "a", "b"));
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(source, "top.txt"), "new");
            File.WriteAllText(Path.Combine(source, "a", "b", "deep.txt"), "deep");
            // An older top.txt already in the target shows that existing files are overwritten.
            File.WriteAllText(Path.Combine(target, "top.txt"), "old");
            try
            {
                Statics.RecursiveDirectoryCopy(new DirectoryInfo(source), new DirectoryInfo(target));

                Assert.Equal("new", File.ReadAllText(Path.Combine(target, "top.txt")));
                Assert.Equal("deep", File.ReadAllText(Path.Combine(target, "a", "b", "deep.txt")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void OnScreenKeyboardIsStarted()
        {
            Process keyboard = Statics.LaunchOnScreenKeyboard();
            try
            {
                Assert.True(keyboard.Id > 0);
            }
            finally
            {
                // The started keyboard is closed unless it already exited, so the test leaves no
                // process running.
                if (!keyboard.HasExited) { keyboard.Kill(); }
            }
        }
    }
}
