using Syretor.Util;

// Para cada CPF ou CNPJ informado: se é válido, a forma formatada e a máscara LGPD.
if (args.Length == 0)
{
    Console.WriteLine("Uso: dotnet run --project example/Syretor.Util.Exemplo -- <CPF ou CNPJ> [...]");
    return 1;
}

foreach (var documento in args)
{
    var valido = Comum.ValidateDocument(documento) ? "válido" : "inválido";
    Console.WriteLine($"{documento}: {valido}, formatado \"{Comum.GetCpfCnpjFormatado(documento)}\", LGPD \"{LGPD.MascaraDocumento(documento)}\"");
}

return 0;
