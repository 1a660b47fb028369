/*
 * xUnit checks of the Excel helpers. ConvertExcel turns a sequence of records into .xls bytes,
 * which are read back with NPOI's HSSF. FindDelimitersExcel and ReplaceDataExcel work on .xlsx
 * bytes that CriarXlsx builds in memory with the Open XML SDK.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Syretor.Util;
using Xunit;
using CellType = NPOI.SS.UserModel.CellType;
using CellValue = DocumentFormat.OpenXml.Spreadsheet.CellValue;

namespace Syretor.Util.Tests;

public class ExcelTests
{
    /// <summary>
    /// The nullable Cor lets the second row show how a null property is written.
    /// </summary>
    private sealed record Veiculo(string Placa, int Ano, string? Cor);

    [Fact]
    public void ConvertExcel_GravaCabecalhoELinhasEmXls()
    {
        var bytes = new[] { new Veiculo("ABC1C34", 2020, "Prata"), new Veiculo("XYZ9A87", 2018, null) }.ConvertExcel();

        using var workbook = new HSSFWorkbook(new MemoryStream(bytes));
        var planilha = workbook.GetSheetAt(0);
        var cabecalho = planilha.GetRow(0);
        // The header row holds the property names in declaration order.
        Assert.Equal(["Placa", "Ano", "Cor"], cabecalho.Cells.Select(c => c.StringCellValue));
        // Ano is written as a numeric cell, so it reads back as the double 2020.
        Assert.Equal(("ABC1C34", 2020d, "Prata"), (planilha.GetRow(1).GetCell(0).StringCellValue, planilha.GetRow(1).GetCell(1).NumericCellValue, planilha.GetRow(1).GetCell(2).StringCellValue));
        // The null Cor becomes a blank cell rather than an empty string.
        Assert.Equal(CellType.Blank, planilha.GetRow(2).GetCell(2).CellType);

        // HSSF styles store palette indexes, so colours are checked by resolving those indexes
        // through the workbook palette to RGB.
        var estilo = cabecalho.GetCell(0).CellStyle;
        var paleta = workbook.GetCustomPalette();
        Assert.Equal([255, 255, 255], paleta.GetColor(estilo.GetFont(workbook).Color).RGB);
        Assert.Equal([134, 136, 138], paleta.GetColor(estilo.FillForegroundColor).RGB);
        Assert.Equal((FillPattern.SolidForeground, HorizontalAlignment.Center, VerticalAlignment.Center), (estilo.FillPattern, estilo.Alignment, estilo.VerticalAlignment));
        Assert.Equal(CellType.String, planilha.GetRow(1).GetCell(0).CellType);
    }

    /// <summary>
    /// Builds a one-sheet .xlsx in which every cell is a shared string. Each tuple becomes its own
    /// row, and the i-th cell points at shared-string index i, so entries and cells stay in step.
    /// </summary>
    private static byte[] CriarXlsx(params (string Referencia, string Texto)[] celulas)
    {
        using var stream = new MemoryStream();
        using (var documento = SpreadsheetDocument.Create(stream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
        {
            var workbookPart = documento.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();
            var textos = workbookPart.AddNewPart<SharedStringTablePart>();
            textos.SharedStringTable = new SharedStringTable(celulas.Select(c => new SharedStringItem(new Text(c.Texto))));
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var linhas = celulas.Select((c, i) => new Row(new Cell { CellReference = c.Referencia, DataType = CellValues.SharedString, CellValue = new CellValue(i.ToString()) }));
            worksheetPart.Worksheet = new Worksheet(new SheetData(linhas));
            workbookPart.Workbook.AppendChild(new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Plan1" }));
        }
        return stream.ToArray();
    }

    [Fact]
    public void FindDelimitersExcel_RetornaAsReferenciasOuNulo()
    {
        var arquivo = CriarXlsx(("A1", "titulo"), ("B2", "[inicio]"), ("D5", "[fim]"));

        // The result pairs the references of the start and end marker cells. A missing end marker
        // makes it null.
        Assert.Equal(System.Tuple.Create("B2", "D5"), Excel.FindDelimitersExcel(arquivo, "[inicio]", "[fim]"));
        Assert.Null(Excel.FindDelimitersExcel(arquivo, "[inicio]", "[outro]"));
    }

    [Fact]
    public void ReplaceDataExcel_SubstituiCelulasQueComecamPelaChave()
    {
        var arquivo = CriarXlsx(("A1", "#NOME# Silva"), ("A2", "Sr. #NOME#"));

        var resultado = Excel.ReplaceDataExcel(arquivo, new() { ["#NOME#"] = "Ana" });

        using var documento = SpreadsheetDocument.Open(new MemoryStream(resultado), false);
        var celulas = documento.WorkbookPart!.WorksheetParts.Single().Worksheet!.Descendants<Cell>().ToList();
        // Only the cell whose text starts with the key is replaced, and it is rewritten as an
        // inline String cell. The cell where the key appears later keeps its shared-string
        // reference.
        Assert.Equal(CellValues.String, celulas[0].DataType!.Value);
        Assert.Equal("Ana Silva", celulas[0].CellValue!.Text);
        Assert.Equal(CellValues.SharedString, celulas[1].DataType!.Value);
    }
}
