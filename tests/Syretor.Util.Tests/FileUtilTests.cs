/*
 * xUnit checks of FileUtil. GenerateZip packs named byte arrays into a zip described by MIME type,
 * extension and a timestamped name. ConvertIFormFileToArray reads an upload's bytes.
 */
using System.IO.Compression;
using Microsoft.AspNetCore.Http;
using Syretor.Util;
using Syretor.Util.Model;
using Xunit;

namespace Syretor.Util.Tests;

public class FileUtilTests
{
    [Fact]
    public async Task GenerateZip_GuardaCadaArquivoPeloNome()
    {
        var zip = await FileUtil.GenerateZip(
        [
            new ArquivoZipModelView { FileName = "a.txt", ByteFile = "um"u8.ToArray() },
            new ArquivoZipModelView { FileName = "pasta/b.xml", ByteFile = "<b/>"u8.ToArray() }
        ], "notas");

        Assert.Equal(("application/zip", "zip"), (zip!.MymeType, zip.Extensao));
        // The name is the given prefix followed by the date and time to the second, separated by
        // underscores.
        Assert.Matches(@"^notas_\d{4}_\d{2}_\d{2}_\d{2}_\d{2}_\d{2}$", zip.DescricaoArquivo);
        using var arquivo = new ZipArchive(new MemoryStream(zip.ValorArquivo));
        // Entry names keep their folder paths, such as pasta/b.xml.
        Assert.Equal(["a.txt", "pasta/b.xml"], arquivo.Entries.Select(e => e.FullName));
        Assert.Equal("<b/>", new StreamReader(arquivo.GetEntry("pasta/b.xml")!.Open()).ReadToEnd());
    }

    [Fact]
    public async Task ConvertIFormFileToArray_BytesDoUploadOuNulo()
    {
        var conteudo = new MemoryStream("arquivo enviado"u8.ToArray());

        Assert.Equal("arquivo enviado"u8.ToArray(), await FileUtil.ConvertIFormFileToArray(new FormFile(conteudo, 0, conteudo.Length, "arquivo", "a.txt")));
        // A zero-length upload and a null file both give null, not an empty array.
        Assert.Null(await FileUtil.ConvertIFormFileToArray(new FormFile(conteudo, 0, 0, "arquivo", "vazio.txt")));
        Assert.Null(await FileUtil.ConvertIFormFileToArray(null));
    }
}
