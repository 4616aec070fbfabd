/*
 * Tests that build small Word, Excel and PowerPoint packages with the Open XML SDK in one shared
 * temp directory, run the ConsoleApp1 entry point on each path, and check the one line it prints.
 * Docx, Para and Shape build the inputs; Run captures standard output by swapping Console.Out
 * around a reflective call to the entry point.
 */
using System;
using System.IO;
using System.Reflection;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using D = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using S = DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace ConsoleApp1.Tests
{
    // One class, so that the tests that swap Console.Out never run in parallel.
    public class ProgramTests
    {
        /// <summary>
        /// The static field is set once, the first time the class is used, so every test writes
        /// into the same directory; each test uses its own file names.
        /// </summary>
        static readonly string Dir = Directory.CreateTempSubdirectory().FullName;

        // Runs the program's own entry point and returns the line it prints.
        static string Run(params string[] args)
        {
            var output = new StringWriter();
            var old = Console.Out;
            Console.SetOut(output);
            try
            {
                // The whole args array is wrapped in an object array because Invoke takes one
                // element per parameter of the entry point.
                Assembly.Load("ConsoleApp1").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring Console.Out in finally means a throwing entry point cannot leave later
                // tests writing into this StringWriter.
                Console.SetOut(old);
            }
            // WriteLine output ends in a newline, so "Hello World\r\n" becomes "Hello World".
            return output.ToString().TrimEnd('\r', '\n');
        }

        static string Docx(string name, params OpenXmlElement[] body)
        {
            string path = Path.Combine(Dir, name);
            using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new W.Document(new W.Body(body));
            }
            return path;
        }

        static W.Paragraph Para(params string[] runs)
        {
            var p = new W.Paragraph();
            // Preserving spaces keeps the trailing space of "Hello ", so the runs join to "Hello
            // World".
            foreach (var r in runs) p.Append(new W.Run(new W.Text(r) { Space = SpaceProcessingModeValues.Preserve }));
            return p;
        }

        static P.Shape Shape(params string[] paragraphs)
        {
            var body = new P.TextBody(new D.BodyProperties());
            // Each string becomes its own paragraph, so Shape("Title", "Body") has two paragraphs
            // and only the first is expected in the output.
            foreach (var t in paragraphs) body.Append(new D.Paragraph(new D.Run(new D.Text(t))));
            return new P.Shape(body);
        }

        [Fact]
        public void Word_PrintsFirstBodyParagraphWithText()
        {
            // The table paragraph, the empty paragraph and the whitespace-only " \t\t" paragraph
            // all come before "Hello World" and must be passed over.
            string path = Docx("a.docx",
                new W.Table(new W.TableRow(new W.TableCell(Para("InTable")))),
                new W.Paragraph(),
                Para(" \t", "\t"),
                Para("Hello ", "World"),
                Para("Later"));

            Assert.Equal("Hello World", Run(path));
        }

        [Fact]
        public void Excel_PrintsFirstRowWithValuesJoined()
        {
            string path = Path.Combine(Dir, "a.xlsx");
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                var ws = wb.AddNewPart<WorksheetPart>();
                // The first row has an empty cell and is skipped. In the second row, the shared
                // string "1" is an index, so it resolves to "A", not "Z". It joins the plain value
                // "1" with no separator to give "A1". The third row is never reached.
                ws.Worksheet = new S.Worksheet(new S.SheetData(
                    new S.Row(new S.Cell()),
                    new S.Row(
                        new S.Cell { DataType = S.CellValues.SharedString, CellValue = new S.CellValue("1") },
                        new S.Cell { CellValue = new S.CellValue("1") }),
                    new S.Row(new S.Cell { CellValue = new S.CellValue("2") })));
                wb.AddNewPart<SharedStringTablePart>().SharedStringTable = new S.SharedStringTable(
                    new S.SharedStringItem(new S.Text("Z")), new S.SharedStringItem(new S.Text("A")));
                wb.Workbook = new S.Workbook(new S.Sheets(new S.Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "One" }));
            }

            Assert.Equal("A1", Run(path));
        }

        [Fact]
        public void PowerPoint_PrintsFirstParagraphOfEveryShapeOnFirstSlideWithText()
        {
            string path = Path.Combine(Dir, "a.pptx");
            using (var doc = PresentationDocument.Create(path, PresentationDocumentType.Presentation))
            {
                var pres = doc.AddPresentationPart();
                var ids = new P.SlideIdList();
                pres.Presentation = new P.Presentation(ids);
                uint id = 256;
                // The first slide prints nothing, since its shape's first paragraph is empty and
                // "Hidden" is a second paragraph. The second slide gives "Title" plus "Sub" from
                // the grouped shape; "Body" is left out.
                foreach (var tree in new[] {
                    new P.ShapeTree(Shape("", "Hidden")),
                    new P.ShapeTree(Shape("Title", "Body"), new P.GroupShape(Shape("Sub"))) })
                {
                    var slide = pres.AddNewPart<SlidePart>();
                    slide.Slide = new P.Slide(new P.CommonSlideData(tree));
                    ids.Append(new P.SlideId { Id = id++, RelationshipId = pres.GetIdOfPart(slide) });
                }
            }

            Assert.Equal("TitleSub", Run(path));
        }

        [Fact]
        public void NoTextOrUnreadableFile_PrintsHashes()
        {
            string empty = Docx("empty.docx", Para("  "));
            string upper = Docx("upper.DOCX", Para("Text"));
            string notOffice = Path.Combine(Dir, "plain.docx");
            File.WriteAllText(notOffice, "not a package");

            // No arguments at all.
            Assert.Equal("####", Run());
            // The text is there, but the upper-case extension is expected to give hashes.
            Assert.Equal("####", Run(upper));
            // The name ends in .docx, but the content is not a package.
            Assert.Equal("####", Run(notOffice));
            // A paragraph of spaces counts as no text.
            Assert.Equal("####", Run(empty));
        }
    }
}
