// Stand-in for the SpreadsheetGear package, which no registry here serves: only the members that
// Syretor.Util calls, written from those calls. Workbooks are handed on to NPOI's HSSF, so
// SaveToMemory(FileFormat.Excel8) returns real .xls (BIFF8) bytes. It cannot verify a signed
// licence, so SetSignedLicense refuses every key.
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace SpreadsheetGear;

public enum FileFormat { Excel8 }

public enum VAlign { Center }

public enum HAlign { Center }

public readonly record struct Color(byte R, byte G, byte B)
{
    public static Color FromArgb(int red, int green, int blue) => new((byte)red, (byte)green, (byte)blue);
}

public static class Factory
{
    public static WorkbookSet GetWorkbookSet() => new();

    public static void SetSignedLicense(string signedLicense) =>
        throw new InvalidOperationException("SpreadsheetGear stand-in: a signed license cannot be verified here, so it is refused.");
}

public class WorkbookSet
{
    public Workbooks Workbooks { get; } = new();
}

public class Workbooks
{
    public IWorkbook Add() => new Workbook();
}

public interface IWorkbook
{
    IReadOnlyList<IWorksheet> Worksheets { get; }
    byte[] SaveToMemory(FileFormat fileFormat);
}

public interface IWorksheet
{
    IRange Cells { get; }
}

public interface IFont
{
    Color Color { set; }
}

public interface IInterior
{
    Color Color { set; }
}

public interface IRange
{
    IRange this[int row, int column] { get; }
    object? Value { set; }
    IFont Font { get; }
    IInterior Interior { get; }
    VAlign VerticalAlignment { set; }
    HAlign HorizontalAlignment { set; }
    IRange Columns { get; }
    void AutoFit();
}

internal sealed class Workbook : IWorkbook
{
    private readonly HSSFWorkbook _workbook = new();

    // HSSF's palette has no free slot: a new colour takes over a slot, from the last one down.
    private short _nextPaletteSlot = 0x3F;

    public Workbook()
    {
        Worksheets = [new Worksheet(this, _workbook.CreateSheet("Sheet1"))];
    }

    public IReadOnlyList<IWorksheet> Worksheets { get; }

    public byte[] SaveToMemory(FileFormat fileFormat)
    {
        using var stream = new MemoryStream();
        _workbook.Write(stream, true);
        return stream.ToArray();
    }

    internal short PaletteIndex(Color color)
    {
        var palette = _workbook.GetCustomPalette();
        var existing = palette.FindColor(color.R, color.G, color.B);
        if (existing != null)
            return existing.Indexed;

        palette.SetColorAtIndex(_nextPaletteSlot, color.R, color.G, color.B);
        return _nextPaletteSlot--;
    }
}

internal sealed class Worksheet(Workbook workbook, ISheet sheet) : IWorksheet
{
    public IRange Cells { get; } = new Range(workbook, sheet, 0, 0);
}

internal sealed class Range(Workbook workbook, ISheet sheet, int row, int column) : IRange, IFont, IInterior
{
    // HSSF gives every new cell the default cell format, record 15.
    private const short DefaultStyleIndex = 15;

    private ICell Cell => (sheet.GetRow(row) ?? sheet.CreateRow(row)).GetCell(column, MissingCellPolicy.CREATE_NULL_AS_BLANK);

    public IRange this[int rowOffset, int columnOffset] => new Range(workbook, sheet, row + rowOffset, column + columnOffset);

    public object? Value
    {
        set
        {
            var cell = Cell;
            switch (value)
            {
                case null or DBNull:
                    cell.SetBlank();
                    break;
                case bool flag:
                    cell.SetCellValue(flag);
                    break;
                case sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal:
                    cell.SetCellValue(Convert.ToDouble(value));
                    break;
                default:
                    cell.SetCellValue(value.ToString());
                    break;
            }
        }
    }

    public IFont Font => this;

    public IInterior Interior => this;

    public IRange Columns => this;

    Color IFont.Color
    {
        set
        {
            var style = OwnStyle();
            var font = sheet.Workbook.CreateFont();
            font.Color = workbook.PaletteIndex(value);
            style.SetFont(font);
        }
    }

    Color IInterior.Color
    {
        set
        {
            var style = OwnStyle();
            style.FillForegroundColor = workbook.PaletteIndex(value);
            style.FillPattern = FillPattern.SolidForeground;
        }
    }

    public VAlign VerticalAlignment
    {
        set => OwnStyle().VerticalAlignment = Enum.Parse<VerticalAlignment>(value.ToString());
    }

    public HAlign HorizontalAlignment
    {
        set => OwnStyle().Alignment = Enum.Parse<HorizontalAlignment>(value.ToString());
    }

    /// Width from the text of the range's cell: 256 units a character, plus a margin of two.
    public void AutoFit()
    {
        var text = new DataFormatter().FormatCellValue(Cell);
        sheet.SetColumnWidth(column, Math.Min(255, text.Length + 2) * 256);
    }

    // A cell still on the workbook's shared default style gets a style of its own before it is changed.
    private ICellStyle OwnStyle()
    {
        var cell = Cell;
        if (cell.CellStyle.Index == DefaultStyleIndex)
        {
            var style = sheet.Workbook.CreateCellStyle();
            style.CloneStyleFrom(cell.CellStyle);
            cell.CellStyle = style;
        }
        return cell.CellStyle;
    }
}
