/*
 * Runs every IMonitor call against a server on the fixed address the monitor is configured to use,
 * then checks the route and JSON body of each recorded post. A second test checks that the async
 * status update returns its error text when nothing listens on that address.
 */
using Syretor.Util;
using Xunit;

namespace Syretor.Util.Tests;

public class MonitorTests
{
    // Onde Syretor.MON.Biblioteca.Config.xml aponta o Dominio.
    private const string UrlMonitor = "http://127.0.0.1:18321";

    [Fact]
    public async Task CadaChamada_PostaOSeuJsonNaSuaRota()
    {
        IMonitor monitor = new Monitor();
        await using var servidor = await ServidorHttp.IniciarAsync(p => (200, ""), UrlMonitor);

        monitor.Post("api/teste", new { a = 1 });
        await monitor.PostAsync("api/teste-async", new { b = "x" });
        monitor.AtualizarAlertas();
        monitor.AddErro(2, new string('e', 400), "log", "ana", 9, "<b>");
        monitor.UpdateStatusServico("servico-a");
        Assert.Equal("", await monitor.UpdateStatusServicoAsync("servico-b"));
        monitor.AtualizaStatusPortal(3, true);
        monitor.AtualizaUsuariosPortal(3, 10);
        monitor.AtualizaEmplacamento(4, new DateTime(2024, 5, 20), 1, 2, 3);

        Assert.Equal(
        [
            "/api/teste {\"a\":1}",
            "/api/teste-async {\"b\":\"x\"}",
            "/api/Monitor/Alertas null",
            $"/api/Monitor/Erros {{\"id\":2,\"mensagem\":\"{new string('e', 300)}\",\"log\":\"log\",\"idUsuario\":\"ana\",\"idExterno\":9,\"html\":\"\\u003Cb\\u003E\"}}",
            "/api/Monitor/Servicos {\"chave\":\"servico-a\"}",
            "/api/Monitor/Servicos {\"chave\":\"servico-b\"}",
            "/api/Monitor/Portais {\"id\":3,\"online\":true}",
            "/api/Monitor/Usuarios {\"id\":3,\"usuarios\":10}",
            "/api/Monitor/Emplacamentos {\"id\":4,\"dataUltimaConsulta\":\"2024-05-20T00:00:00\",\"quantidadeDia\":1,\"quantidadeMes\":2,\"quantidadeAno\":3}"
        ], servidor.Pedidos.Select(p => $"{p.Caminho} {p.Corpo}"));
        Assert.All(servidor.Pedidos, p => Assert.Equal("POST", p.Metodo));
    }

    [Fact]
    public async Task UpdateStatusServicoAsync_SemServidorRetornaOErro()
    {
        // No server is started here, so the request to the fixed address fails and the error text
        // comes back. xUnit runs tests of one class one after another, so the other test's server
        // is already disposed.
        var erro = await new Monitor().UpdateStatusServicoAsync("servico-c");

        Assert.StartsWith("Erro atualizando status do serviço servico-c:", erro);
    }
}
