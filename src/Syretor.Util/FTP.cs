/*
 * Wraps single FluentFTP operations (delete, download, list, upload, existence check and directory
 * creation) in one retry pattern. Each attempt opens a fresh AsyncFtpClient, connects, performs
 * one operation and disconnects, and the using block disposes the client even when the attempt
 * throws. Any exception counts as a failed attempt. The loop retries at once with no delay and
 * rethrows the sixth failure, so an operation is tried at most six times. Remote paths are built
 * by joining a folder and a file name with '/'.
 */
using FluentFTP;

namespace Syretor.Util;

public class FTP
{
    public static async Task DeleteFileDirectoryAsync(string caminho, string host, string user, string password, string arquivo)
    {


        // Counts failed attempts; on the sixth failure the catch rethrows the original exception
        // with its stack trace intact.
        int iTentativa = 0;

        while (true)
        {
            try
            {
                using (var ftp = new AsyncFtpClient(host, user, password))
                {
                    await ftp.Connect();
                    // The remote path is caminho and arquivo joined with '/', so a trailing slash
                    // on caminho yields a double slash in the path.
                    await ftp.DeleteFile($"{caminho}/{arquivo}");
                    await ftp.Disconnect();
                    // break leaves the retry loop only after every step has succeeded, and the
                    // client is disposed as the using block is exited.
                    break;
                }
            }
            catch (Exception e)
            {
                iTentativa += 1;
                if (iTentativa >= 6)
                {
                    throw;
                }
            }
        }

    }

    public static async Task DownloadFileAsync(string host, string user, string password,
        string nomeArquivo, string caminhoFtp, string caminhoDownload)
    {
        int iTentativa = 0;

        while (true)
        {
            try
            {
                using (var ftp = new AsyncFtpClient(host, user, password))
                {
                    await ftp.Connect();
                    // The local target is built with Path.Combine and the remote source with '/',
                    // because local and FTP paths follow different separators.
                    await ftp.DownloadFile(Path.Combine(caminhoDownload, nomeArquivo), $"{caminhoFtp}/{nomeArquivo}");
                    await ftp.Disconnect();
                    break;
                }
            }
            catch (Exception e)
            {
                iTentativa += 1;
                if (iTentativa >= 6)
                {
                    throw;
                }
            }
        }

    }

    /// <summary>
    /// Returns the whole remote file as a byte array; caminhoFtpCompleto is the full remote file
    /// path, not a folder.
    /// </summary>
    public static async Task<byte[]> DownloadAsync(string host, string user, string password, string caminhoFtpCompleto)
    {
        int iTentativa = 0;
        while (true)
        {
            try
            {
                using (var ftp = new AsyncFtpClient(host, user, password))
                {
                    // PASVEX is set only here; the other methods keep the client's default data
                    // connection type.
                    ftp.Config.DataConnectionType = FtpDataConnectionType.PASVEX;
                    await ftp.Connect();

                    // Cria um stream de memória para armazenar o arquivo baixado
                    var memoryStream = new MemoryStream();
                    // The stream is created anew on each attempt, so bytes from a failed partial
                    // download never reach a later attempt's result.
                    await ftp.DownloadStream(memoryStream, caminhoFtpCompleto);

                    await ftp.Disconnect();

                    // Converte o stream de memória em um array de bytes
                    var bytes = memoryStream.ToArray();
                    await memoryStream.DisposeAsync();
                    return bytes;
                }

            }
            catch (Exception e)
            {
                iTentativa += 1;
                if (iTentativa >= 6)
                {
                    throw;
                }
            }
        }
    }

    public static async Task<FtpListItem[]> ReturnContentFolder(string host, string user, string password, string folder)
    {
        int iTentativa = 0;
        while (true)
        {
            try
            {
                using (var ftp = new AsyncFtpClient(host, user, password))
                {
                    await ftp.Connect();

                    // The folder is made absolute with a leading '/', and the listing is taken for
                    // that path without changing the working directory.
                    var dadosDiretorio = await ftp.GetListing("/" + folder);

                    await ftp.Disconnect();

                    return dadosDiretorio;
                }

            }
            catch (Exception e)
            {
                iTentativa += 1;
                if (iTentativa >= 6)
                {
                    throw;
                }
            }
        }

    }

