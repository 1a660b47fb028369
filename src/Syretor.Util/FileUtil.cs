/*
 * Converts uploaded files to byte arrays and packs several in-memory files into a single zip
 * returned as a response model. GenerateZip writes each entry into a memory-backed archive and
 * hands the finished bytes to MapZip, which fills the model's content, MIME type, name and
 * extension.
 */
using Syretor.Util.Kit;
using Syretor.Util.Model;
using Microsoft.AspNetCore.Http;
using System.IO;
using System.IO.Compression;

namespace Syretor.Util;

public class FileUtil
{
    public static async Task<byte[]?> ConvertIFormFileToArray(IFormFile? file)
    {
        // Returns null both for a missing upload and for a zero-length one.
        if (file != null && file.Length > 0)
        {
            using (var memoryStream = new MemoryStream())
            {
                await file.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }
        return null;
    }

    public static async Task<ArquivoResponseModelView?> GenerateZip(List<ArquivoZipModelView> listFile, string zipTitle)
    {
        using (var memoryStream = new MemoryStream()) 
        {
            // leaveOpen is true so the stream stays usable after the archive is disposed; the
            // archive must close before ToArray so the zip's central directory is written.
            using (var zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                foreach (var file in listFile)
                {
                    var zipEntry = zipArchive.CreateEntry(file.FileName ?? "");

                    using (var entryStream = new MemoryStream(file.ByteFile))
                    using (var zipEntryStream = zipEntry.Open())
                    {
                        await entryStream.CopyToAsync(zipEntryStream);
                    }
                }
            }

            // The name gets a timestamp suffix from SystemTime.Now but no extension, which travels
            // separately in Extensao.
            return MapZip(memoryStream.ToArray(), $"{zipTitle}_{string.Format("{0:yyyy_MM_dd_hh_mm_ss}", SystemTime.Now)}");
        }
    }

    private static ArquivoResponseModelView MapZip(byte[] fileBytes, string nmArquivo)
    {
        return new ArquivoResponseModelView()
        {
            ValorArquivo = fileBytes,
            MymeType = "application/zip",
            DescricaoArquivo = nmArquivo,
            Extensao = "zip"
        };
    }
    public class ArquivoResponseModelView
    {
        public long IdArquivo { get; set; }
        public byte[] ValorArquivo { get; set; }
        public string MymeType { get; set; }
        public string DescricaoArquivo { get; set; }
        public string Extensao { get; set; }
        public string? Chave { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
