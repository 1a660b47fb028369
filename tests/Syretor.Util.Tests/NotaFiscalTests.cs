/*
 * Tests NotaFiscalUtil on two XML fixtures copied next to the test assembly, a processed NF-e and
 * a cancellation event, plus small inline strings. The fixtures are read once into static fields.
 * The tests cover deserialization, chassis extraction, the return and cancellation checks, XML
 * cleanup and parsing of the 44-digit access key.
 */
using System.Text;
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Identificacao;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using Syretor.Util;
using Xunit;

namespace Syretor.Util.Tests;

public class NotaFiscalTests
{
    /// <summary>
    /// Key of the note in nfeProc.xml; the tests expect its CNPJ, series, number and year-month
    /// segments to read as 11222333000181, 1, 12345 and May 2024.
    /// </summary>
    private const string Chave = "35240511222333000181550010000123451123456786";
    private static readonly string NotaXml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Dados", "nfeProc.xml"));
    private static readonly string CancelamentoXml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Dados", "cancelamento.xml"));

    [Fact]
    public void DeserializeNotaFiscal_LeANotaProcessada()
    {
        var nota = NotaFiscalUtil.DeserializeNotaFiscal(NotaXml);

        Assert.Equal(Chave, NotaFiscalUtil.GetChaveNFe(nota));
        // The byte overload must yield the same note as the string overload.
        Assert.Equal(Chave, NotaFiscalUtil.GetChaveNFe(NotaFiscalUtil.DeserializeNotaFiscal(Encoding.UTF8.GetBytes(NotaXml))));
        // A cancellation document and non-XML bytes both give null rather than an exception.
        Assert.Null(NotaFiscalUtil.DeserializeNotaFiscal(CancelamentoXml));
        Assert.Null(NotaFiscalUtil.DeserializeNotaFiscal("não é xml"u8.ToArray()));
    }

    [Fact]
    public void Chassis_NaOrdemVeicProdInfAdProdCProdXProd()
    {
        var nota = NotaFiscalUtil.DeserializeNotaFiscal(NotaXml);

        // GetChassiProduto returns the first chassis, while GetChassisProdutos returns all four in
        // product order; an empty note gives an empty list.
        Assert.Equal("9BWZZZ377VT004251", NotaFiscalUtil.GetChassiProduto(nota));
        Assert.Equal(["9BWZZZ377VT004251", "9BGRD08X04G117974", "9BD17164G52345678", "9C2JC4110BR000001"], NotaFiscalUtil.GetChassisProdutos(nota));
        Assert.Empty(NotaFiscalUtil.GetChassisProdutos(new NFe.Classes.NFe()));
    }

    [Fact]
    public void ValidaDanfeDevolucao_PorNotaReferenciadaOuFinalidade()
    {
        // Builds a note that carries only a purpose code, so the check depends on finNFe alone.
        static NFe.Classes.NFe Nota(FinalidadeNFe finalidade) => new() { infNFe = new infNFe { ide = new ide { finNFe = finalidade } } };

        // The result is true for the fixture and for a return purpose, and false for a normal
        // purpose and for null, which must not throw.
        Assert.True(NotaFiscalUtil.ValidaDanfeDevolucao(NotaFiscalUtil.DeserializeNotaFiscal(NotaXml)));
        Assert.True(NotaFiscalUtil.ValidaDanfeDevolucao(Nota(FinalidadeNFe.fnDevolucao)));
        Assert.False(NotaFiscalUtil.ValidaDanfeDevolucao(Nota(FinalidadeNFe.fnNormal)));
        Assert.False(NotaFiscalUtil.ValidaDanfeDevolucao(null!));
    }

