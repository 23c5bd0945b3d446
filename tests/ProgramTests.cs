/*
 * Exercises the built command-line program end to end. Each test writes a two-page PDF into its
 * own temporary folder, runs the program there as a separate dotnet process, and checks its
 * console text and the images it writes. WritePdf and AssertImages both read the Pages table, so a
 * change to a page size flows into the document and the expected pixel sizes alike.
 */
using System;
using System.Diagnostics;
using System.IO;
using SkiaSharp;
using Xunit;

namespace PdfToImage.Tests
{
    public class ProgramTests
    {
        // Pages of 144x216 and 216x72 points: 600x900 and 900x300 pixels at 300 dpi.
        static readonly int[][] Pages = { new[] { 144, 216 }, new[] { 216, 72 } };

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty folder and
        /// relative paths resolve against it.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        // Starts the built program in a fresh folder, with its standard input closed, as a user would.
        string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PdfToImage.Cli.dll"));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start)!;
            // With input closed, any read of standard input gets end of stream instead of blocking
            // the test.
            process.StandardInput.Close();
            // Output is read to the end before waiting, so a full pipe buffer cannot stall the
            // child while the test waits for exit.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        void WritePdf(string name)
        {
            // Objects 3 and 4 are the pages, and the loop numbers them from i + 3 to match the
            // Kids array.
            var pdf = "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R 4 0 R]/Count 2>>endobj\n";
            for (int i = 0; i < Pages.Length; i++)
                pdf += $"{i + 3} 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 {Pages[i][0]} {Pages[i][1]}]>>endobj\n";
            File.WriteAllText(Path.Combine(dir, name), pdf + "trailer<</Root 1 0 R>>\n%%EOF\n");
        }

        void AssertImages(string folder, string extension)
        {
            Assert.Equal(Pages.Length, Directory.GetFiles(Path.Combine(dir, folder)).Length);
            for (int i = 0; i < Pages.Length; i++)
            {
                using var image = SKBitmap.Decode(Path.Combine(dir, folder, i + extension));
                // Integer math gives 144 * 300 / 72 = 600. The tolerance of one pixel accepts a
                // rendered size that is rounded either way.
                Assert.Equal(Pages[i][0] * 300 / 72, image.Width, 1.0);
                Assert.Equal(Pages[i][1] * 300 / 72, image.Height, 1.0);
            }
        }

        [Theory]
        [InlineData]
        [InlineData("/?")]
        public void PrintsUsage(params string[] args)
        {
            // The bare InlineData runs with an empty argument list.
            Assert.StartsWith("Использование программы:", Run(args));
        }

        [Fact]
        public void WritesJpegPagesIntoDefaultFolder()
        {
            WritePdf("doc.pdf");
            var output = Run("doc.pdf");
            Assert.Contains("Всего страниц в файле pdf - 2", output);
            // With two pages, progress is printed after each one, giving 50% and then 100%.
            Assert.Contains("завершено 50% завершено 100% ", output);
            Assert.Contains("Конвертация завершена!", output);
            AssertImages("img", ".jpg");
        }

        [Fact]
        public void WritesPngPagesIntoRelativeOutput()
        {
            WritePdf("doc.pdf");
            Run("-input=doc.pdf", "-output=images", "-format=png");
            AssertImages("images", ".png");
        }

        [Fact]
        public void ReportsMissingInput()
        {
            Assert.Contains("Ошибка: Файл не найден missing.pdf", Run("-input=missing.pdf"));
            // A missing input must fail before the default img folder is created.
            Assert.False(Directory.Exists(Path.Combine(dir, "img")));
        }

        [Fact]
        public void TakesValueAfterFirstEquals()
        {
            WritePdf("a=b.pdf");
            // Only the text after the first equals sign is the value, so names containing =
            // survive. A -format with no value still falls back to jpg.
            Run("-input=a=b.pdf", "-output=x=y", "-format");
            AssertImages("x=y", ".jpg");
        }
    }
}
