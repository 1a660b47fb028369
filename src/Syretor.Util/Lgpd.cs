/*
 * Masks personal data before display, choosing the masking rule from a tag embedded in a column
 * header. MascaraDados looks for one of six tags in the header, passes the value to the matching
 * Mascara method and returns the masked value with the tag removed from the header. Each Mascara
 * method returns its input unchanged when it is null or too short to mask, or, for e-mail, blank.
 */
namespace Syretor.Util;

public class LGPD
{
    public static (string, string) MascaraDados(string headerName, string valueLinha)
    {
        // Tags are tested in the order N, E, T, C, R, U and the first one found wins, so the
        // header "EmailLGPDE" yields the masked e-mail and the header "Email". An untagged header
        // returns the value and header unchanged.
        switch (headerName)
        {
            case string s when s.Contains("LGPDN"):
                return (MascaraNome(valueLinha), headerName.Replace("LGPDN", ""));
            case string s when s.Contains("LGPDE"):
                return (MascaraEmail(valueLinha), headerName.Replace("LGPDE", ""));
            case string s when s.Contains("LGPDT"):
                return (MascaraTelefone(valueLinha), headerName.Replace("LGPDT", ""));
            case string s when s.Contains("LGPDC"):
                return (MascaraDocumento(valueLinha), headerName.Replace("LGPDC", ""));
            case string s when s.Contains("LGPDR"):
                return (MascaraLogradouro(valueLinha), headerName.Replace("LGPDR", ""));
            case string s when s.Contains("LGPDU"):
                return (MascaraNumero(valueLinha), headerName.Replace("LGPDU", ""));
            default:
                break;
        }

        return (valueLinha, headerName);
    }

    public static string MascaraNome(string dado) // LGPDN
    {
        if (dado != null)
        {
            if (dado.Length > 2)
            {
                // Keeps the first space-separated word and replaces every character of each later
                // word with '*', so "Ana Maria Silva" becomes "Ana ***** *****". A value of two
                // characters or fewer is returned as is.
                var nomes = dado.Split(' ');
                string NomeFinal = "";
                for (int i = 0; i < nomes.Length; i++)
                {
                    var Nomemascara = "";
                    if (i != 0)
                    {
                        for (int j = 0; j < nomes[i].Length; j++)
                        {
                            Nomemascara += "*";
                        }
                        NomeFinal += " " + Nomemascara;
                    }
                    else
                    {
                        NomeFinal += nomes[i];
                    }
                }
                return NomeFinal;
            }
        }
        return dado;
    }

    public static string MascaraEmail(string dado) // LGPDE  
    {
        if (string.IsNullOrWhiteSpace(dado))
        {
            return dado;
        }

        if (dado.Contains('@'))
        {
            string[] dados = dado.Split('@');
            string Nomemascara = "";
            string EmailFinal = "";

            for (int i = 0; i < 2; i++)
            {
                if (dados[1].Contains('.'))
                {
                    string com = "";

                    if (i == 0)
                    {
                        Nomemascara = dados[i].Substring(1);
                    }
                    else
                    {
                        Nomemascara = dados[i].Substring(0, dados[i].IndexOf('.'));
                    }

                    for (int j = 0; j < Nomemascara.Length; j++)
                    {
                        com += "*";
                    }

                    if (i == 0)
                        EmailFinal = EmailFinal + dados[i].Substring(0, 1) + com + "@";
                    else
                        EmailFinal = EmailFinal + com + dados[i].Substring(dados[i].IndexOf('.'));
                }
            }
            return EmailFinal;
        }
        return dado;
    }

    public static string MascaraDocumento(string dado) // LGPDC
    {
        if (dado != null && dado.Length > 10)
        {
            // Masking works on the string left after both Comum helpers, so the result no longer
            // contains whatever they removed from the input.
            var SomenteNumeros = Comum.ReturnNumbersInText(dado);
            SomenteNumeros = Comum.RemoveSpecialCharacters(SomenteNumeros);

            if (SomenteNumeros.Length < 5)
                return dado;

            // Keeps the first three and last two characters and stars the middle, so the
            // 11-character string "12345678901" gives "123******01". At exactly 5 characters the
            // middle is empty and nothing is hidden.
            string com = SomenteNumeros.Substring(3, SomenteNumeros.Length - 5);
            string Doc = "";

            for (int i = 0; i < com.Length; i++)
            {
                Doc = Doc + "*";
            }

            Doc = SomenteNumeros.Substring(0, 3) + Doc + SomenteNumeros.Substring(SomenteNumeros.Length - 2);
            return Doc;
        }
        return dado;
    }

    public static string MascaraTelefone(string dado) // LGPDT
    {
        if (dado != null && dado.Length > 2)
        {
            var SomenteNumeros = Comum.ReturnNumbersInText(dado);
            SomenteNumeros = Comum.RemoveSpecialCharacters(SomenteNumeros);

            // Needs at least 8 characters after the Comum helpers; anything shorter returns the
            // original input unchanged.
            if (SomenteNumeros.Length >= 8)
            {
                // Hides all but the first two and last three characters and wraps the first two in
                // parentheses, so "11987654321" gives "(11)******321".
                string com = SomenteNumeros.Substring(2, SomenteNumeros.Length - 5);
                string Doc = "";
                for (int i = 0; i < com.Length; i++)
                {
                    Doc = Doc + "*";
                }

                return ($"({SomenteNumeros.Substring(0, 2)}){Doc}{SomenteNumeros.Substring(SomenteNumeros.Length - 3)}");
            }
        }
        return dado;
    }

    public static string MascaraLogradouro(string dado) // LGPDR
    {
        string valorLogradouro = "";

        if (dado != null && dado.Length > 2)
        {
            var buscarRua = dado.Split(' ');

            // Several words are masked the way MascaraNome does it, keeping only the first word
            // readable.
            if (buscarRua.Length > 1)
            {
                for (int i = 0; i < buscarRua.Length; i++)
                {
                    var Nomemascara = "";
                    if (i != 0)
                    {
                        for (int j = 0; j < buscarRua[i].Length; j++)
                        {
                            Nomemascara += "*";
                        }
                        valorLogradouro += " " + Nomemascara;
                    }
                    else
                    {
                        valorLogradouro += buscarRua[i];
                    }
                }
            }
            else
            {
                // A single word keeps floor(length × 0.34) leading characters, so "Centro" (6
                // characters) keeps 2 and becomes "Ce****".
                var ativarPontoBlur = Convert.ToInt32(Math.Floor(dado.Length * 0.34));
                valorLogradouro = dado.Substring(0, ativarPontoBlur) + "".PadLeft((dado.Length - ativarPontoBlur), '*');

            }
            return valorLogradouro;
        }
        return dado;
    }

    public static string MascaraNumero(string dado) // LGPDU
    {
        if (dado != null && dado.Length > 0)
        {
            var SomenteNumeros = Comum.ReturnNumbersInText(dado);
            SomenteNumeros = Comum.RemoveSpecialCharacters(SomenteNumeros);
            
            if (SomenteNumeros.Length >= 0)
            {
                dado = "****";
            }
        }
        return dado;
    }
}
