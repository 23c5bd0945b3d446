/*
 * Converts each page of a PDF into a separate JPEG or PNG image from the command line. Main reads
 * options of the form -name=value, checks that the input file exists, and settles the output
 * folder and format. It then reads the whole PDF once and renders its pages one by one at 300 DPI,
 * showing a percentage on a single console line. With no arguments, or with /? as the first
 * argument, it only prints the usage text. Each path that finishes without an exception waits for
 * a key before exiting.
 */
using PDFtoImage;
using System;
using System.IO;

namespace PdfToImage
{
    class Program
    {
        static void Main(string[] args)
        {
            string usage = "Использование программы:\n" +
                "PdfToImage <input> <output> <format>" +
                "\n\t-input=[путь к файлу pdf]" +
                "\n\t-output=[путь к каталогу изображений]" +
                "\t\tпо умолчанию папка img в папке программы" +
                "\n\t-format=[формат изображений(jpg или png)]" +
                "\tпо умолчанию jpg" + "\n\nПример:" +
                "\nPdfToImage -input=\"file.pdf\" -output=\"images\" -format=png";
            if (args.Length == 0)
            {
                Console.Write(usage);
            }
            else
            {
                // The first argument is the input path by default, so a bare file name works; a
                // later -input= option replaces it.
                var input = args[0].ToString();
                var output = "";
                var format = "jpg";
                if (input == "/?")
                {
                    Console.Write(usage);
                }
                else
                {
                    foreach (var arg in args)
                    {
                        // Each value is taken as all the text after the first '=', so a path
                        // may contain '='; an option given with no '=' is passed over, since it has no value
                        // on index 1.
                        if (!arg.Contains('='))
                            continue;
                        // The option name is the text before the first '='; unknown names are
                        // ignored, and a repeated option keeps its last value.
                        switch (arg.Split('=')[0])
                        {
                            case "-input":
                                input = arg.Split('=', 2)[1];
                                break;
                            case "-output":
                                output = arg.Split('=', 2)[1];
                                break;
                            case "-format":
                                format = arg.Split('=', 2)[1];
                                break;
                        }
                    }

                    // On a missing file the program waits for a key and exits before any folder is
                    // created.
                    if (!File.Exists(input))
                    {
                        Console.WriteLine("Ошибка: Файл не найден " + input);
                        Console.Read();
                        return;
                    }

                    // Without -output, images go to an img folder under the current working
                    // directory.
                    if (string.IsNullOrEmpty(output))
                    {
                        output = Path.Combine(Directory.GetCurrentDirectory(), "img");
                    }

                    // A relative path such as images becomes images under the current directory.
                    if (!Path.IsPathRooted(output))
                        output = Path.Combine(Directory.GetCurrentDirectory(), output);

                    if (!Directory.Exists(output))
                        Directory.CreateDirectory(output);

                    // The check is case-sensitive, so -format=PNG or -format=gif falls back to
                    // jpg.
                    if (format != "jpg" && format != "png")
                    {
                        format = "jpg";
                    }

                    // The PDF is read fully into memory once and handed as one Base64 string to
                    // both the page count and every page render.
                    var pdf = Convert.ToBase64String(File.ReadAllBytes(input));
                    var pagecount = Conversion.GetPageCount(pdf);
                    Console.WriteLine("Всего страниц в файле pdf - " + pagecount);
                    Console.WriteLine();
                    if (pagecount > 0)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.Write("завершено 0%");
                        // Pages are zero-based, so a 3-page file gives 0.jpg, 1.jpg and 2.jpg (or
                        // .png) in the output folder.
                        for (int i = 0; i < pagecount; i++)
                        {
                            if (format == "jpg")
                            {
                                Conversion.SaveJpeg(Path.Combine(output, i.ToString() + ".jpg"), pdf, i, null, new RenderOptions(Dpi: 300));
                            }
                            else
                            {
                                Conversion.SavePng(Path.Combine(output, i.ToString() + ".png"), pdf, i, null, new RenderOptions(Dpi: 300));
                            }
                            Console.CursorLeft = 0;
                            // Percentage uses i + 1, the count of pages finished with this one, so
                            // it reaches 100 on the last page (with 4 pages: 25, 50, 75, 100); the final 100% is
                            // written after the loop.
                            Console.Write("завершено " + ((i + 1) * 100) / pagecount + "% ");
                        }
                    }

                    // This runs even when the page count is 0, so an empty document still reports
                    // 100%.
                    Console.CursorLeft = 0;
                    Console.Write("завершено 100%");
                    Console.ResetColor();
                    Console.WriteLine();
                    Console.WriteLine("Конвертация завершена!");
                }
            }

            // Keeps the console open until input arrives.
            Console.Read();
        }
    }
}
