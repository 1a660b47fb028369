/*
 * xUnit checks of the CNPJ helper. They cover check-digit validation, including alphanumeric
 * CNPJs, zero-padding normalization, formatting and root extraction. They also cover CPF-or-CNPJ
 * formatting chosen by length and an instance built from a CNPJ with a short root.
 */
using Syretor.Util;
using Xunit;

namespace Syretor.Util.Tests;

public class CnpjTests
{
    [Fact]
    public void IsValid_AceitaDigitoCorretoERecusaErrado()
    {
        Assert.True(CNPJ.IsValid("11.222.333/0001-81"));
        Assert.False(CNPJ.IsValid("11.222.333/0001-82"));
    }

    [Fact]
    public void IsValid_CnpjAlfanumericoETamanhosInvalidos()
    {
        Assert.True(CNPJ.IsValid("12.ABC.345/01DE-35"));
        Assert.False(CNPJ.IsValid("12.ABC.345/01DE-36"));
        // Letters are accepted elsewhere, but a letter in a check-digit position fails.
        Assert.False(CNPJ.IsValid("12.ABC.345/01DE-3A"));
        // An all-zero CNPJ is rejected, and so is a 15-character input.
        Assert.False(CNPJ.IsValid("00000000000000"));
        Assert.False(CNPJ.IsValid("112223330001811"));
    }

    [Fact]
    public void Normalize_Format_Raiz_PreenchemZerosAEsquerda()
    {
        Assert.Equal("00000000001234", CNPJ.Normalize("1234"));
        Assert.Equal("12ABC34501DE35", CNPJ.Normalize("12.abc.345/01de-35"));
        Assert.Equal("11.222.333/0001-81", CNPJ.Format("11222333000181"));
        // Format gives an empty string for text that is not a full CNPJ. GetRaiz pads digits
        // first, so 1000181 becomes 00000001000181 with root 00000001.
        Assert.Equal("", CNPJ.Format("12.ABC"));
        Assert.Equal("11222333", CNPJ.GetRaiz("11.222.333/0001-81"));
        Assert.Equal("00000001", CNPJ.GetRaiz("1000181"));
        Assert.Equal("", CNPJ.GetRaiz("12ABC"));
    }

    [Fact]
    public void FormatCpfCnpj_PorTamanho()
    {
        Assert.Equal("529.982.247-25", CNPJ.FormatCpfCnpj("52998224725"));
        Assert.Equal("11.222.333/0001-81", CNPJ.FormatCpfCnpj("11222333000181"));
        Assert.Equal("", CNPJ.FormatCpfCnpj("123"));
    }

    [Fact]
    public void Instancia_ValidaEFormataOCnpjRecebido()
    {
        // The root here has seven digits, so the formatted result gains a leading zero.
        var cnpj = new CNPJ("7.633.612/0001-60");
        Assert.True(cnpj.IsCNPJ());
        Assert.Equal("07.633.612/0001-60", cnpj.RetornaCNPJFormatado());
    }
}
