/*
 * Normalizes, validates and formats 14-character CNPJ identifiers, and formats 11-character CPF
 * numbers. Public entry points pass input through Normalize, which strips dots, slashes, hyphens
 * and spaces and uppercases letters. Validation allows A–Z in the first 12 positions, requires
 * digits in the last two, and recomputes both check digits modulo 11. Instances store a
 * normalized, zero-padded value and delegate to the static methods.
 */
namespace Syretor.Util;

public class CNPJ
{
    private const int TamanhoCpf = 11;
    private const int TamanhoCnpj = 14;
    private const int TamanhoRaizCnpj = 8;
    private const int ModuloDigitoVerificador = 11;
    private static readonly int[] MultiplicadoresPrimeiroDigito = [5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2];
    private static readonly int[] MultiplicadoresSegundoDigito = [6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2];

    public CNPJ(string cnpj)
    {
        // Also pads short input containing letters, which Normalize leaves unpadded, so "1A" is
        // stored as twelve zeros followed by "1A".
        _CNPJ = Normalize(cnpj).PadLeft(TamanhoCnpj, '0');
    }

    private string _CNPJ { get; }

    public string RetornaCNPJFormatado()
    {
        return Format(_CNPJ);
    }

    public bool IsCNPJ()
    {
        return IsValid(_CNPJ);
    }

    public static string Normalize(string cnpj)
    {
        // Padding happens before separators are stripped, so only short all-digit input is padded;
        // "191" becomes "00000000000191".
        if (cnpj.Length < TamanhoCnpj && cnpj.All(IsDigitoAscii))
        {
            cnpj = cnpj.PadLeft(TamanhoCnpj, '0');
        }

        return NormalizeCpfCnpj(cnpj);
    }

    public static string NormalizeCpfCnpj(string documento)
    {
        if (string.IsNullOrWhiteSpace(documento))
        {
            return string.Empty;
        }

        return documento
               .Replace(".", "")
               .Replace("/", "")
               .Replace("-", "")
               .Replace(" ", "")
               .ToUpperInvariant();
    }

    public static bool IsValid(string cnpj)
    {
        var cnpjNormalizado = Normalize(cnpj);

        // An all-zero value would pass the check-digit test, so it is rejected here.
        if (string.IsNullOrEmpty(cnpjNormalizado) || cnpjNormalizado.Length != TamanhoCnpj || cnpjNormalizado == new string('0', TamanhoCnpj))
            return false;

        if (!IsCnpjAlfanumerico(cnpjNormalizado))
            return false;

        var baseCalculo = cnpjNormalizado[..12];
        var primeiroDigito = CalcularDigitoVerificador(baseCalculo, MultiplicadoresPrimeiroDigito);
        // The second digit covers the 12 base characters plus the first digit, hence thirteen
        // multipliers.
        var segundoDigito = CalcularDigitoVerificador(baseCalculo + primeiroDigito, MultiplicadoresSegundoDigito);

        return cnpjNormalizado.EndsWith(primeiroDigito.ToString() + segundoDigito);
    }

    public static string Format(string cnpj)
    {
        var cnpjNormalizado = Normalize(cnpj);
        // Checks only the length; check digits are not validated.
        return cnpjNormalizado.Length != TamanhoCnpj ? string.Empty : FormatarCnpj(cnpjNormalizado);
    }

    public static string FormatCpfCnpj(string documento)
    {
        var normalizado = NormalizeCpfCnpj(documento);

        // Nothing is padded, so the length after stripping alone chooses the mask.
        return normalizado.Length switch
        {
            TamanhoCpf => FormatarCpf(normalizado),
            TamanhoCnpj => FormatarCnpj(normalizado),
            _ => string.Empty
        };
    }

    public static string GetRaiz(string cnpj)
    {
        var cnpjNormalizado = Normalize(cnpj);
        if (cnpjNormalizado.Length < TamanhoCnpj && cnpjNormalizado.All(IsDigitoAscii))
            cnpjNormalizado = cnpjNormalizado.PadLeft(TamanhoCnpj, '0');

        return cnpjNormalizado.Length < TamanhoRaizCnpj ? string.Empty : cnpjNormalizado[..TamanhoRaizCnpj];
    }

    private static int CalcularDigitoVerificador(string documento, int[] multiplicadores)
    {
        var soma = documento.Select((caractere, indice) => ObterValorCaractereCnpj(caractere) * multiplicadores[indice])
                            .Sum() % ModuloDigitoVerificador;

        // A remainder of 0 or 1 gives digit 0; otherwise the digit is 11 minus the remainder, so a
        // sum of 47 (remainder 3) gives 8.
        return soma >= 2 ? ModuloDigitoVerificador - soma : 0;
    }

    private static int ObterValorCaractereCnpj(char caractere)
    {
        // Letters count by their distance from '0', so 'A' is 17 and 'Z' is 42.
        return caractere - '0';
    }

    private static bool IsCnpjAlfanumerico(string cnpj)
    {
        var base_ = cnpj[..12];
        var digitos = cnpj[12..];
        return base_.All(caractere => IsDigitoAscii(caractere) || (caractere >= 'A' && caractere <= 'Z')) &&
               digitos.All(IsDigitoAscii);
    }

    private static bool IsDigitoAscii(char caractere)
    {
        return caractere >= '0' && caractere <= '9';
    }

    private static string FormatarCpf(string cpf)
    {
        return $"{cpf.Substring(0, 3)}.{cpf.Substring(3, 3)}.{cpf.Substring(6, 3)}-{cpf.Substring(9, 2)}";
    }

    private static string FormatarCnpj(string cnpj)
    {
        // Applies the 2.3.3/4-2 mask, so "11222333000181" becomes "11.222.333/0001-81".
        return
            $"{cnpj.Substring(0, 2)}.{cnpj.Substring(2, 3)}.{cnpj.Substring(5, 3)}/{cnpj.Substring(8, 4)}-{cnpj.Substring(12, 2)}";
    }
}
