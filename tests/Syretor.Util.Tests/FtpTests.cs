/*
 * Runs the FTP helper tests against a real FubarDev FTP server on the loopback address, rooted in
 * a temporary directory. Each operation can therefore be checked both through the helpers and
 * directly on disk. The xUnit class fixture starts the server once before the tests. Afterwards it
 * stops the server, disposes its services and deletes the directory.
 */
using System.Security.Claims;
using FluentFTP.Exceptions;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Syretor.Util;
using Xunit;

namespace Syretor.Util.Tests;

/// Servidor FTP real em 127.0.0.1:21 (as chamadas não recebem porta) sobre uma pasta temporária.
public sealed class ServidorFtp : IAsyncLifetime
{
    /// <summary>
    /// The single account the membership provider accepts.
    /// </summary>
    public const string Host = "127.0.0.1", Usuario = "syretor", Senha = "s3nha";
    /// <summary>
    /// Each fixture gets a fresh temporary directory, which the server uses as its file-system
    /// root.
    /// </summary>
    public string Raiz { get; } = Directory.CreateTempSubdirectory("ftp").FullName;
    private ServiceProvider? _servicos;

    /// <summary>
    /// Authenticates only the fixed user and password, with a name claim. Anything else is an
    /// invalid login.
    /// </summary>
    private sealed class UmUsuario : IMembershipProvider
    {
        public Task<MemberValidationResult> ValidateUserAsync(string username, string password) =>
            Task.FromResult(username == Usuario && password == Senha
                ? new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, username)], "ftp")))
                : new MemberValidationResult(MemberValidationStatus.InvalidLogin));
    }

    public async Task InitializeAsync()
    {
        var servicos = new ServiceCollection()
            .Configure<DotNetFileSystemOptions>(o => o.RootPath = Raiz)
            .Configure<FtpServerOptions>(o => { o.ServerAddress = Host; o.Port = 21; })
            .AddFtpServer(b => b.UseDotNetFileSystem())
            .AddSingleton<IMembershipProvider, UmUsuario>();
        _servicos = servicos.BuildServiceProvider();
        // Starting the host here means every test in the class finds the server already listening.
        await _servicos.GetRequiredService<IFtpServerHost>().StartAsync(CancellationToken.None);
    }

    public async Task DisposeAsync()
    {
        // _servicos is set in InitializeAsync, which xUnit runs before DisposeAsync.
        var servicos = _servicos!;
        await servicos.GetRequiredService<IFtpServerHost>().StopAsync(CancellationToken.None);
        await servicos.DisposeAsync();
        // The root is deleted only after the server has been stopped and its services disposed.
        Directory.Delete(Raiz, true);
    }
}

public class FtpTests(ServidorFtp servidor) : IClassFixture<ServidorFtp>
{
    private const string Host = ServidorFtp.Host, Usuario = ServidorFtp.Usuario, Senha = ServidorFtp.Senha;

    [Fact]
    public async Task Diretorios_CriaEConfere()
    {
        // Nested folders are created in one call. The test then checks both the disk under Raiz
        // and DirectoryExistAsync.
        await FTP.CreateDirectoryAsync(Host, Usuario, Senha, "/pastas/2024");

        Assert.True(Directory.Exists(Path.Combine(servidor.Raiz, "pastas", "2024")));
        Assert.True(await FTP.DirectoryExistAsync(Host, Usuario, Senha, "/pastas/2024"));
        Assert.False(await FTP.DirectoryExistAsync(Host, Usuario, Senha, "/nao-existe"));
    }

    [Fact]
    public async Task Arquivos_EnviaListaBaixaEApaga()
    {
        await FTP.CreateDirectoryAsync(Host, Usuario, Senha, "/docs");
        await FTP.UploadFileBytesAsync(Host, Usuario, Senha, "/docs", "a.txt", "conteudo A"u8.ToArray());
        var local = Directory.CreateTempSubdirectory("local").FullName;
        await File.WriteAllTextAsync(Path.Combine(local, "b.txt"), "conteudo B");
        // UploadFileAsync takes the local folder, the remote folder and the file name as separate
        // arguments.
        await FTP.UploadFileAsync(Host, Usuario, Senha, local, "/docs", "b.txt");

        Assert.Equal("conteudo B", await File.ReadAllTextAsync(Path.Combine(servidor.Raiz, "docs", "b.txt")));
        Assert.Equal("conteudo A"u8.ToArray(), await FTP.DownloadAsync(Host, Usuario, Senha, "/docs/a.txt"));
        // Names are sorted before comparison, so the check does not depend on listing order.
        Assert.Equal(["a.txt", "b.txt"], (await FTP.ReturnContentFolder(Host, Usuario, Senha, "docs")).Select(i => i.Name).Order());
        Assert.Equal(["a.txt", "b.txt"], (await FTP.ReturnContentInitialFolder(Host, Usuario, Senha, "docs")).Select(i => i.Name).Order());

        var destino = Directory.CreateTempSubdirectory("baixados").FullName;
        await FTP.DownloadFileAsync(Host, Usuario, Senha, "a.txt", "/docs", destino);
        Assert.Equal("conteudo A", await File.ReadAllTextAsync(Path.Combine(destino, "a.txt")));

        // DeleteFileDirectoryAsync takes the remote folder before the host and the file name last,
        // unlike the other calls.
        await FTP.DeleteFileDirectoryAsync("/docs", Host, Usuario, Senha, "a.txt");
        Assert.False(File.Exists(Path.Combine(servidor.Raiz, "docs", "a.txt")));
    }

    [Fact]
    public async Task SenhaErrada_LancaDepoisDasTentativas()
    {
        // A wrong password must end in FtpAuthenticationException rather than a false result.
        await Assert.ThrowsAsync<FtpAuthenticationException>(() => FTP.DirectoryExistAsync(Host, Usuario, "errada", "/"));
    }
}
