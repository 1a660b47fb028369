/*
 * xUnit checks of the static Comum helpers: Base64, hashing, configuration with an environment
 * override, console logging, text cleanup, CPF/CNPJ and e-mail validation, keys, sizes, MIME
 * types, DOCX marker replacement, URLs, JSON, vehicle plates, date formats, reflection filling and
 * SQL IN filters. Tests that switch the environment set the default back in a finally block, so
 * the other tests still read the base configuration.
 */
using System.Data;
using System.Security.Cryptography;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.Logging;
using Syretor.Util;
using Xunit;

namespace Syretor.Util.Tests;

public class ComumTests
{
    [Fact]
    public void Base64_CodificaEDecodifica()
    {
        Assert.Equal("U3lyZXRvcg==", Comum.EncodeTo64("Syretor"));
        Assert.Equal("Syretor", Comum.DecodeFrom64("U3lyZXRvcg=="));
        // Base64Encode is checked separately on accented text, so the byte encoding used for
        // non-ASCII characters matters here.
        Assert.Equal("w6dhw6c=", Comum.Base64Encode("çaç"));
    }

    [Fact]
    public void Hashes_Sha256ESha1ComSalt()
    {
        var hash = Comum.GetHash("abc");
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", hash);
        // VerifyHash is given the digest in upper case and still succeeds, so the comparison does
        // not depend on letter case.
        Assert.True(Comum.VerifyHash("abc", hash.ToUpperInvariant()));
        Assert.False(Comum.VerifyHash("abd", hash));

        byte[] salt = [1, 2, 3, 4];
        // The expected value is built independently: SHA-1 over the salt bytes followed by the
        // UTF-16 (Encoding.Unicode) bytes of the password, then Base64.
        var esperado = Convert.ToBase64String(SHA1.HashData([.. salt, .. Encoding.Unicode.GetBytes("senha")]));
        Assert.Equal(esperado, Comum.GenerateHash("senha", salt));
        // The salt may be given as bytes or as its Base64 text, and EncodePassword with SHA1 gives
        // the same hash. With Nenhuma the password comes back unchanged.
        Assert.Equal(esperado, Comum.GenerateHash("senha", Convert.ToBase64String(salt)));
        Assert.Equal(esperado, Comum.EncodePassword("senha", Comum.TipoCriptografia.SHA1, Convert.ToBase64String(salt)));
        Assert.Equal("senha", Comum.EncodePassword("senha", Comum.TipoCriptografia.Nenhuma, "AQID"));
    }

    [Fact]
    public void Configuracao_LeAppsettingsEOArquivoDoAmbiente()
    {
        // With the default environment, values come from the base settings file. Ambiente reads as
        // base there.
        Assert.Equal("7", Comum.GetParameterByKey("IdSistemaMonitor"));
        Assert.Equal("base", Comum.GetParameterByKey("Ambiente"));
        Assert.Equal("da secao", Comum.GetPropertyByKey("Secao", "Valor"));
        Assert.Equal("banco", Comum.GetDataBase("Nome"));
        Assert.Equal("Server=base", Comum.GetConnectionString("Principal"));
        Assert.Null(Comum.GetConfiguration("Nao:Existe"));
        try
        {
            // The name is given with spaces around it and still selects the teste file. Ambiente
            // is overridden there, while IdSistemaMonitor still comes from the base file.
            Comum.SetEnvironment(" teste ");
            Assert.Equal("teste", Comum.GetParameterByKey("Ambiente"));
            Assert.Equal("7", Comum.GetParameterByKey("IdSistemaMonitor"));
            Assert.NotNull(Comum.GetParameterByKey("LicenseSpreadSheetGear"));
            // Under OUTRO the license key is absent, so it exists only in the teste environment.
            Comum.SetEnvironment("OUTRO");
            Assert.Null(Comum.GetParameterByKey("LicenseSpreadSheetGear"));
        }
        finally
        {
            Comum.SetEnvironment();
        }
    }

