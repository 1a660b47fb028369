/*
 * Tests the Http helpers and AuthenticatorOAuth2 against a local ServidorHttp. Each test checks
 * both what the helper returns and what the server recorded in its Pedidos queue. Every test
 * starts its own server on a free port and disposes it at the end, so recorded requests never mix
 * between tests.
 */
using System.Net;
using RestSharp;
using Syretor.Util;
using Xunit;

namespace Syretor.Util.Tests;

public class HttpTests
{
    [Fact]
    public async Task HttpPost_EnviaCorpoTokenECabecalhos()
    {
        await using var servidor = await ServidorHttp.IniciarAsync(p => (201, "criado"));

        // The target URL is built from the server's bound address, and the call returns the
        // response body paired with its status code.
        var (corpo, status) = await Http.HttpPost(servidor.Url + "/api/itens", "{\"id\":1}", "tk", 5, new() { ["X-Extra"] = "1" });

        Assert.Equal(("criado", HttpStatusCode.Created), (corpo, status));
        var pedido = Assert.Single(servidor.Pedidos);
        Assert.Equal(("POST", "{\"id\":1}", "Bearer tk", "1"), (pedido.Metodo, pedido.Corpo, pedido.Cabecalhos["Authorization"], pedido.Cabecalhos["X-Extra"]));
        Assert.StartsWith("application/json", pedido.Cabecalhos["Content-Type"]);
        // Besides the caller's own headers, the post also carries a fixed X-ClientId value.
        Assert.Equal("YOUR_CLIENT_ID", pedido.Cabecalhos["X-ClientId"]);
    }

    [Fact]
    public async Task HttpGet_RetornaCorpoOuVazioNaFalha()
    {
        // The responder echoes the path with its query string, so the first assertion proves that
        // the second argument was appended to the URL as given.
        await using var servidor = await ServidorHttp.IniciarAsync(p => p.Caminho.StartsWith("/falha") ? (500, "erro") : (200, "ok " + p.Caminho));

        Assert.Equal("ok /api/itens?id=2", await Http.HttpGet(servidor.Url + "/api/itens", "?id=2", "tk"));
        Assert.Equal("Bearer tk", servidor.Pedidos.Single().Cabecalhos["Authorization"]);
        // A 500 response yields an empty string rather than the error body.
        Assert.Equal("", await Http.HttpGet(servidor.Url + "/falha", "", ""));
    }

    [Fact]
    public async Task HttpGet_ComCabecalhosEnviaCabecalhosEJson()
    {
        await using var servidor = await ServidorHttp.IniciarAsync(p => (200, "lido"));

        // This overload sends the second argument as a JSON body even on a GET, together with the
        // given headers.
        Assert.Equal("lido", await Http.HttpGet(servidor.Url + "/api/busca", "{\"filtro\":\"a\"}", new Dictionary<string, string> { ["X-Modulo"] = "7" }));

        var pedido = servidor.Pedidos.Single();
        Assert.Equal(("GET", "{\"filtro\":\"a\"}", "7"), (pedido.Metodo, pedido.Corpo, pedido.Cabecalhos["X-Modulo"]));
        Assert.StartsWith("application/json", pedido.Cabecalhos["Content-Type"]);
    }

    [Fact]
    public async Task AuthenticatorOAuth2_PedeOTokenUmaVezEAssinaOsPedidos()
    {
        // Only /oauth/token answers with expires_in 3600; any other /oauth/ path gets 0, which
        // makes its token expire at once.
        await using var servidor = await ServidorHttp.IniciarAsync(p => p.Caminho.StartsWith("/oauth/")
            ? (200, "{\"access_token\":\"abc123\",\"token_type\":\"Bearer\",\"expires_in\":" + (p.Caminho == "/oauth/token" ? 3600 : 0) + "}")
            : (200, "ok"));
        var cliente = new RestClient(new RestClientOptions(servidor.Url)
        {
            Authenticator = new AuthenticatorOAuth2(servidor.Url, "/oauth/token", "cliente", "segredo")
        });

        await cliente.GetAsync(new RestRequest("/api/a"));
        await cliente.GetAsync(new RestRequest("/api/b"));

        var pedidos = servidor.Pedidos.ToList();
        // Two calls produce only one token request, so the token is fetched once and reused while
        // it is still valid.
        Assert.Equal(["/oauth/token", "/api/a", "/api/b"], pedidos.Select(p => p.Caminho));
        Assert.Equal("client_id=cliente&client_secret=segredo&grant_type=client_credentials", pedidos[0].Corpo);
        Assert.All(pedidos.Skip(1), p => Assert.Equal("Bearer abc123", p.Cabecalhos["Authorization"]));

        // Um token já vencido é pedido de novo.
        var expirado = new RestClient(new RestClientOptions(servidor.Url) { Authenticator = new AuthenticatorOAuth2(servidor.Url, "/oauth/expirado", "cliente", "segredo") });
        await expirado.GetAsync(new RestRequest("/api/c"));
        await expirado.GetAsync(new RestRequest("/api/d"));
        // Skip(3) drops the first client's three requests; with expires_in 0 the token route is
        // hit again before each call.
        Assert.Equal(["/oauth/expirado", "/api/c", "/oauth/expirado", "/api/d"], servidor.Pedidos.Skip(3).Select(p => p.Caminho));
    }
}
