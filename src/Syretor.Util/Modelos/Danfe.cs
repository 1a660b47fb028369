using System.Xml.Serialization;

namespace Syretor.Util.Modelos
{
    /// <summary>
    /// NF-e processada (nfeProc): a nota autorizada com o seu protocolo.
    /// </summary>
    [XmlRoot("nfeProc", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class Danfe
    {
        /// <summary>
        /// Nota fiscal contida no documento processado.
        /// </summary>
        public global::NFe.Classes.NFe NFe { get; set; }

        /// <summary>
        /// Converte o xml da NF-e processada no objeto.
        /// </summary>
        /// <param name="xml">Xml do nfeProc.</param>
        /// <returns>Documento processado.</returns>
        public static Danfe Deserialize(string xml)
        {
            using var leitor = new StringReader(xml);
            return (Danfe)new XmlSerializer(typeof(Danfe)).Deserialize(leitor);
        }
    }
}