    [Fact]
    public void CreateLog_EscreveNoConsole()
    {
        // Console.Out is swapped for a StringWriter and put back in finally, so the sink's output
        // can be read without leaking into other tests.
        var saida = new StringWriter();
        var anterior = Console.Out;
        Console.SetOut(saida);
        try
        {
            Comum.CreateLog("1", "Testes").LogWarning("mensagem de teste {Numero}", 42);
        }
        finally
        {
            Console.SetOut(anterior);
        }
        // Only the level tag and the rendered message are checked, so the timestamp and the rest
        // of the template may change.
        Assert.Contains("WRN] mensagem de teste 42", saida.ToString());
    }

    /// <summary>
    /// Sink that keeps every emitted event in memory for the assertions.
    /// </summary>
    private sealed class Captura : List<Serilog.Events.LogEvent>, Serilog.Core.ILogEventSink
    {
        public void Emit(Serilog.Events.LogEvent logEvent) => Add(logEvent);
    }

    [Fact]
    public void AddProperty_EnriqueceSoComValorPreenchido()
    {
        var configuracao = new Serilog.LoggerConfiguration();
        var captura = new Captura();
        Comum.AddProperty(configuracao, "machineName", "servidor-1");
        // A whitespace-only value must add no property, so the captured event carries machineName
        // alone.
        Comum.AddProperty(configuracao, "vazia", " ");

        configuracao.WriteTo.Sink(captura).CreateLogger().Information("x");

        Assert.Equal(["machineName"], captura.Single().Properties.Keys);
    }

    [Fact]
    public void Texto_LimpaEAjusta()
    {
        // Only digits survive. Text with no digits yields 0 rather than an empty string.
        Assert.Equal("123", Comum.ReturnNumbersInText("açaí-1 23"));
        Assert.Equal("0", Comum.ReturnNumbersInText("abc"));
        // By default spaces and punctuation are removed and accented letters kept. The flags let
        // spaces and dots through.
        Assert.Equal("Joãoda", Comum.RemoveSpecialCharacters("João da!"));
        Assert.Equal("João da.", Comum.RemoveSpecialCharacters("João da.!", permitirEspaco: true, permitirPonto: true));
        Assert.Equal("", Comum.RemoveSpecialCharacters(" "));
        Assert.Equal("Acao e Ceu", Comum.AjustaEspecialCharacters("Ação é Céu"));
        // StripHTML leaves spaces where tags stood, including at both ends. RemoveHtmlTags also
        // gets rid of the &nbsp; entity.
        Assert.Equal(" a b ", Comum.StripHTML("<p>a</p><b>b</b>"));
        Assert.Equal("a b", Comum.RemoveHtmlTags("<p>a&nbsp;</p> b"));
        // RemoveCaracteresVazios works both as an extension and as a static call. Whitespace-only
        // input becomes empty.
        Assert.Equal("abc", "\t abc \r\n".RemoveCaracteresVazios());
        Assert.Equal("", Comum.RemoveCaracteresVazios(" "));
        Assert.Equal("a.b", Comum.RemoveQuebraDeLinha("a\nb"));
        Assert.Equal("abc", Comum.LimitLength("abcdef", 3));
        Assert.Equal("ab", Comum.LimitLength("ab", 3));
        // A null input comes back as null instead of throwing.
        Assert.Null(Comum.LimitLength(null!, 3));
        Assert.Equal("Olá Ana, 3", Comum.ReplaceDataInString(new() { ["{nome}"] = "Ana", ["{n}"] = "3" }, "Olá {nome}, {n}"));
        // Only the digits are kept; parentheses, spaces, the hyphen and the mask underscore are
        // dropped.
        Assert.Equal("11987654321", Comum.TrataTelefone("(11) 98765-4321_"));
    }

