/*
 * Prints a short text preview of an Office Open XML file named by the first command-line argument.
 * Main chooses a reader by the file's extension (.pptx, .docx or .xlsx), calls it, and writes the
 * result to the console. Each reader opens the package read-only and returns the first non-empty
 * piece of text it finds: a paragraph, a spreadsheet row, or slide text. "####" is printed in
 * place of an empty result, on any exception, and when there are no arguments.
 */
using System;
using System.Text;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Presentation;
using D = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace ConsoleApp1
{
    /// <summary>
    /// Holds only static helpers, with no shared state, so each reader can be called by itself.
    /// </summary>
    class Program
    {

        /// <summary>
        /// Returns the text of the first paragraph that has at least one character other than a
        /// space or tab, or "" if there is none. Only paragraphs directly under Body are read, so
        /// paragraphs inside tables are not reached.
        /// </summary>
        private static string getDocumentText(string fileName) {

            using (WordprocessingDocument wdDoc = WordprocessingDocument.Open(fileName, false))
            {
                //Read paragraphs from the document body.
                var paragraphs = wdDoc.MainDocumentPart.Document.Body.Elements<Paragraph>();

                int paragraphsCount = paragraphs.Count();
                for (int i = 0; i < paragraphsCount; ++i)
                {
                    // Only runs that are direct children of the paragraph are read, so text in
                    // runs nested inside other elements, such as hyperlinks, is not collected.
                    var runs = paragraphs.ElementAt(i).Elements<W.Run>();
                    if (runs.Count() == 0) continue;
                    
                    StringBuilder sb = new StringBuilder();

                    for (int j = 0; j < runs.Count(); ++j)
                    {
                        var texts = runs.ElementAt(j).Elements<W.Text>();
                        if (texts.Count() == 0) continue;

                        for (int k = 0; k < texts.Count(); ++k)
                        {
                            sb.Append(texts.ElementAt(k).InnerText);
                        }
                    }

                    string text = sb.ToString();
                    if (text.Length <= 0) continue;

                    //all spaces ?
                    bool allSpace = true;
                    for (int j = 0; j < text.Length; ++j)
                    {
                        // Only ' ' and '\t' count as blank. A paragraph " \t" is skipped, but "
                        // Hi" is returned with its leading spaces kept.
                        if (!(text[j] == ' ' || text[j] == '\t'))
                        {
                            allSpace = false;
                            break;
                        }
                    }
                    if (allSpace) continue;
                    return text;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the joined text of the first row of the first sheet that produces any text, or
        /// "" if there is none.
        /// </summary>
        private static string getExcelText(string fileName) {
            using (var document = SpreadsheetDocument.Open(fileName, false))
            {


                var sheets = document.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>();

                if (sheets.Count() == 0) return "";

                // Uses the first sheet in workbook order. Its relationship id leads to the
                // WorksheetPart that holds the rows.
                string relationshipId = sheets.First().Id;
                
                var allRows = ((WorksheetPart)document.WorkbookPart.GetPartById(relationshipId)).Worksheet.Descendants<Row>();

                if (allRows.Count() == 0) return "";

                foreach (Row row in allRows) {
                    StringBuilder sb = new StringBuilder();

                    // Cell values are joined with no separator, so cells "A" and "1" give "A1".
                    foreach (Cell cell in row)
                    {
                        if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                        {
                            // A shared-string cell stores an index rather than text. A CellValue
                            // of "3" selects the fourth item of the shared string table. The table
                            // is read again for each such cell.
                            var strings = document.WorkbookPart.GetPartsOfType<SharedStringTablePart>().First().SharedStringTable.Elements<SharedStringItem>().ToArray();

                            sb.Append(strings[int.Parse(cell.CellValue.Text)].InnerText);
                        }
                        else if (cell.CellValue != null) {
                            //非数値型もありえるはず・・・
                            sb.Append(cell.CellValue.Text);
                        }
                        else if (cell.InlineString != null) {
                            // Inline strings are reached only when the cell has no CellValue.
                            sb.Append(cell.InlineString.InnerText);
                        }
                    }
                    //空文字はいらない
                    string text = sb.ToString();
                    if (text.Length > 0)
                    {
                        return text;
                    }
                }
            }
            return "";
        }
        
        /// <summary>
        /// Throws ArgumentNullException for a null part. This also happens when getPPTText's 'as'
        /// cast yields null, and Main turns that exception into "####".
        /// </summary>
        public static string GetSlide(SlidePart slidePart)
        {
            if (slidePart == null)
            {
                throw new ArgumentNullException("slidePart");
            }
            if (slidePart.Slide != null)
            {
                var shapes = slidePart.Slide.Descendants<Shape>().Where(shape => true);


                StringBuilder sb = new StringBuilder();
                foreach (P.Shape shape in shapes)
                {
                    if (shape.TextBody == null) continue;
                    // Only the first paragraph of each shape's text body is read. The first
                    // paragraphs of all shapes are joined with no separator.
                    foreach (D.Paragraph paragraph in shape.TextBody.Descendants<D.Paragraph>())
                    {
                        foreach (D.Text text in paragraph.Descendants<D.Text>())
                        {
                            sb.Append(text.Text);
                        }
                        break;//段落は1個だけで良い
                    }
                }
                if (sb.Length == 0) return "";

                return sb.ToString();
            }
            return "";
        }
        /// <summary>
        /// Returns true only when the shape's placeholder type is Title or CenteredTitle. A shape
        /// without a placeholder, or with no type set, gives false.
        /// </summary>
        static bool IsTitleShape(P.Shape shape)
        {
            var placeholderShape = shape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.GetFirstChild<PlaceholderShape>();
            if (placeholderShape != null && placeholderShape.Type != null && placeholderShape.Type.HasValue)
            {
                var val = (PlaceholderValues)placeholderShape.Type;
                if (val == PlaceholderValues.Title || val == PlaceholderValues.CenteredTitle)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        private static string getPPTText(string fileName) {
            string ret = "";
            using (PresentationDocument presentationDocument = PresentationDocument.Open(fileName, false)) {
                var presentationPart = presentationDocument.PresentationPart;
                if (presentationPart != null && presentationPart.Presentation != null)
                {
                    var presentation = presentationPart.Presentation;
                    
                    if (presentation.SlideIdList != null) {
                        // Slides are visited in SlideIdList order, which is presentation order.
                        // The first slide that gives non-empty text ends the search.
                        foreach (var slideId in presentation.SlideIdList.Elements<SlideId>())
                        {
                            var slidePart = presentationPart.GetPartById(slideId.RelationshipId) as SlidePart;
                            
                            ret = GetSlide(slidePart);

                            if (ret.Length > 0)
                            {
                                return ret;
                            }
                        }
                    }
                }
            }
            return "";
        }


        static void Main(string[] args)
        {

            string ret = "####";
            if (args.Length == 0)
            {
                Console.WriteLine(ret);
                return;
            }
            try
            {

                // EndsWith is case-sensitive here, so a name ending in ".PPTX" matches no branch.
                // It then keeps the initial "####".
                if (args[0].EndsWith(".pptx"))
                {
                    ret = getPPTText(args[0]);
                }
                else if (args[0].EndsWith(".docx"))
                {
                    ret = getDocumentText(args[0]);
                }
                else if (args[0].EndsWith(".xlsx"))
                {
                    ret = getExcelText(args[0]);
                }

                //ダメなら####を出す
                if (ret.Length == 0)
                {
                    // An empty result from a reader is shown as "####", like a failure, so output
                    // is never blank.
                    ret = "####";
                }
            }
            catch (System.Exception)
            {
                // Any failure while opening or reading, including a missing file or a malformed
                // package, also prints "####".
                ret = "####";
            }
            Console.WriteLine(ret);

        }

    }
}