    [Fact]
    public void ValidaDanfeCancelamento_PeloEventoDoXml()
    {
        Assert.True(NotaFiscalUtil.ValidaDanfeCancelamento(NotaFiscalUtil.GetDataSetRegraAntiga(CancelamentoXml)));
        Assert.True(NotaFiscalUtil.ValidaDanfeCancelamento(NotaFiscalUtil.GetDataSetRegraAntiga(Encoding.UTF8.GetBytes(CancelamentoXml))));
        Assert.False(NotaFiscalUtil.ValidaDanfeCancelamento(NotaFiscalUtil.GetDataSetRegraAntiga(NotaXml)));
        // Malformed XML gives null. Well-formed input becomes a DataSet with a table named after
        // the element, and entities such as &amp; are decoded in its cells.
        Assert.Null(NotaFiscalUtil.GetDataSetRegraAntiga("<a>"));
        Assert.Equal("B & C", NotaFiscalUtil.GetDataSetRegraAntiga("<r><emit><xNome>B &amp; C</xNome></emit></r>").Tables["emit"]!.Rows[0]["xNome"]);
    }

    [Fact]
    public void DocumentoXml_EscapaOEComercialETiraOBom()
    {
        // A bare & is escaped before parsing so the text loads; an already escaped &amp; in byte
        // input is not doubled, and blank text gives null.
        Assert.Equal("B & C", NotaFiscalUtil.RetornaDocumentoXML("<a>B & C</a>").InnerText);
        Assert.Equal("B & C", NotaFiscalUtil.RetornaDocumentoXML(Encoding.UTF8.GetBytes("<a>B & C</a>")).InnerText);
        Assert.Equal("B & C", NotaFiscalUtil.RetornaDocumentoXML(Encoding.UTF8.GetBytes("<a>B &amp; C</a>")).InnerText);
        Assert.Null(NotaFiscalUtil.RetornaDocumentoXML(" "));
        Assert.Equal("<a>B &amp; C</a>", Encoding.UTF8.GetString(NotaFiscalUtil.RetornaByteDocumentoXML("<a>B & C</a>")));
        // A leading UTF-8 byte-order mark is dropped, so the returned text starts at the root
        // element.
        Assert.Equal("<a />", NotaFiscalUtil.GetXmlDanfeByArrayByte([.. Encoding.UTF8.GetPreamble(), .. "<a />"u8.ToArray()]));
    }

    [Fact]
    public void Chave_ExtraiCnpjNumeroSerieEData()
    {
        Assert.Equal("11222333000181", NotaFiscalUtil.ExtraiCnpjNotaFiscalDaChave(Chave));
        Assert.Equal(12345, NotaFiscalUtil.ExtraiNumeroNotaFiscalDaChave(Chave));
        Assert.Equal(1, NotaFiscalUtil.ExtraiSerieNotaFiscalDaChave(Chave));
        // The key carries only year and month, so the expected date falls on day 1.
        Assert.Equal(new DateTime(2024, 5, 1), NotaFiscalUtil.ExtraiDataEmissaNotaFiscalDaChave(Chave));
        // A key too short to hold these fields gives empty, zero or null instead of throwing.
        Assert.Equal("", NotaFiscalUtil.ExtraiCnpjNotaFiscalDaChave("123"));
        Assert.Equal(0, NotaFiscalUtil.ExtraiNumeroNotaFiscalDaChave("123"));
        Assert.Equal(0, NotaFiscalUtil.ExtraiSerieNotaFiscalDaChave("123"));
        Assert.Null(NotaFiscalUtil.ExtraiDataEmissaNotaFiscalDaChave("123"));
    }

    [Fact]
    public void TratamentoNumeroNotaFiscal_TiraZerosDeSequenciasDeTres()
    {
        // A ten-digit number with a limit of 8 loses two of its zeros; numbers without such zero
        // runs stay as they are, even past the limit.
        Assert.Equal(10000123, NotaFiscalUtil.TratamentoNumeroNotaFiscal(1000000123, 8));
        Assert.Equal(123456789, NotaFiscalUtil.TratamentoNumeroNotaFiscal(123456789, 5));
        Assert.Equal(123, NotaFiscalUtil.TratamentoNumeroNotaFiscal(123, 5));
    }
}