    public static async Task<FtpListItem[]> ReturnContentInitialFolder(string host, string user, string password, string folder)
    {
        int iTentativa = 0;
        while (true)
        {
            try
            {
                using (var ftp = new AsyncFtpClient(host, user, password))
                {
                    await ftp.Connect();

                    // Unlike ReturnContentFolder, this changes the working directory first and
                    // then lists it; the change lasts only for this connection.
                    await ftp.SetWorkingDirectory("/" + folder);
                    var nomesArquivosPasta = await ftp.GetListing();

                    await ftp.Disconnect();
                    return nomesArquivosPasta;
                }
            }
            catch (Exception e)
            {
                iTentativa += 1;
                if (iTentativa >= 6)
                {
                    throw;
                }
            }
        }

    }

    /// <summary>
    /// Reads the local file diretorioArquivoLocal combined with nomeArquivo and stores it under the
    /// same name inside caminhoUpload.
    /// </summary>
    public static async Task UploadFileAsync(string host, string user, string password, string diretorioArquivoLocal, string caminhoUpload, string nomeArquivo)
    {
        int iTentativa = 0;

        while (true)
        {
            try
            {
                using (var ftp = new AsyncFtpClient(host, user, password))
                {
                    await ftp.Connect();

                    await ftp.UploadFile(Path.Combine(diretorioArquivoLocal, nomeArquivo), $"{caminhoUpload}/{nomeArquivo}");

                    await ftp.Disconnect();
                    break;
                }
            }
            catch (Exception e)
            {
                iTentativa += 1;
                if (iTentativa >= 6)
                {
                    throw;
                }
            }
        }

    }

    public static async Task<bool> DirectoryExistAsync(string host, string user, string password, string diretorio)
    {
        int iTentativa = 0;
        while (true)
        {
            try
            {
                using (var ftp = new AsyncFtpClient(host, user, password))
                {
                    await ftp.Connect();

                    // Both branches disconnect before returning. A connection or listing error
                    // goes to the retry path instead of returning false.
                    if (!await ftp.DirectoryExists(diretorio))
                    {
                        await ftp.Disconnect();
                        return false;
                    }

                    await ftp.Disconnect();
                    return true;
                }
            }
            catch (Exception e)
            {
                iTentativa += 1;
                if (iTentativa >= 6)
                {
                    throw;
                }
            }
        }

    }

    public static async Task CreateDirectoryAsync(string host, string user, string password, string nomeDiretorio)
    {
        int iTentativa = 0;
        while (true)
        {
            try
            {
                // A default CancellationToken can never be cancelled, so these calls behave as if
                // no token were passed.
                var token = new CancellationToken();
                using (var ftp = new AsyncFtpClient(host, user, password))
                {
                    await ftp.Connect(token);
                    // Passing true makes CreateDirectory also create any missing parent
                    // directories along the path.
                    await ftp.CreateDirectory(nomeDiretorio, true, token);
                    await ftp.Disconnect();
                }
                break;
            }
            catch (Exception e)
            {
                iTentativa += 1;
                if (iTentativa >= 6)
                {
                    throw;
                }
            }
        }

    }

    public static async Task UploadFileBytesAsync(string host, string user, string password,
        string caminhoUpload, string nomeArquivo, byte[] arquivo)
    {
        int iTentativa = 0;

        while (true)
        {
            try
            {
                using (var ftp = new AsyncFtpClient(host, user, password))
                {
                    await ftp.Connect();

                    // The byte array becomes the whole remote file at caminhoUpload joined to
                    // nomeArquivo with '/', and nothing is written locally.
                    await ftp.UploadBytes(arquivo, $"{caminhoUpload}/{nomeArquivo}");

                    await ftp.Disconnect();
                    break;
                }
            }
            catch (Exception e)
            {
                iTentativa += 1;
                if (iTentativa >= 6)
                {
                    throw;
                }
            }
        }

    }
}
