/*
 * Checks that LGPD.MascaraDados picks a mask from the marker suffix on the header and returns the
 * header without that suffix. A header with no marker leaves both header and value unchanged.
 */
using Syretor.Util;
using Xunit;

namespace Syretor.Util.Tests;

public class LgpdTests
{
    /// <summary>
    /// Edge rows: an unparseable CPF stays as it is, a one-word street keeps two letters, and a
    /// three-digit number becomes four asterisks.
    /// </summary>
    [Theory]
    [InlineData("NomeLGPDN", "Maria Silva Souza", "Nome", "Maria ***** *****")]
    [InlineData("EmailLGPDE", "joao@empresa.com.br", "Email", "j***@*******.com.br")]
    [InlineData("TelefoneLGPDT", "(11) 98765-4321", "Telefone", "(11)******321")]
    [InlineData("CpfLGPDC", "529.982.247-25", "Cpf", "529******25")]
    [InlineData("CpfLGPDC", "não informado", "Cpf", "não informado")]
    [InlineData("RuaLGPDR", "Rua das Flores", "Rua", "Rua *** ******")]
    [InlineData("RuaLGPDR", "Avenida", "Rua", "Av*****")]
    [InlineData("NumeroLGPDU", "123", "Numero", "****")]
    [InlineData("Observacao", "livre", "Observacao", "livre")]
    public void MascaraDados_EscolheAMascaraPeloMarcador(string cabecalho, string valor, string cabecalhoEsperado, string valorEsperado)
    {
        Assert.Equal((valorEsperado, cabecalhoEsperado), LGPD.MascaraDados(cabecalho, valor));
    }
}
