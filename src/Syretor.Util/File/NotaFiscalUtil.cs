/*
 * Helpers for Brazilian electronic invoice (NF-e) XML. They turn raw bytes or strings into an NFe
 * object, a DataSet or an XmlDocument, read cancellation and return flags and vehicle chassis
 * numbers from a parsed invoice, and slice fields out of the 44-digit access key. Every path that
 * hands XML to DataSet or XmlDocument first runs it through EscapaEComercial, so a bare ampersand
 * in free text does not abort parsing. The public chassis lookups share one fallback chain in
 * GetChassiProdutoByIndex, which relies on the text parsers ContemChassi, GetChassiFromInfAdProd
 * and GetChassiFromxProd. The class keeps no state besides the compiled regex.
 */
using NFe.Classes;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using Syretor.Util.Modelos;
using System.Data;
using System.Text.RegularExpressions;

namespace Syretor.Util
{
    public class NotaFiscalUtil
    {
        /// <summary>
        /// "&amp;" que não inicia uma referência de entidade do XML.
        /// </summary>
        private static readonly Regex RegexEComercialSolto = new("&(?!(?:amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", RegexOptions.Compiled);

        /// <summary>
        /// Any exception raised while parsing or reading the NFe property is swallowed, so null
        /// means "not readable" and callers must check for it.
        /// </summary>
        public static NFe.Classes.NFe DeserializeNotaFiscal(string xml)
        {
            try
            {
                return Danfe.Deserialize(xml).NFe;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The bytes are decoded as UTF-8 without removing a leading byte order mark, unlike
        /// GetXmlDanfeByArrayByte; any failure yields null.
        /// </summary>
        public static NFe.Classes.NFe DeserializeNotaFiscal(byte[] danfeByte)
        {
            try
            {
                return Danfe.Deserialize(System.Text.Encoding.UTF8.GetString(danfeByte)).NFe;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// ReadXml with XmlReadMode.Auto infers a schema, so each repeated element becomes a table
        /// named after it, which is how ValidaDanfeCancelamento finds "detEvento". Returns null on
        /// any failure.
        /// </summary>
        public static DataSet GetDataSetRegraAntiga(string xml)
        {
            try
            {
                xml = EscapaEComercial(xml);
                DataSet ds = new DataSet();
                System.IO.StringReader stream = new System.IO.StringReader(xml);
                ds.ReadXml(stream, XmlReadMode.Auto);
                return ds;
            }
            catch
            {
                return null;
            }
        }

        public static DataSet GetDataSetRegraAntiga(byte[] danfeByte)
        {
            try
            {
                string auxStr = EscapaEComercial(System.Text.Encoding.UTF8.GetString(danfeByte));
                DataSet ds = new DataSet();
                System.IO.StringReader stream = new System.IO.StringReader(auxStr);
                ds.ReadXml(stream, XmlReadMode.Auto);
                return ds;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Escaping runs before the blank check and passes null through unchanged, so null, empty
        /// or whitespace input returns null instead of throwing; malformed XML still throws from
        /// LoadXml.
        /// </summary>
        public static System.Xml.XmlDocument RetornaDocumentoXML(byte[] danfeByte)
        {
            var auxXML = System.Text.Encoding.UTF8.GetString(danfeByte);
            auxXML = EscapaEComercial(auxXML);
            System.Xml.XmlDocument auxDocument = new System.Xml.XmlDocument();
            if (string.IsNullOrWhiteSpace(auxXML)) return null;
            auxDocument.LoadXml(auxXML);
            return auxDocument;
        }

        public static System.Xml.XmlDocument RetornaDocumentoXML(string xml)
        {
            xml = EscapaEComercial(xml);
            System.Xml.XmlDocument auxDocument = new System.Xml.XmlDocument();
            if (string.IsNullOrWhiteSpace(xml)) return null;
            auxDocument.LoadXml(xml);
            return auxDocument;
        }

        /// <summary>
        /// The parsed document is re-serialised from OuterXml and encoded with Encoding.Default,
        /// not the UTF8 encoding the readers in this class use to decode.
        /// </summary>
        public static byte[] RetornaByteDocumentoXML(string xml)
        {
            xml = EscapaEComercial(xml);
            System.Xml.XmlDocument auxDocument = new System.Xml.XmlDocument();
            if (string.IsNullOrWhiteSpace(xml)) return null;
            auxDocument.LoadXml(xml);
            return System.Text.Encoding.Default.GetBytes(auxDocument.OuterXml);
        }

        /// <summary>
        /// Escapa o "&amp;" solto do texto, mantendo as referências de entidade já escapadas.
        /// </summary>
        private static string EscapaEComercial(string xml)
        {
            // Null in gives null out, which the callers' blank checks rely on.
            return xml == null ? null : RegexEComercialSolto.Replace(xml, "&amp;");
        }

        /// <summary>
        /// Looks only at the first row of the "detEvento" table and returns false when the DataSet,
        /// the table or any row is absent. Otherwise it returns true when descEvento, trimmed,
        /// equals "Cancelamento" in any letter case.
        /// </summary>
        public static bool ValidaDanfeCancelamento(DataSet ds)
        {
            DataRow dr = ds?.Tables["detEvento"]?.Rows?.Cast<DataRow>()?.FirstOrDefault();
            if (dr == null)
                return false;

            return string.Equals(
                dr["descEvento"]?.ToString()?.Trim(),
                "Cancelamento",
                StringComparison.OrdinalIgnoreCase
            );
        }

        /// <summary>
        /// True when the invoice references at least one other NF-e by a non-blank key, or when its
        /// purpose is marked as a return; a missing ide section gives false.
        /// </summary>
        public static bool ValidaDanfeDevolucao(NFe.Classes.NFe danfe)
        {
            if (danfe?.infNFe?.ide == null)
                return false;

            var ide = danfe.infNFe.ide;

            return (ide.NFref?.Any(r => !string.IsNullOrWhiteSpace(r?.refNFe)) == true)
                   || ide.finNFe == FinalidadeNFe.fnDevolucao;
        }

        /// <summary>
        /// Returns the first item's chassis, or an empty string when there is no item or none is
        /// found.
        /// </summary>
        public static string GetChassiProduto(NFe.Classes.NFe danfe)
        {
            return GetChassiProdutoByIndex(danfe, 0);
        }

        /// <summary>
        /// Items without a chassis are skipped, so the list can be shorter than det and its
        /// positions do not line up with item indexes.
        /// </summary>
        public static List<string> GetChassisProdutos(NFe.Classes.NFe danfe)
        {
            var detalhes = danfe?.infNFe?.det;
            if (detalhes == null || detalhes.Count == 0)
                return new List<string>();

            var chassis = new List<string>(detalhes.Count);
            for (var i = 0; i < detalhes.Count; i++)
            {
                var chassi = GetChassiProdutoByIndex(danfe, i);
                if (!string.IsNullOrWhiteSpace(chassi))
                    chassis.Add(chassi);
            }

            return chassis;
        }

        /// <summary>
        /// Returns an empty string for a negative or out-of-range index or an item without prod,
        /// and otherwise the first non-blank source from the chain below, passed through
        /// RemoveCaracteresVazios.
        /// </summary>
        private static string GetChassiProdutoByIndex(NFe.Classes.NFe danfe, int index)
        {
            if (index < 0)
                return string.Empty;

            var item = danfe?.infNFe?.det?.ElementAtOrDefault(index);
            if (item?.prod == null)
                return string.Empty;

            // Only the first specific-product entry is examined, and only when it is a veicProd.
            var veicProd = item.prod.ProdutoEspecifico?.FirstOrDefault()
                as NFe.Classes.Informacoes.Detalhe.ProdEspecifico.veicProd;

            var cProd = item.prod.cProd;
            var xProd = item.prod.xProd;
            var chassiInfAdProd = GetChassiFromInfAdProd(item.infAdProd);

            // Priority: the structured veicProd.chassi, then a 17-character chassis from
            // infAdProd, then cProd when xProd carries no chassis marker, and finally whatever
            // GetChassiFromxProd extracts from xProd.
            var chassi =
                !string.IsNullOrWhiteSpace(veicProd?.chassi) ? veicProd.chassi :
                !string.IsNullOrWhiteSpace(chassiInfAdProd) ? chassiInfAdProd :
                !ContemChassi(xProd) && !string.IsNullOrWhiteSpace(cProd) ? cProd :
                GetChassiFromxProd(xProd);

            if (!string.IsNullOrWhiteSpace(chassi))
                return chassi.RemoveCaracteresVazios();
            return string.Empty;
        }

        /// <summary>
        /// A value counts as carrying a chassis when it contains "CHASSI" or "CH:" in any letter
        /// case.
        /// </summary>
        internal static bool ContemChassi(string valor)
        {
            return !string.IsNullOrWhiteSpace(valor) &&
                (valor.Contains("CHASSI", StringComparison.OrdinalIgnoreCase) || valor.Contains("CH:", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Accepts the parsed value only when it is exactly 17 characters, so the whole-text
        /// fallbacks of GetChassiFromxProd are rejected here unless they happen to have that
        /// length.
        /// </summary>
        internal static string GetChassiFromInfAdProd(string valor)
        {
            if (!ContemChassi(valor)) return string.Empty;
            var retorno = GetChassiFromxProd(valor);
            if (retorno.Length != 17) return string.Empty;

            else return retorno;
        }

        /// <summary>
        /// Searches an uppercased copy with spaces removed. For example "Moto chassi: ABCDEFGHJ
        /// 12345678 azul" normalises to "MOTOCHASSI:ABCDEFGHJ12345678AZUL", skips the optional
        /// colon and returns "ABCDEFGHJ12345678".
        /// </summary>
        internal static string GetChassiFromxProd(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor))
                return string.Empty;

            var normalizado = valor.ToUpperInvariant().Replace(" ", "");

            var idxChassi = normalizado.IndexOf("CHASSI", StringComparison.Ordinal);
            if (idxChassi >= 0)
            {
                var inicioChassi = idxChassi + "CHASSI".Length;
                if (normalizado.Length > inicioChassi && normalizado[inicioChassi] == ':')
                    inicioChassi++;

                // When fewer than 17 characters follow the marker, the search falls through to the
                // "CH:" marker and then to the fallbacks.
                if (normalizado.Length >= inicioChassi + 17)
                    return normalizado.Substring(inicioChassi, 17).Trim();
            }

            var idxCh = normalizado.IndexOf("CH:", StringComparison.Ordinal);
            if (idxCh >= 0)
            {
                var inicioChassi = idxCh + "CH:".Length;

                if (normalizado.Length >= inicioChassi + 17)
                    return normalizado.Substring(inicioChassi, 17).Trim();
            }
            // The fallbacks work on the original text, not the normalised one: under 25 characters
            // the whole trimmed value is returned, otherwise the 17 characters starting at offset
            // 8.
            if (valor.Length < 25) return valor.Trim();

            return valor.Substring(8, 17).Trim();
        }

        /// <summary>
        /// Shrinks a number that has too many digits by deleting zeros that sit inside runs of
        /// three or more, one per pass. For example 1000005 with a limit of 5 becomes 100005 and
        /// then 10005.
        /// </summary>
        public static long TratamentoNumeroNotaFiscal(long notaFiscal, int qtdLimitCaracteres)
        {
            var auxNotaFiscal = notaFiscal.ToString();

            if (auxNotaFiscal.Length <= qtdLimitCaracteres)
                return notaFiscal;

            bool isConverted = true;
            while (auxNotaFiscal.Length > qtdLimitCaracteres && isConverted)
            {
                isConverted = false;
                string newAuxNotaFiscal = string.Empty;

                for (int i = 0; i < auxNotaFiscal.Length; i++)
                {
                    // The first digit can never be removed because charAnterior starts as the
                    // integer 0, not '0', and the last cannot because its next character is '\0'.
                    int charAnterior = i > 0 ? auxNotaFiscal[i - 1] : 0;
                    char charAtual = auxNotaFiscal[i];
                    char charProximo = (i + 1) < auxNotaFiscal.Length ? auxNotaFiscal[i + 1] : '\0';

                    newAuxNotaFiscal = string.Empty;

                    if (charAnterior == '0' && charAtual == '0' && charProximo == '0')
                    {
                        for (int j = 0; j < auxNotaFiscal.Length; j++)
                        {
                            if (j != i)
                                newAuxNotaFiscal += auxNotaFiscal[j];
                        }
                        break;
                    }
                    else
                        newAuxNotaFiscal = auxNotaFiscal;
                }

                // A pass that removes nothing ends the loop, so the result can still exceed
                // qtdLimitCaracteres when no run of three zeros remains.
                if (auxNotaFiscal != newAuxNotaFiscal)
                    isConverted = true;
                auxNotaFiscal = newAuxNotaFiscal;
            }

            return Convert.ToInt64(auxNotaFiscal);
        }

        /// <summary>
        /// UTF8.GetString keeps a byte order mark as a leading U+FEFF character, so it is stripped
        /// to make the string start with the XML itself.
        /// </summary>
        public static string GetXmlDanfeByArrayByte(byte[] arraybytes)
        {
            string xml = System.Text.Encoding.UTF8.GetString(arraybytes);
            string byteOrderMarkUtf8 = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetPreamble());
            if (xml.StartsWith(byteOrderMarkUtf8, StringComparison.Ordinal))
            {
                xml = xml.Remove(0, byteOrderMarkUtf8.Length);
            }
            return xml;
        }

        public static string GetChaveNFe(NFe.Classes.NFe danfe)
        {
            // The infNFe Id is "NFe" followed by the access key, so removing the prefix leaves the
            // 44-digit key.
            return danfe.infNFe.Id.Replace("NFe", "");
        }

        /// <summary>
        /// In the 44-digit key, positions 0-1 hold the state code, 2-5 the year and month, 6-19 the
        /// issuer CNPJ, 22-24 the series and 25-33 the invoice number. Keys of any other length
        /// yield an empty string or zero.
        /// </summary>
        public static string ExtraiCnpjNotaFiscalDaChave(string chave)
        {
            if (string.IsNullOrWhiteSpace(chave) || chave.Length != 44) return string.Empty;

            return chave.Substring(6, 14);
        }

        public static long ExtraiNumeroNotaFiscalDaChave(string chave)
        {
            if (string.IsNullOrWhiteSpace(chave) || chave.Length != 44) return 0;

            return Convert.ToInt64(chave.Substring(25, 9));
        }

        public static long ExtraiSerieNotaFiscalDaChave(string chave)
        {
            if (string.IsNullOrWhiteSpace(chave) || chave.Length != 44) return 0;

            return Convert.ToInt64(chave.Substring(22, 3));
        }

        public static DateTime? ExtraiDataEmissaNotaFiscalDaChave(string chave)
        {
            if (string.IsNullOrWhiteSpace(chave) || chave.Length != 44) return null;

            var auxano = chave.Substring(2, 2);
            var auxmes = chave.Substring(4, 2);

            // The key stores only a two-digit year and a month, so the result is the first day of
            // that month in 20YY; non-numeric digits make Convert throw.
            return new DateTime(2000 + Convert.ToInt32(auxano), Convert.ToInt32(auxmes), 1);
        }
    }
}