    [Fact]
    public void Documentos_ValidamEFormatam()
    {
        Assert.True(Comum.IsCpf("529.982.247-25"));
        Assert.False(Comum.IsCpf("529.982.247-26"));
        // The digits 111.111.111-11 satisfy the check-digit arithmetic (1 × 10 down to 2 sums to
        // 54, 540 % 11 = 1), so the rejection comes from the repeated digits. Unlike CNPJ, a CPF
        // with a letter fails.
        Assert.False(Comum.IsCpf("111.111.111-11"));
        Assert.False(Comum.IsCpf("5299822472A"));
        Assert.True(Comum.IsCnpj("11.222.333/0001-81"));
        Assert.True(Comum.ValidateDocument("529.982.247-25"));
        Assert.True(Comum.ValidateDocument("11.222.333/0001-81"));
        // A length that fits neither a CPF nor a CNPJ is rejected, and so is empty input.
        Assert.False(Comum.ValidateDocument("1234"));
        Assert.False(Comum.ValidateDocument(""));
        Assert.Equal("52998224725", Comum.CleanDocumento("529.982.247-25"));
        Assert.Equal("11.222.333/0001-81", Comum.GetCpfCnpjFormatado("11222333000181"));
    }

    [Fact]
    public void EmailECaracteres()
    {
        Assert.True(Comum.ValidEmail("ana.silva@empresa.com.br"));
        // A domain without a dot is rejected, and null gives false rather than an exception.
        Assert.False(Comum.ValidEmail("ana@empresa"));
        Assert.False(Comum.ValidEmail(null!));
        Assert.True(Comum.IsValidEmail("a@b.co"));
        // A hyphen counts as special; letters and digits do not.
        Assert.True(Comum.HasSpecialCharacters("ab-c"));
        Assert.False(Comum.HasSpecialCharacters("abc1"));
        Assert.True(Comum.ValidateAllDigitsEqual("7777"));
        Assert.False(Comum.ValidateAllDigitsEqual("7778"));
    }

    [Fact]
    public void IsMaiorIdade_ContaOsDezoitoAnosAteHoje()
    {
        var hoje = DateTime.Today;
        // A null date is not of age. The limit is inclusive: exactly 18 years ago today passes,
        // and one day later does not.
        Assert.False(Comum.IsMaiorIdade(null));
        Assert.True(Comum.IsMaiorIdade(hoje.AddYears(-18)));
        Assert.False(Comum.IsMaiorIdade(hoje.AddYears(-18).AddDays(1)));
    }

    [Fact]
    public void Chaves_GuidCurtoEChaveUnica()
    {
        // GetSmallGuid is the hexadecimal count of ticks since the test's base date. Adding those
        // ticks back to that date must land within the last minute.
        var ticks = Convert.ToInt64(Comum.GetSmallGuid(), 16);
        Assert.InRange(new DateTime(2016, 1, 1).AddTicks(ticks), DateTime.Now.AddMinutes(-1), DateTime.Now);
        var chave = Comum.GenerateUniqueKey();
        // The key is 32 lowercase hexadecimal characters, and each call gives a new value.
        Assert.Matches("^[0-9a-f]{32}$", chave);
        Assert.NotEqual(chave, Comum.GenerateUniqueKey());
    }

    [Fact]
    public void NumerosEListas()
    {
        // The argument is scaled as kilobytes: 1 gives 1 KB, and 1536 / 1024 = 1.5 gives 1.5 MB.
        // Zero is written as 0 b.
        Assert.Equal("0 b", Comum.BytesToString(0));
        Assert.Equal("1 KB", Comum.BytesToString(1));
        Assert.Equal("1.5 MB", Comum.BytesToString(1536));
        // Truncation cuts instead of rounding: 1.239 at two places keeps 1.23.
        Assert.Equal(1.23m, Comum.TruncateDecimal(1.239m, 2));
        // Seven items in batches of three give consecutive lists of 3, 3 and 1, so the last batch
        // holds the remainder.
        var lotes = Comum.SplitList(Enumerable.Range(1, 7).ToList(), 3).ToList();
        Assert.Equal([[1, 2, 3], [4, 5, 6], [7]], lotes);
    }

