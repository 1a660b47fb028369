/*
 * Runs a local Kestrel server that records every request and answers through a function supplied
 * by the test. Only IniciarAsync creates one, and it starts the app before returning, so Url and
 * the request queue are ready when the test gets the instance. Disposing it stops the app.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Syretor.Util.Tests;

/// Servidor HTTP local (Kestrel em 127.0.0.1) que guarda cada pedido recebido e responde pela função dada.
public sealed class ServidorHttp : IAsyncDisposable
{
    public sealed record Pedido(string Metodo, string Caminho, Dictionary<string, string> Cabecalhos, string Corpo);

    private readonly WebApplication _app;

    public ConcurrentQueue<Pedido> Pedidos { get; } = new();

    /// <summary>
    /// Read after start: with port 0 this holds the port that was actually bound.
    /// </summary>
    public string Url => _app.Urls.First();

    private ServidorHttp(string url, Func<Pedido, (int Status, string Corpo)> responder)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        _app = builder.Build();
        _app.Run(async contexto =>
        {
            // Headers are keyed case-insensitively and the path includes the query string; the
            // body is read in full before the responder sees it.
            var pedido = new Pedido(contexto.Request.Method, contexto.Request.Path + contexto.Request.QueryString,
                contexto.Request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString(), StringComparer.OrdinalIgnoreCase),
                await new StreamReader(contexto.Request.Body).ReadToEndAsync());
            // The request is enqueued before the response is written, so it is recorded by the
            // time the client call returns.
            Pedidos.Enqueue(pedido);
            var (status, corpo) = responder(pedido);
            contexto.Response.StatusCode = status;
            await contexto.Response.WriteAsync(corpo);
        });
    }

    public static async Task<ServidorHttp> IniciarAsync(Func<Pedido, (int, string)> responder, string url = "http://127.0.0.1:0")
    {
        var servidor = new ServidorHttp(url, responder);
        await servidor._app.StartAsync();
        return servidor;
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
