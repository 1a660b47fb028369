/*
 * Builds and edits Excel workbooks held as byte arrays. ConvertExcel uses SpreadsheetGear to write
 * a sequence of objects as a grid, with one column per property and one row per item.
 * FindDelimitersExcel and ReplaceDataExcel open an existing Open XML package and scan the cells of
 * each sheet. Both scanners read cell text through GetCellValue, so they compare the displayed
 * text rather than shared-string indexes.
 */
using System;
using System.ComponentModel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SpreadsheetGear;

namespace Syretor.Util;

public static class Excel
{
    public static byte[] ConvertExcel<T>(this IEnumerable<T> data)
    {
        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));

        IWorkbook workbook = Factory.GetWorkbookSet().Workbooks.Add();
        IWorksheet worksheet = workbook.Worksheets[0];

        int row = 0;
        int col = 0;
        foreach (PropertyDescriptor prop in properties)
        {
            worksheet.Cells[row, col].Value = prop.Name;
            AddStyleHeader(worksheet.Cells[row, col]);
            col++;
        }
        row++;
        // Data rows start just under the header, and an empty sequence gives a workbook with only
        // the header row.
        foreach (T item in data)
        {
            col = 0;
            foreach (PropertyDescriptor prop in properties)
            {
                object value = prop.GetValue(item) ?? DBNull.Value;
                worksheet.Cells[row, col].Value = value;
                col++;
            }
            row++;
        }
        // Excel8 is the binary Excel 97-2003 format, not an Open XML package.
        return workbook.SaveToMemory(FileFormat.Excel8);
    }

    /// <summary>
    /// AutoFit runs while only the header text is in the column, so the width follows the property
    /// name, not the data written later.
    /// </summary>
    private static void AddStyleHeader(IRange range)
    {
        range.Font.Color = SpreadsheetGear.Color.FromArgb(255, 255, 255);
        range.VerticalAlignment = VAlign.Center;
        range.HorizontalAlignment = HAlign.Center;
        range.Interior.Color = SpreadsheetGear.Color.FromArgb(134, 136, 138);
        range.Columns.AutoFit();
    }

    /// <summary>
    /// Returns the references, such as "B3", of the cells whose text equals startDelimiter and
    /// endDelimiter, or null unless both are found; the references carry no sheet name.
    /// </summary>
    public static Tuple<string, string> FindDelimitersExcel(byte[] fileBytes, string startDelimiter,
        string endDelimiter)
    {
        using var stream = new MemoryStream(fileBytes);
        using var spreadsheetDocument = SpreadsheetDocument.Open(stream, false);
        var workbookPart = spreadsheetDocument.WorkbookPart;
        var sheets = workbookPart.Workbook.Descendants<Sheet>();

        Cell startCell = null;
        Cell endCell = null;

        foreach (var sheet in sheets)
        {
            var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
            var worksheet = worksheetPart.Worksheet;
            var sheetData = worksheet.GetFirstChild<SheetData>();

            foreach (Row row in sheetData.Elements<Row>())
            {
                foreach (Cell cell in row.Elements<Cell>())
                {
                    var cellValue = GetCellValue(spreadsheetDocument, cell);
                    // Start is tested first, so a cell whose text equals both delimiters counts
                    // only as the start.
                    if (cellValue == startDelimiter)
                    {
                        startCell = cell;
                    }
                    else if (cellValue == endDelimiter)
                    {
                        endCell = cell;
                    }

                    if (startCell != null && endCell != null)
                    {
                        break;
                    }
                }

                if (startCell != null && endCell != null)
                {
                    break;
                }
            }
        }

        if (startCell != null && endCell != null)
        {
            return System.Tuple.Create(startCell.CellReference.Value, endCell.CellReference.Value);
        }

        return null;
    }

    /// <summary>
    /// A shared-string cell stores an index into the workbook's string table, and that index is
    /// looked up to get the text. Other cells return their CellValue text, and a cell without a
    /// CellValue, such as an inline string, returns null.
    /// </summary>
    private static string GetCellValue(SpreadsheetDocument document, Cell cell)
    {
        if (cell == null) return null;
        var stringTable = document.WorkbookPart.SharedStringTablePart;
        var value = cell.CellValue?.Text;
        if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
        {
            return stringTable.SharedStringTable.ChildElements[int.Parse(value)].InnerText;
        }
        else
        {
            return value;
        }
    }

    /// <summary>
    /// Rewrites each cell whose text starts with a dictionary key, replacing every occurrence of
    /// that key. The result is stored in the cell with the String type instead of as a
    /// shared-string index.
    /// </summary>
    public static byte[] ReplaceDataExcel(byte[] excelBytes, Dictionary<string, string> replacements)
    {
        // The bytes are copied into an expandable MemoryStream because the package is opened for
        // editing and may grow when saved.
        using (var memoryStream = new MemoryStream())
        {
            // Write the byte array to the memory stream
            memoryStream.Write(excelBytes, 0, excelBytes.Length);

            using (var spreadsheetDocument = SpreadsheetDocument.Open(memoryStream, true))
            {
                var workbookPart = spreadsheetDocument.WorkbookPart;
                var sheets = workbookPart.Workbook.Descendants<Sheet>();

                foreach (var sheet in sheets)
                {
                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    var worksheet = worksheetPart.Worksheet;
                    var sheetData = worksheet.GetFirstChild<SheetData>();

                    foreach (var row in sheetData.Elements<Row>())
                    {
                        foreach (var cell in row.Elements<Cell>())
                        {
                            var cellValue = GetCellValue(spreadsheetDocument, cell);

                            if (cellValue != null)
                            {
                                foreach (var replacement in replacements)
                                {
                                    // Each key is tested against the original cell text, so when
                                    // several keys match, the write for the last one enumerated is
                                    // what remains.
                                    if (cellValue.StartsWith(replacement.Key))
                                    {
                                        cell.CellValue = new CellValue(cellValue.Replace(replacement.Key, replacement.Value));
                                        cell.DataType = new EnumValue<CellValues>(CellValues.String);
                                    }
                                }
                            }
                        }
                    }
                }
                workbookPart.Workbook.Save();
            }
            // ToArray comes after the document's using block because disposing the document
            // flushes its changes into the stream.
            return memoryStream.ToArray();
        }
    }
}
