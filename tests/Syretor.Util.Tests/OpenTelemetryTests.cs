/*
 * Checks that AddSyretorOpenTelemetry exports traces and metrics from a running web app to the
 * telemetry address set in the tests' configuration, where a ServidorHttp captures them. A second
 * test checks that the call registers nothing under the TESTE environment. The export test sends
 * one request carrying module, device and token data, then reads the tags and metric batches that
 * the exporters posted.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Syretor.Util;
using Xunit;

namespace Syretor.Util.Tests;

public class OpenTelemetryTests
{
    // Onde Parameters:Telemetry:Url do appsettings.json dos testes aponta.
    private const string UrlTelemetria = "http://127.0.0.1:18322";

    [Fact]
    public async Task AddSyretorOpenTelemetry_ExportaTracosEMetricasDoServico()
    {
        await using var telemetria = await ServidorHttp.IniciarAsync(p => (200, ""), UrlTelemetria);
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the app take any free port; app.Urls holds the bound address after
        // StartAsync.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddSyretorOpenTelemetry("1.0.0");
        var app = builder.Build();
        app.MapGet("/api/ola", () => "ola");
        await app.StartAsync();

        // This unsigned token carries only the id_pessoa claim, which is enough for its value to
        // appear as a tag.
        var jwt = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: [new Claim("id_pessoa", "77")]));
        using (var cliente = new HttpClient())
        {
            var pedido = new HttpRequestMessage(HttpMethod.Get, app.Urls.First() + "/api/ola?token=segredo&pagina=2");
            pedido.Headers.Add("id_modulo", "5");
            pedido.Headers.Add("device-info", "android 14");
            pedido.Headers.Add("Authorization", "Bearer " + jwt);
            (await cliente.SendAsync(pedido)).EnsureSuccessStatusCode();
        }
        // Stopping and disposing the app before reading lets the exporters post their pending
        // batches.
        await app.StopAsync();
        await app.DisposeAsync();

        var tracos = Itens(telemetria, "/api/Telemetry/Trace/Batch");
        var tags = tracos.Select(t => t.GetProperty("tags")).Single(t => t.TryGetProperty("custom.http_request.query_string", out _));
        // The token query value is replaced by a URL-encoded [REDACTED], while other parameters
        // stay as sent.
        Assert.Equal("?token=%5BREDACTED%5D&pagina=2", tags.GetProperty("custom.http_request.query_string").GetString());
        Assert.Equal("5", tags.GetProperty("custom.http_request.id_modulo").GetString());
        Assert.Equal("android 14", tags.GetProperty("custom.http_request.device_info").GetString());
        Assert.Equal("77", tags.GetProperty("custom.http_request.id_pessoa").GetString());

        var metricas = Itens(telemetria, "/api/Telemetry/Metric/Batch");
        // No .NET 9 ou mais novo a instrumentação de runtime lê o medidor System.Runtime do próprio runtime.
        Assert.Contains(metricas, m => m.GetProperty("meterName").GetString() == "System.Runtime" && m.GetProperty("points").GetArrayLength() > 0);
    }

    /// <summary>
    /// Flattens the items arrays of every POST the server received on the given route, across all
    /// batches.
    /// </summary>
    private static List<JsonElement> Itens(ServidorHttp telemetria, string rota) =>
        telemetria.Pedidos.Where(p => p.Metodo == "POST" && p.Caminho == rota)
            .SelectMany(p => JsonDocument.Parse(p.Corpo).RootElement.GetProperty("items").EnumerateArray()).ToList();

    [Fact]
    public void AddSyretorOpenTelemetry_SemUrlNaoRegistraNada()
    {
        var servicos = new ServiceCollection();
        try
        {
            Comum.SetEnvironment("TESTE");
            servicos.AddSyretorOpenTelemetry();
        }
        finally
        {
            // Resetting in finally runs even when the registration throws.
            Comum.SetEnvironment();
        }
        Assert.Empty(servicos);
    }
}