    [Fact]
    public void SetLicenseSpreadSheetGear_SemChaveNadaFazEComChaveARecusaChegaAoChamador()
    {
        // In the default environment there is no key, so the call does nothing. Under TESTE a key
        // is read, and its refusal must reach the caller as InvalidOperationException.
        Comum.SetLicenseSpreadSheetGear();
        try
        {
            Comum.SetEnvironment("TESTE");
            Assert.Throws<InvalidOperationException>(Comum.SetLicenseSpreadSheetGear);
        }
        finally
        {
            Comum.SetEnvironment();
        }
    }

    [Fact]
    public void Arquivos_MimeTypeEFormato()
    {
        // Extension lookup ignores case, and unknown extensions fall back to
        // application/octet-stream.
        Assert.Equal("application/pdf", Comum.GetMimeType(".pdf"));
        Assert.Equal("image/jpeg", Comum.GetMimeType(".JPEG"));
        Assert.Equal("application/octet-stream", Comum.GetMimeType(".xyz"));
        // The format is judged from the leading bytes. PDF and XML headers are recognized, a ZIP
        // header gives null, and a bare %PDF without the rest of the header is not enough.
        Assert.Equal("pdf", Comum.RetornaFormatoArquivo(Encoding.ASCII.GetBytes("%PDF-1.7")));
        Assert.Equal("xml", Comum.RetornaFormatoArquivo(Encoding.ASCII.GetBytes("<?xml version=\"1.0\"?>")));
        Assert.Null(Comum.RetornaFormatoArquivo(Encoding.ASCII.GetBytes("PK\u0003\u0004abc")));
        Assert.Null(Comum.RetornaFormatoArquivo(Encoding.ASCII.GetBytes("%PDF")));
    }

