/*
 * Carries a file's name, a type label and its raw bytes as one mutable object with a parameterless
 * constructor.
 */
namespace Syretor.Util.Model
{
    public class ArquivoZipModelView
    {
        public string FileName { get; set; }
        public string FileType { get; set; }
        public byte[] ByteFile { get; set; }

        public ArquivoZipModelView()
        { }
    }
}