    [Fact]
    public void ReplaceInformationDocxFile_SubstituiOsMarcadores()
    {
        using var original = new MemoryStream();
        using (var documento = WordprocessingDocument.Create(original, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            // A single run holds the whole sentence, so both markers sit in one Text element.
            documento.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("Cliente: #NOME#, placa #PLACA#")))));
        }

        // The values contain XML-special characters and $0. The result shows they are written
        // literally, not as markup or as regex substitution patterns.
        var resultado = Comum.ReplaceInformationDocxFile(new() { ["#NOME#"] = "Ana & <Bia> $0", ["#PLACA#"] = "ABC1C34" }, original.ToArray());

        using var lido = WordprocessingDocument.Open(new MemoryStream(resultado), false);
        Assert.Equal("Cliente: Ana & <Bia> $0, placa ABC1C34", lido.MainDocumentPart!.Document!.Body!.InnerText);
    }

    [Fact]
    public void Urls()
    {
        Assert.Equal("/api/Arquivo/GetViewFile/abc", Comum.GetApiViewFile("abc"));
        // A blank id falls back to NO-IMAGE.
        Assert.Equal("/api/Arquivo/GetViewFile/NO-IMAGE", Comum.GetApiViewFile(" "));
        Assert.Equal("/api/Arquivo/GetDownloadFile/abc", Comum.GetApiDownload("abc"));
        Assert.Equal("/api/Partner/9/Invoice/DownloadInvoice/abc", Comum.GetApiDownloadInvoice("abc", "9"));
        // The URL sits inside an HTML-encoded quote in the generated markup.
        Assert.Contains("/Midia/GetArquivoMidia/15&quot;", Comum.GetConteudoMidiaImpressa(15));
    }

    private sealed record Pessoa(string Nome, int Idade);

    [Fact]
    public void Json_ConverteIndentaEEscapa()
    {
        // The JSON is read into a positional record, which is compared by value.
        Assert.Equal(new Pessoa("Ana", 30), Comum.ConvertJsonToObject<Pessoa>("{\"Nome\":\"Ana\",\"Idade\":30}"));
        // ReplaceLineEndings keeps the check independent of the newline the indenter emits.
        // Invalid JSON comes back unchanged.
        Assert.Equal("{\n  \"nome\": \"João\"\n}", Comum.FormataJsonIndentado("{\"nome\":\"João\"}").ReplaceLineEndings("\n"));
        Assert.Equal("{nao e json", Comum.FormataJsonIndentado("{nao e json"));
        // The returned encoder leaves < and ç unescaped, which the default System.Text.Json
        // encoder would escape.
        Assert.Equal("\"<ç>\"", System.Text.Json.JsonSerializer.Serialize("<ç>", Comum.RetornaEncoderEscape()));
    }

    [Fact]
    public void ConvertPlaca_AntigaParaMercosulEVolta()
    {
        // In the old format the fifth character, a digit, becomes a letter (2 becomes C), the
        // hyphen is dropped and letters are uppercased. The reverse maps C back to 2. Blank input
        // gives null, and text fitting neither pattern is returned as given.
        Assert.Equal("ABC1C34", Comum.ConvertPlaca("abc-1234"));
        Assert.Equal("ABC1234", Comum.ConvertPlaca("ABC1C34"));
        Assert.Null(Comum.ConvertPlaca(" "));
        Assert.Equal("AB-1", Comum.ConvertPlaca("AB-1"));
    }

    [Fact]
    public void FormatoData_DeduzDiaMesEAno()
    {
        // One sample with a one-digit day or month (1/2/2024) yields d/M/yyyy, even alongside an
        // empty entry and a date in another layout. With only two-digit parts the result is
        // dd/MM/yyyy.
        Assert.Equal("d/M/yyyy", Comum.DefineFormatoData(["25/12/2024", "1/2/2024", "", "2024-01-01"]));
        Assert.Equal("dd/MM/yyyy", Comum.DefineFormatoData(["25/12/2024", "13/10/2023"]));
        Assert.Equal("MM", Comum.VerificaFormatoData([10, 12]));
    }

    private sealed class Alvo
    {
        public string? Nome { get; set; }
        public int? Idade { get; set; }
        public decimal Valor { get; set; }
    }

    [Fact]
    public void Reflection_PreencheAsPropriedadesPeloNome()
    {
        var tabela = new DataTable();
        tabela.Columns.Add("Nome");
        tabela.Columns.Add("Valor");
        tabela.Columns.Add("Idade");
        // Every column is an untyped string, so each value is converted to its property's type
        // (12.5 to decimal). The null Idade stays unset until the dictionary supplies 41.
        tabela.Rows.Add("Ana", "12.5", null);
        var alvo = new Alvo();

        Comum.SetPropriedadesObjetoPorReflection(ref alvo, tabela);
        // Keys without a matching property, such as Desconhecida, are skipped without error.
        Comum.SetPropriedadesObjetoPorReflection(ref alvo, new Dictionary<object, object> { ["Idade"] = "41", ["Desconhecida"] = 1 });

        Assert.Equal(("Ana", 41, 12.5m), (alvo.Nome, alvo.Idade, alvo.Valor));
    }

    [Fact]
    public void DismemberListToIn_AgrupaDeMilEmMil()
    {
        Assert.Equal("", Comum.DismemberListToIn("Id", []));
        // An empty list gives an empty filter, and duplicates are dropped, so 1, 2, 1 becomes in
        // (1,2).
        Assert.Equal(" and (   Id in (1,2)  ) ", Comum.DismemberListToIn("Id", [1, 2, 1]));
        // 2001 ids fall into groups of 1000: 1..1000, 1001..2000 and 2001 alone. That gives three
        // in-clauses, the second and third each joined by or.
        var filtro = Comum.DismemberListToIn("Id", Enumerable.Range(1, 2001).Select(i => (long)i).ToList());
        Assert.Equal(3, filtro.Split(" in (").Length - 1);
        Assert.Equal(2, filtro.Split(" or Id in (").Length - 1);
        Assert.Contains(",1000) ", filtro);
        Assert.Contains("(2001) ", filtro);
    }
}
