using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http.Json;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Syretor.Util.Kit;
using Syretor.Util.Modelos;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.EventLog;
using Serilog.Sinks.Http;
using SpreadsheetGear;

namespace Syretor.Util
{
    /// <summary>
    /// Classe que Contem os Metodos Comuns
    /// </summary>
    public static class Comum
    {
        /// <summary>
        /// Quantidade de dígitos do CPF.
        /// </summary>
        private const int TamanhoCpf = 11;

        /// <summary>
        /// Quantidade de dígitos do CNPJ.
        /// </summary>
        private const int TamanhoCnpj = 14;

        /// <summary>
        /// Módulo do cálculo dos dígitos verificadores.
        /// </summary>
        private const int ModuloDigitoVerificador = 11;

        /// <summary>
        /// Quantidade máxima de itens por expressão "in" e por lote de log.
        /// </summary>
        private const int LimiteExpressaoOracle = 1000;

        /// <summary>
        /// Quantidade mínima de bytes lidos para identificar o formato do arquivo.
        /// </summary>
        private const int TamanhoLeituraArquivo = 6;

        /// <summary>
        /// Pesos usados no primeiro dígito verificador do CPF.
        /// </summary>
        private static readonly int[] MultiplicadoresCpfPrimeiroDigito =
        [
            10,
            9,
            8,
            7,
            6,
            5,
            4,
            3,
            2
        ];

        /// <summary>
        /// Pesos usados no segundo dígito verificador do CPF.
        /// </summary>
        private static readonly int[] MultiplicadoresCpfSegundoDigito =
        [
            11,
            10,
            9,
            8,
            7,
            6,
            5,
            4,
            3,
            2
        ];

        /// <summary>
        /// Tempo limite para execução das expressões regulares utilizadas no utilitário.
        /// </summary>
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Expressão compilada para remover letras.
        /// </summary>
        private static readonly Regex RegexRemocaoLetras = new(
            "[a-zA-Z]",
            RegexOptions.Compiled,
            RegexTimeout);

        /// <summary>
        /// Expressão compilada para remover tudo que não seja número.
        /// </summary>
        private static readonly Regex RegexRemocaoNumeros = new(
            "[^0-9]",
            RegexOptions.Compiled,
            RegexTimeout);

        /// <summary>
        /// Expressão compilada para remover tags HTML.
        /// </summary>
        private static readonly Regex RegexRemocaoHtml = new(
            "<.*?>",
            RegexOptions.Compiled,
            RegexTimeout);

        /// <summary>
        /// Expressão compilada para remover tags HTML e entidades simples.
        /// </summary>
        private static readonly Regex RegexRemocaoHtmlCompleto = new(
            "<.*?>|&.*?;",
            RegexOptions.Compiled,
            RegexTimeout);

        /// <summary>
        /// Expressão compilada para validar caracteres especiais.
        /// </summary>
        private static readonly Regex RegexCaracteresEspeciais = new(
            "[^a-zA-Z0-9]",
            RegexOptions.Compiled,
            RegexTimeout);

        /// <summary>
        /// Expressão compilada para validar e-mail.
        /// </summary>
        private static readonly Regex RegexValidacaoEmail = new(
            "^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,}$",
            RegexOptions.Compiled,
            RegexTimeout);

        /// <summary>
        /// Conversão mutável entre posição numérica e letra da placa.
        /// </summary>
        private static readonly Dictionary<int, string> ConversaoNumeroParaLetra = new()
        {
            { 0, "A" },
            { 1, "B" },
            { 2, "C" },
            { 3, "D" },
            { 4, "E" },
            { 5, "F" },
            { 6, "G" },
            { 7, "H" },
            { 8, "I" },
            { 9, "J" }
        };

        /// <summary>
        /// Conversão mutável entre letra e posição numérica da placa.
        /// </summary>
        private static readonly Dictionary<string, int> ConversaoLetraParaNumero = new()
        {
            { "A", 0 },
            { "B", 1 },
            { "C", 2 },
            { "D", 3 },
            { "E", 4 },
            { "F", 5 },
            { "G", 6 },
            { "H", 7 },
            { "I", 8 },
            { "J", 9 }
        };

        /// <summary>
        /// Cache de leitura para evitar rebuild constante de configuração.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IConfigurationRoot> _cacheConfiguracao = new();

        /// <summary>
        /// Cache imutável para evitar alocações repetidas e perda de desempenho na remoção de acentos.
        /// </summary>
        private static readonly char[] _tabelaDiacriticos = ObterTabelaDiacriticos();

        /// <summary>
        /// Cache imutável para identificação de tipo de arquivo a partir do início do conteúdo.
        /// </summary>
        private static readonly Dictionary<byte[], string> _dicionarioExtensoes = new()
        {
            { [0x25, 0x50, 0x44, 0x46], "pdf" },
            { [0x3C, 0x3F, 0x78, 0x6D, 0x6C, 0x20], "xml" }
        };

        /// <summary>
        /// Retorna o ambiente atual da aplicação.
        /// </summary>
        public static string _environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? string.Empty;

        /// <summary>
        /// Siglas das unidades federativas brasileiras.
        /// </summary>
        public static string SiglasEstadosBr = "AC,AL,AP,AM,BA,CE,DF,ES,GO,MA,MT,MS,MG,PA,PB,PR,PE,PI,RJ,RN,RS,RO,RR,SC,SP,SE,TO";

        public enum TipoCriptografia
        {
            Nenhuma,
            SHA1
        }

        /// <summary>
        /// Define o ambiente de execução da aplicação.
        /// </summary>
        /// <param name="environment">Ambiente desejado.</param>
        public static void SetEnvironment(string environment = "")
        {
            _environment = environment.Replace(" ", "").ToUpper();
        }

        /// <summary>
        /// Codifica um texto para Base64.
        /// </summary>
        /// <param name="textoParaCodificar">Texto de entrada.</param>
        /// <returns>Texto codificado em Base64.</returns>
        public static string EncodeTo64(string textoParaCodificar)
        {
            byte[] codificado = Encoding.UTF8.GetBytes(textoParaCodificar);

            return Convert.ToBase64String(codificado);
        }

        /// <summary>
        /// Decodifica um texto armazenado em Base64.
        /// </summary>
        /// <param name="dadosCodificados">Texto codificado em Base64.</param>
        /// <returns>Texto decodificado.</returns>
        public static string DecodeFrom64(string dadosCodificados)
        {
            byte[] result = Convert.FromBase64String(dadosCodificados);

            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Codifica um texto em Base64 com UTF-8.
        /// </summary>
        /// <param name="textoSimples">Texto em claro.</param>
        /// <returns>Texto codificado.</returns>
        public static string Base64Encode(string textoSimples)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(textoSimples));
        }

        /// <summary>
        /// Gera um hash SHA256 a partir do texto informado.
        /// </summary>
        /// <param name="entrada">Texto de entrada.</param>
        /// <returns>Hash em hexadecimal.</returns>
        public static string GetHash(string entrada)
        {
            using SHA256 sha256 = SHA256.Create();

            // Gera o hash dos dados de entrada
            byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(entrada));

            // Converte o hash em bytes para uma string em formato hexadecimal
            StringBuilder segredo = new StringBuilder(hash.Length * 2);

            foreach (byte b in hash)
            {
                segredo.Append(b.ToString("x2"));
            }

            return segredo.ToString();

        }

        /// <summary>
        /// Verifica se um texto corresponde ao hash informado.
        /// </summary>
        /// <param name="entrada">Texto original.</param>
        /// <param name="hash">Hash esperado.</param>
        /// <returns>Verdadeiro quando o hash corresponde ao texto informado.</returns>
        public static bool VerifyHash(string entrada, string hash)
        {
            return string.Equals(GetHash(entrada), hash, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gera hash SHA1 com salt em Base64.
        /// </summary>
        /// <param name="senha">Senha em texto claro.</param>
        /// <param name="saltBase64">Salt em Base64.</param>
        /// <returns>Hash em Base64.</returns>
        public static string GenerateHash(string senha, string saltBase64)
        {
            byte[] saltByte = Convert.FromBase64String(saltBase64);
            return GenerateHash(senha, saltByte);
        }

        /// <summary>
        /// Gera hash SHA1 com salt em bytes.
        /// </summary>
        /// <param name="senha">Senha em texto claro.</param>
        /// <param name="saltArray">Salt em bytes.</param>
        /// <returns>Hash em Base64.</returns>
        public static string GenerateHash(string senha, byte[] saltArray)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] bytesSenha = Encoding.Unicode.GetBytes(senha);
                byte[] appendArray = new byte[saltArray.Length + bytesSenha.Length];

                //Preenche o array de bytes
                saltArray.CopyTo(appendArray, 0);
                bytesSenha.CopyTo(appendArray, saltArray.Length);
                return Convert.ToBase64String(sha.ComputeHash(appendArray));
            }
        }

        /// <summary>
        /// Codifica a senha usando o algoritmo e salt informados.
        /// </summary>
        /// <param name="senha">Senha em texto claro.</param>
        /// <param name="formatoSenha">Formato de codificação da senha.</param>
        /// <param name="salt">Salt em Base64.</param>
        /// <returns>Senha codificada em Base64.</returns>
        public static string EncodePassword(string senha, TipoCriptografia formatoSenha, string salt)
        {
            if (formatoSenha == TipoCriptografia.Nenhuma)
            {
                return senha;
            }

            // Converte a senha e o salt para bytes
            byte[] bytesSenha = Encoding.Unicode.GetBytes(senha);
            byte[] saltByte = Convert.FromBase64String(salt);
            byte[] todosBytes = new byte[saltByte.Length + bytesSenha.Length];

            // Concatena o salt e a senha
            Buffer.BlockCopy(saltByte, 0, todosBytes, 0, saltByte.Length);
            Buffer.BlockCopy(bytesSenha, 0, todosBytes, saltByte.Length, bytesSenha.Length);

            string result;

            // Aplica o algoritmo de hash
            if (formatoSenha == TipoCriptografia.SHA1)
            {
                using (HashAlgorithm sha = HashAlgorithm.Create("SHA1"))
                {
                    result = Convert.ToBase64String(sha.ComputeHash(todosBytes));
                }
            }
            else
            {
                return senha;
            }

            return result;
        }

        /// <summary>
        /// Cria a instância de log configurada para a aplicação.
        /// </summary>
        /// <param name="id">Identificador do tipo de interface.</param>
        /// <param name="nome">Nome do logger.</param>
        /// <returns>Logger configurado.</returns>
        public static Microsoft.Extensions.Logging.ILogger CreateLog(string id, string nome)
        {
            var configuracaoLog = new LoggerConfiguration();
            string tipoCompilacao = ObterTipoCompilacao();

            configuracaoLog.WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}");
            ConfigurarEventViewer(configuracaoLog, nome);
            ConfigurarLogHttp(configuracaoLog, tipoCompilacao, id);

            ILoggerFactory fabricaLog = LoggerFactory.Create(builder => builder.AddSerilog(configuracaoLog.CreateLogger(), dispose: true));

            // Libera os destinos ao encerrar o processo, enviando os eventos pendentes.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => fabricaLog.Dispose();

            return fabricaLog.CreateLogger(nome);
        }

        /// <summary>
        /// Adiciona uma propriedade ao enriquecimento do log.
        /// </summary>
        /// <param name="configuracaoLog">Configuração do logger.</param>
        /// <param name="nome">Nome da propriedade.</param>
        /// <param name="propriedade">Conteúdo da propriedade.</param>
        public static void AddProperty(LoggerConfiguration configuracaoLog, string nome, string propriedade)
        {
            if (string.IsNullOrWhiteSpace(propriedade))
            {
                return;
            }

            configuracaoLog.Enrich.WithProperty(nome, propriedade);
        }

        /// <summary>
        /// Obtém o tipo de compilação atual.
        /// </summary>
        private static string ObterTipoCompilacao()
        {
#if DEBUG
            return "Debug";
#elif RELEASE
            return "Release";
#else
            return "Outro";
#endif
        }

        /// <summary>
        /// Configura o destino de log para Event Viewer.
        /// </summary>
        /// <param name="configuracaoLog">Configuração do logger.</param>
        /// <param name="nome">Nome do logger.</param>
        private static void ConfigurarEventViewer(LoggerConfiguration configuracaoLog, string nome)
        {
            try
            {
                configuracaoLog
                    .MinimumLevel.Override("Microsoft", LogEventLevel.Information)
                    .Enrich.FromLogContext()
                    .WriteTo.EventLog("AUT:" + nome, manageEventSource: true, outputTemplate: "{Message}{NewLine}{Exception}", eventIdProvider: null, restrictedToMinimumLevel: LogEventLevel.Warning);
            }
            catch (Exception eventLogException)
            {
                Console.WriteLine(eventLogException);
            }
        }

        /// <summary>
        /// Configura o destino de log HTTP.
        /// </summary>
        /// <param name="configuracaoLog">Configuração do logger.</param>
        /// <param name="tipoCompilacao">Tipo de compilação atual.</param>
        /// <param name="id">Identificador da interface.</param>
        private static void ConfigurarLogHttp(LoggerConfiguration configuracaoLog, string tipoCompilacao, string id)
        {
            try
            {
                configuracaoLog.WriteTo.Http(
                    requestUri: "https://sms.logs.example/api/Log",
                    queueLimitBytes: null,
                    logEventLimitBytes: null,
                    logEventsInBatchLimit: LimiteExpressaoOracle,
                    batchSizeLimitBytes: null,
                    period: null,
                    flushOnClose: true,
                    textFormatter: null,
                    batchFormatter: null,
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    levelSwitch: null,
                    httpClient: null,
                    configuration: null);

                AddProperty(configuracaoLog, "oSVersion", Environment.OSVersion.VersionString);
                AddProperty(configuracaoLog, "appsettings_idSistemaMonitor", GetParameterByKey("IdSistemaMonitor"));
                AddProperty(configuracaoLog, "machineName", Environment.MachineName);
                AddProperty(configuracaoLog, "Type", tipoCompilacao);
                AddProperty(configuracaoLog, "idTipoInterface", id);
            }
            catch (Exception logHTTPException)
            {
                Console.WriteLine(logHTTPException);
            }
        }

        /// <summary>
        /// Recupera um valor de propriedade específico da configuração.
        /// </summary>
        /// <param name="propriedade">Prefixo da configuração.</param>
        /// <param name="parametro">Chave interna da configuração.</param>
        /// <returns>Valor localizado.</returns>
        public static string GetPropertyByKey(string propriedade, string parametro)
        {
            return GetConfiguration(propriedade + ":" + parametro);
        }

        /// <summary>
        /// Recupera um valor da seção Parameters.
        /// </summary>
        /// <param name="parametro">Chave do parâmetro.</param>
        /// <returns>Valor localizado.</returns>
        public static string GetParameterByKey(string parametro)
        {
            return GetConfiguration("Parameters:" + parametro);
        }

        /// <summary>
        /// Recupera uma connection string da configuração.
        /// </summary>
        /// <param name="chave">Chave da connection string.</param>
        /// <returns>Valor localizado.</returns>
        public static string GetConnectionString(string chave)
        {
            return GetDataBase("ConnectionString:" + chave);
        }

        /// <summary>
        /// Recupera um valor da seção DataBase.
        /// </summary>
        /// <param name="chave">Chave do banco.</param>
        /// <returns>Valor localizado.</returns>
        public static string GetDataBase(string chave)
        {
            return GetConfiguration("DataBase:" + chave);
        }

        /// <summary>
        /// Recupera uma chave simples da configuração.
        /// </summary>
        /// <param name="chave">Chave completa.</param>
        /// <returns>Valor localizado.</returns>
        public static string GetConfiguration(string chave)
        {
            GerarConfiguration();

            if (!_cacheConfiguracao.TryGetValue(_environment, out IConfigurationRoot? construtor))
            {
                return null;
            }

            return construtor[chave];
        }

        /// <summary>
        /// Garante que a configuração do ambiente atual esteja carregada em cache.
        /// </summary>
        private static void GerarConfiguration()
        {
            if (_cacheConfiguracao.ContainsKey(_environment))
            {
                return;
            }

            IConfigurationRoot configuracao = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile($"appsettings.{_environment}.json", optional: true, reloadOnChange: true)
                .Build();

            _cacheConfiguracao.TryAdd(_environment, configuracao);
        }

        /// <summary>
        /// Retorna apenas os números de um texto.
        /// </summary>
        /// <param name="texto">Texto de entrada.</param>
        /// <returns>Somente dígitos.</returns>
        public static string ReturnNumbersInText(string texto)
        {
            string result = RegexRemocaoNumeros.Replace(texto, string.Empty);

            if (string.IsNullOrEmpty(result))
            {
                return "0";
            }

            return result;
        }

        /// <summary>
        /// Remove caracteres especiais de um texto.
        /// </summary>
        /// <param name="texto">Texto de entrada.</param>
        /// <param name="permitirEspaco">Indica se espaços devem ser preservados.</param>
        /// <param name="permitirPonto">Indica se pontos devem ser preservados.</param>
        /// <returns>Texto filtrado.</returns>
        public static string RemoveSpecialCharacters(string texto, bool permitirEspaco = false, bool permitirPonto = false)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                return string.Empty;
            }

            string result = TrataFileName(texto);
            var rgx = new Regex(ObterPadraoRemocaoCaracteres(permitirEspaco, permitirPonto), RegexOptions.Compiled, RegexTimeout);

            return rgx.Replace(result, string.Empty);
        }

        /// <summary>
        /// Ajusta caracteres especiais para compatibilidade com impressão.
        /// </summary>
        /// <param name="texto">Texto original.</param>
        /// <returns>Texto ajustado.</returns>
        public static string AjustaEspecialCharacters(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;

            var resultado = new StringBuilder(texto.Length);

            foreach (char caractere in texto)
            {
                if (caractere <= 255)
                {
                    resultado.Append(_tabelaDiacriticos[caractere]);
                    continue;
                }

                resultado.Append(caractere);
            }

            return resultado.ToString();
        }

        /// <summary>
        /// Remove tags HTML de um texto.
        /// </summary>
        /// <param name="entrada">Texto de entrada.</param>
        /// <returns>Texto sem HTML.</returns>
        public static string StripHTML(string entrada)
        {
            return RegexRemocaoHtml.Replace(entrada, " ").Replace("  ", " ");
        }

        /// <summary>
        /// Remove tags HTML e entidades simplificadas do texto.
        /// </summary>
        /// <param name="texto">Texto original.</param>
        /// <returns>Texto sem HTML.</returns>
        public static string RemoveHtmlTags(string texto)
        {
            return RegexRemocaoHtmlCompleto.Replace(texto, string.Empty);
        }

        /// <summary>
        /// Remove espaços, tabulações e quebras de linha das extremidades.
        /// </summary>
        /// <param name="entrada">Texto original.</param>
        /// <returns>Texto tratado.</returns>
        public static string RemoveCaracteresVazios(this string entrada)
        {
            if (string.IsNullOrWhiteSpace(entrada))
            {
                return string.Empty;
            }

            return entrada.Trim().Trim('\t').Trim('\r').Trim('\n');
        }

        /// <summary>
        /// Remove quebras de linha barra-n.
        /// </summary>
        /// <param name="entrada">Texto original.</param>
        /// <returns>Texto tratado.</returns>
        public static string RemoveQuebraDeLinha(string entrada)
        {
            if (string.IsNullOrWhiteSpace(entrada))
            {
                return string.Empty;
            }

            return entrada.Replace("\n", ".");
        }

        /// <summary>
        /// Limita o comprimento do texto.
        /// </summary>
        /// <param name="origem">Texto original.</param>
        /// <param name="comprimentoMaximo">Tamanho máximo permitido.</param>
        /// <returns>Texto limitado.</returns>
        public static string LimitLength(string origem, int comprimentoMaximo)
        {
            if (origem == null)
            {
                return null;
            }

            int tamanhoSubstring = (origem.Length > comprimentoMaximo) ? comprimentoMaximo : origem.Length;

            return origem.Substring(0, tamanhoSubstring);
        }

        /// <summary>
        /// Substitui placeholders em uma cadeia de texto.
        /// </summary>
        /// <param name="dados">Dicionário de placeholders e valores.</param>
        /// <param name="data">Texto base.</param>
        /// <returns>Texto substituído.</returns>
        public static string ReplaceDataInString(Dictionary<string, string> dados, string data)
        {
            return dados
                .Aggregate(data, (atual, dado) => atual.Replace(dado.Key, dado.Value));
        }

        /// <summary>
        /// Monta a expressão de remoção de caracteres.
        /// </summary>
        private static string ObterPadraoRemocaoCaracteres(bool permitirEspaco, bool permitirPonto)
        {
            StringBuilder padrao = new StringBuilder("[^");
            padrao.Append(@"0-9a-zA-ZãÃéúíóáÉÚÍÓÁèùìòàÈÙÌÒÀõãñÕÃÑêûîôâÊÛÎÔÂëÿüïöäËYÜÏÖÄçÇ");

            if (permitirEspaco)
            {
                padrao.Append(@"\s");
            }

            if (permitirPonto)
            {
                padrao.Append(@"\.");
            }

            padrao.Append(@"]+?");
            return padrao.ToString();
        }

        /// <summary>
        /// Normaliza texto de uso em nome de arquivo.
        /// </summary>
        private static string TrataFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            var sb = new StringBuilder(fileName.Length);

            for (int i = 0; i < fileName.Length; i++)
            {
                if (char.IsLowSurrogate(fileName[i]))
                    continue;

                if (!IsCaracterNaoPermitido(char.ConvertToUtf32(fileName, i)) || !char.IsHighSurrogate(fileName[i]))
                {
                    sb.Append(fileName[i]);

                    if (char.IsHighSurrogate(fileName[i]) && i + 1 < fileName.Length)
                    {
                        sb.Append(fileName[i + 1]);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Verifica se um caractere é proibido.
        /// </summary>
        private static bool IsCaracterNaoPermitido(int caracter)
        {
            if (caracter >= 0x1F600 && caracter <= 0x1F64F)
                return true;

            if (caracter >= 0x1F300 && caracter <= 0x1F5FF)
                return true;

            if (caracter >= 0x1F680 && caracter <= 0x1F6FF)
                return true;

            if (caracter >= 0x1F700 && caracter <= 0x1F77F)
                return true;

            if (caracter >= 0x1F780 && caracter <= 0x1F7FF)
                return true;

            if (caracter >= 0x1F900 && caracter <= 0x1F9FF)
                return true;

            if (caracter >= 0x1FA70 && caracter <= 0x1FAFF)
                return true;

            if (caracter >= 0x2600 && caracter <= 0x26FF)
                return true;

            if (caracter >= 0x2700 && caracter <= 0x27BF)
                return true;

            return false;
        }



        /// <summary>
        /// Valida um CPF pelos dígitos verificadores.
        /// </summary>
        /// <param name="cpfOriginal">CPF informado.</param>
        /// <returns>Verdadeiro quando o CPF é válido.</returns>
        public static bool IsCpf(string cpfOriginal)
        {
            string cpf = LimparDocumento(cpfOriginal);

            if (string.IsNullOrEmpty(cpf) || cpf.Length != TamanhoCpf || ValidateAllDigitsEqual(cpf) || cpf.Any(char.IsLetter))
            {
                return false;
            }

            return ValidarDigitosCpf(cpf);
        }

        /// <summary>
        /// Valida um CNPJ pelos dígitos verificadores.
        /// </summary>
        /// <param name="cnpjOriginal">CNPJ informado.</param>
        /// <returns>Verdadeiro quando o CNPJ é válido.</returns>
        public static bool IsCnpj(string cnpjOriginal)
        {
            return CNPJ.IsValid(cnpjOriginal);
        }

        /// <summary>
        /// Valida um documento de 11 ou 14 dígitos.
        /// </summary>
        /// <param name="documento">Documento original.</param>
        /// <returns>Verdadeiro quando o documento é válido.</returns>
        public static bool ValidateDocument(string documento)
        {
            if (string.IsNullOrEmpty(documento))
            {
                return false;
            }

            string documentoLimpo = LimparDocumento(documento);

            return documentoLimpo.Length switch
            {
                TamanhoCpf => IsCpf(documentoLimpo),
                TamanhoCnpj => CNPJ.IsValid(documentoLimpo),
                _ => false
            };
        }

        /// <summary>
        /// Verifica se o e-mail é válido.
        /// </summary>
        /// <param name="email">E-mail de entrada.</param>
        /// <returns>Verdadeiro quando o e-mail é válido.</returns>
        public static bool ValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }

            return RegexValidacaoEmail.IsMatch(email);
        }

        /// <summary>
        /// Verifica se o e-mail possui formato válido.
        /// </summary>
        /// <param name="email">E-mail de entrada.</param>
        /// <returns>Verdadeiro quando o e-mail é válido.</returns>
        public static bool IsValidEmail(string email)
        {
            return RegexValidacaoEmail.IsMatch(email);
        }

        /// <summary>
        /// Verifica se o texto possui caracteres especiais.
        /// </summary>
        /// <param name="entrada">Texto de entrada.</param>
        /// <returns>Verdadeiro quando possuir caracteres especiais.</returns>
        public static bool HasSpecialCharacters(string entrada)
        {
            return RegexCaracteresEspeciais.IsMatch(entrada);
        }

        /// <summary>
        /// Verifica se todos os dígitos da palavra são iguais.
        /// </summary>
        /// <param name="palavra">Texto analisado.</param>
        /// <returns>Verdadeiro quando todos os dígitos são iguais.</returns>
        public static bool ValidateAllDigitsEqual(string palavra)
        {
            return palavra.All(digito => digito.Equals(palavra[0]));
        }

        /// <summary>
        /// Verifca se a data corresponde a um maior de idade.
        /// </summary>
        /// <param name="dataNascimento">Data de nascimento.</param>
        /// <returns>Verdadeiro quando a pessoa é maior de idade.</returns>
        public static bool IsMaiorIdade(DateTime? dataNascimento)
        {
            if (!dataNascimento.HasValue)
            {
                return false;
            }

            var today = SystemTime.Now;

            int age = today.Year - dataNascimento.Value.Year;

            if (today.Month < dataNascimento.Value.Month || (today.Month == dataNascimento.Value.Month && today.Day < dataNascimento.Value.Day))
            {
                age--;
            }

            return age >= IdadeMaioridade;
        }

        /// <summary>
        /// Valida os dois dígitos verificadores do CPF.
        /// </summary>
        /// <param name="cpf">CPF com tamanho válido.</param>
        /// <returns>Verdadeiro quando os dígitos verificadores conferem.</returns>
        private static bool ValidarDigitosCpf(string cpf)
        {
            string baseCpf = cpf[..(TamanhoCpf - 2)];
            int primeiroDigito = CalcularDigitoVerificador(baseCpf, MultiplicadoresCpfPrimeiroDigito);
            int segundoDigito = CalcularDigitoVerificador(baseCpf + primeiroDigito, MultiplicadoresCpfSegundoDigito);

            return cpf.EndsWith(primeiroDigito.ToString() + segundoDigito);
        }

        /// <summary>
        /// Calcula um dígito verificador usando os pesos informados.
        /// </summary>
        /// <param name="documento">Base do documento.</param>
        /// <param name="multiplicadores">Pesos em ordem.</param>
        /// <returns>Dígito verificador calculado.</returns>
        private static int CalcularDigitoVerificador(string documento, int[] multiplicadores)
        {
            int soma = documento.Select((digito, indice) => int.Parse(digito.ToString()) * multiplicadores[indice]).Sum();
            int resto = soma % ModuloDigitoVerificador;

            return resto >= 2 ? ModuloDigitoVerificador - resto : 0;
        }

        /// <summary>
        /// Remove tudo que não seja número de um documento.
        /// </summary>
        /// <param name="documento">Texto original.</param>
        /// <returns>Somente dígitos.</returns>
        public static string CleanDocumento(string documento)
        {
            if (!string.IsNullOrWhiteSpace(documento))
            {
                return RegexRemocaoNumeros.Replace(documento, string.Empty);
            }

            return documento;
        }

        /// <summary>
        /// Limpa CPF ou CNPJ removendo pontos, barras, traços e espaços.
        /// </summary>
        /// <param name="documento">Texto original.</param>
        /// <returns>Texto limpo.</returns>
        private static string LimparDocumento(string documento)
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

        /// <summary>
        /// Formata CPF ou CNPJ no padrão do banco de dados.
        /// </summary>
        public static string GetCpfCnpjFormatado(string documento)
        {
            return CNPJ.FormatCpfCnpj(documento);
        }

        /// <summary>
        /// Formata um CPF de 11 dígitos.
        /// </summary>
        /// <param name="cpf">CPF em dígitos.</param>
        /// <returns>CPF formatado.</returns>
        private static string FormatarCpf(string cpf)
        {
            return $"{cpf[..3]}.{cpf[3..6]}.{cpf[6..9]}-{cpf[9..11]}";
        }

        /// <summary>
        /// Formata um CNPJ de 14 dígitos.
        /// </summary>
        /// <param name="cnpj">CNPJ em dígitos.</param>
        /// <returns>CNPJ formatado.</returns>
        private static string FormatarCnpj(string cnpj)
        {
            return $"{cnpj[..2]}.{cnpj[2..5]}.{cnpj[5..8]}/{cnpj[8..12]}-{cnpj[12..14]}";
        }

        /// <summary>
        /// Padroniza o telefone sem máscara.
        /// </summary>
        /// <param name="telefone">Telefone original.</param>
        /// <returns>Número padronizado.</returns>
        public static string TrataTelefone(string telefone)
        {
            if (string.IsNullOrWhiteSpace(telefone))
            {
                return string.Empty;
            }

            return telefone
                .Replace("_", "")
                .Replace("(", "")
                .Replace(")", "")
                .Replace("-", "")
                .Replace(" ", "")
                .Trim();
        }

        /// <summary>
        /// Gera um identificador curto baseado no horário atual.
        /// </summary>
        /// <returns>Identificador em hexadecimal.</returns>
        public static string GetSmallGuid()
        {
            var baseline = new DateTime(2016, 1, 1).Ticks;
            var ticks = SystemTime.Now.Ticks - baseline;

            return ticks.ToString("x");
        }

        /// <summary>
        /// Gera uma chave única.
        /// </summary>
        /// <returns>Identificador em formato sem traços.</returns>
        public static string GenerateUniqueKey()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Converte tamanhos em kilobytes para uma representação apropriada.
        /// </summary>
        /// <param name="quantidadeBytes">Tamanho em kilobytes.</param>
        /// <returns>Valor formatado.</returns>
        public static string BytesToString(long quantidadeBytes)
        {
            long bytesInKb = quantidadeBytes * 1024;

            string[] medidas = ["B", " KB", " MB", " GB", " TB", " PB", " EB"];

            if (bytesInKb == 0)
            {
                return "0 " + medidas[0].ToLower();
            }

            long valorAbsoluto = Math.Abs(bytesInKb);
            int indiceMedida = Convert.ToInt32(Math.Floor(Math.Log(valorAbsoluto, 1024)));
            double valorConvertido = Math.Round(valorAbsoluto / Math.Pow(1024, indiceMedida), 1);

            return (Math.Sign(bytesInKb) * valorConvertido).ToString(CultureInfo.InvariantCulture) + medidas[indiceMedida];
        }

        /// <summary>
        /// Trunca o valor decimal sem arredondar.
        /// </summary>
        /// <param name="valor">Valor original.</param>
        /// <param name="precisao">Casas decimais desejadas.</param>
        /// <returns>Valor truncado.</returns>
        public static decimal TruncateDecimal(decimal valor, int precisao)
        {
            decimal passo = (decimal)Math.Pow(10, precisao);
            return Math.Truncate(passo * valor) / passo;
        }

        /// <summary>
        /// Divide uma lista em lotes menores.
        /// </summary>
        /// <typeparam name="T">Tipo dos itens.</typeparam>
        /// <param name="lista">Lista original.</param>
        /// <param name="tamanhoLote">Tamanho de cada lote.</param>
        /// <returns>Lotes encontrados.</returns>
        public static IEnumerable<List<T>> SplitList<T>(List<T> lista, int tamanhoLote = 30)
        {
            for (int i = 0; i < lista.Count; i += tamanhoLote)
            {
                yield return lista.GetRange(i, Math.Min(tamanhoLote, lista.Count - i));
            }
        }

        /// <summary>
        /// Configura a licença do SpreadsheetGear usando a configuração interna.
        /// </summary>
        public static void SetLicenseSpreadSheetGear()
        {
            try
            {
                string chaveLicenca = GetParameterByKey("LicenseSpreadSheetGear");

                if (string.IsNullOrWhiteSpace(chaveLicenca))
                {
                    return;
                }

                Factory.SetSignedLicense(chaveLicenca);
            }
            catch (Exception ex)
            {
                if (ex.Message != "SpreadsheetGear signed license is already set.")
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Converte a extensão de um arquivo em mime type.
        /// </summary>
        /// <param name="tipoArquivo">Extensão do arquivo.</param>
        /// <returns>Mime type correspondente.</returns>
        public static string GetMimeType(string tipoArquivo)
        {
            return tipoArquivo.ToUpper() switch
            {
                ".PDF" => "application/pdf",
                ".JPG" or ".JPEG" => "image/jpeg",
                ".PNG" => "image/png",
                ".MP4" => "video/mp4",
                ".MP3" => "audio/mpeg3",
                ".XLSX" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                ".XLS" or ".CSV" => "application/vnd.ms-excel",
                ".TXT" => "text/plain",
                ".HTM" or ".LOG" or ".HTML" => "text/HTML",
                ".DOC" => "application/ms-word",
                ".TIF" or ".TIFF" => "image/tiff",
                ".ASF" => "video/x-ms-asf",
                ".AVI" => "video/avi",
                ".ZIP" => "application/zip",
                ".GIF" => "image/gif",
                ".BMP" => "image/bmp",
                ".WAV" => "audio/wav",
                ".MPG" or ".MPEG" => "video/mpeg",
                ".RTF" => "application/rtf",
                ".ASP" => "text/asp",
                ".FDF" => "application/vnd.fdf",
                ".PPT" => "application/mspowerpoint",
                ".DWG" => "image/vnd.dwg",
                ".MSG" => "application/msoutlook",
                ".XML" or ".SDXL" => "application/xml",
                ".XDP" => "application/vnd.adobe.xdp+xml",
                ".DOCX" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                _ => "application/octet-stream"
            };
        }

        /// <summary>
        /// Identifica se o arquivo é xml ou pdf.
        /// </summary>
        /// <param name="dados">Bytes do arquivo utilizados para identificar o formato.</param>
        /// <returns>Extensão identificada ou nulo quando não corresponde aos formatos suportados.</returns>
        public static string? RetornaFormatoArquivo(byte[] dados)
        {
            if (dados.Length < TamanhoLeituraArquivo)
                return null;

            foreach (var item in _dicionarioExtensoes)
            {
                var assinatura = item.Key;
                int tamanho = assinatura.Length;
                var inicioArquivo = dados[..tamanho];

                if (assinatura.SequenceEqual(inicioArquivo))
                {
                    return item.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Substitui valores no documento docx informado.
        /// </summary>
        /// <param name="parametros">Dicionario de key e valor que deseja substituir.</param>
        /// <param name="arquivo">Stream docx para buscar as referencias que deseja-se substituir.</param>
        /// <returns>Retorna o docx com os dados substituidos.</returns>
        public static byte[] ReplaceInformationDocxFile(Dictionary<string, string> parametros, byte[] arquivo)
        {
            using MemoryStream memoryStream = new MemoryStream();
            memoryStream.Write(arquivo, 0, arquivo.Length);

            using WordprocessingDocument wordDoc = WordprocessingDocument.Open(memoryStream, true);

            string docText = string.Empty;

            if (wordDoc.MainDocumentPart == null)
            {
                return [];
            }
            using (StreamReader sr = new StreamReader(wordDoc.MainDocumentPart.GetStream()))
            {
                docText = sr.ReadToEnd();

            }

            foreach (KeyValuePair<string, string> dado in parametros)
            {
                Regex regexText = new Regex(dado.Key, RegexOptions.None, RegexTimeout);
                docText = regexText.Replace(docText, _ => SecurityElement.Escape(dado.Value));
            }

            using (StreamWriter sw = new StreamWriter(wordDoc.MainDocumentPart.GetStream(FileMode.Create)))
            {
                sw.Write(docText);
            }

            wordDoc.Save();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Gera porções da url utilizada pelos arquivos do módulo arquivo.
        /// </summary>
        /// <param name="chave">Chave do arquivo.</param>
        /// <returns>Url do arquivo para visualização.</returns>
        public static string GetApiViewFile(string chave)
        {
            if (string.IsNullOrWhiteSpace(chave))
            {
                return "/api/Arquivo/GetViewFile/NO-IMAGE";
            }

            return "/api/Arquivo/GetViewFile/" + chave;
        }

        /// <summary>
        /// Gera porções da url utilizada pelos arquivos do módulo arquivo.
        /// </summary>
        /// <param name="chave">Chave do arquivo.</param>
        /// <returns>Url do arquivo para download.</returns>
        public static string GetApiDownload(string chave)
        {
            return "/api/Arquivo/GetDownloadFile/" + chave;
        }

        /// <summary>
        /// Gera url para download de nfs.
        /// </summary>
        /// <param name="chave">Chave da nfs.</param>
        /// <param name="idParceiro">Id do parceiro.</param>
        /// <returns>Url</returns>
        public static string GetApiDownloadInvoice(string chave, string idParceiro)
        {
            return $"/api/Partner/{idParceiro}/Invoice/DownloadInvoice/{chave}";
        }

        /// <summary>
        /// Gera o conteudo de mídia impressa
        /// </summary>
        /// <param name="idMidia">Id da midia.</param>
        /// <returns>Conteudo.</returns>
        public static string GetConteudoMidiaImpressa(long idMidia)
        {
            return $"&lt;p&gt;&lt;img alt=&quot;&quot; src=&quot;/PortalV3.Api/api/Campanha/Midia/GetArquivoMidia/{idMidia}&quot; style=&quot;width: 100%;&quot;/&gt;&lt;/p&gt;";
        }

        /// <summary>
        /// Converte uma cadeia de texto para o objeto recebido.
        /// </summary>
        /// <typeparam name="T">Tipo do objeto que será convertido.</typeparam>
        /// <param name="json">Json que será convertido.</param>
        /// <returns>Objeto convertido.</returns>
        public static T? ConvertJsonToObject<T>(string json)
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(json);
        }

        /// <summary>
        /// Retorna o json indentado.
        /// </summary>
        /// <param name="entrada">Conteúdo do json que deseja indentar.</param>
        /// <returns>Json indentado.</returns>
        public static string FormataJsonIndentado(string entrada)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(entrada))
                {
                    return entrada;
                }

                var documentoJson = System.Text.Json.JsonSerializer.Deserialize<object>(entrada);

                if (documentoJson == null)
                {
                    return entrada;
                }

                return System.Text.Json.JsonSerializer.Serialize(documentoJson, new JsonSerializerOptions
                {
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                    WriteIndented = true
                });
            }
            catch (Exception)
            {
                return entrada;
            }
        }

        /// <summary>
        /// Retorna o encoder escape.
        /// </summary>
        /// <returns>Encoder escape.</returns>
        public static JsonSerializerOptions RetornaEncoderEscape()
        {
            return new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            };
        }

        /// <summary>
        /// Converta placa antiga em placa mercosul.
        /// </summary>
        /// <param name="placaParametro">Placa que deseja converter.</param>
        /// <returns>Placa mercosul convertida.</returns>
        public static string ConvertPlaca(string placaParametro)
        {
            if (string.IsNullOrWhiteSpace(placaParametro))
            {
                return null;
            }

            string placa = placaParametro.ToUpper().Replace("-", "");

            if (placa.Length < 5)
            {
                return placaParametro;
            }

            string digito = placa.Substring(4, 1);
            string principio = placa.Substring(0, 4);
            string final = placa.Substring(5);

            if (int.TryParse(digito, out int posicao))
            {
                string letra = ConversaoNumeroParaLetra.GetValueOrDefault(posicao, posicao.ToString());
                return principio + letra + final;
            }

            int numero = ConversaoLetraParaNumero.GetValueOrDefault(digito, 0);
            return principio + numero.ToString() + final;
        }

        /// <summary>
        /// Utilizado para donfigurar o excel que o usuario utiliza.
        /// </summary>
        /// <param name="listaDatas">lista de datas.</param>
        /// <returns>String padraolizada.</returns>
        public static string DefineFormatoData(List<string> listaDatas)
        {

            List<int> listaDias = new();
            List<int> listaMes = new();
            List<int> listaAno = new();

            foreach (string data in listaDatas.Where(d => !string.IsNullOrEmpty(d)))
            {
                string[] partesDaData = data.Split('/');

                if (partesDaData.Length != 3) continue;

                listaDias.Add(int.Parse(partesDaData[0]));
                listaMes.Add(int.Parse(partesDaData[1]));
                listaAno.Add(int.Parse(partesDaData[2]));
            }

            string formatoDia = VerificaFormatoData(listaDias);
            string formatoMes = VerificaFormatoData(listaMes);
            string formatoAno = VerificaFormatoData(listaAno);

            return $"{formatoDia}/{formatoMes}/{formatoAno}";
        }

        /// <summary>
        /// Verifica os inteiros de dia, mes e ano.
        /// </summary>
        public static string VerificaFormatoData(List<int> listaInteiros)
        {
            if (listaInteiros.Any(x => x.ToString().Length == 4))
            {
                return "yyyy";
            }

            if (listaInteiros.Any(x => x > 12))
            {
                if (listaInteiros.Any(x => x.ToString().Length == 1))
                {
                    return "d";
                }

                return "dd";
            }

            if (listaInteiros.Any(x => x.ToString().Length == 1))
            {
                return "M";
            }

            return "MM";
        }

        /// <summary>
        /// Altera os dados de propriedades do objeto informado por reflection.
        /// </summary>
        /// <typeparam name="T">Tipo do objeto que receberá os dados.</typeparam>
        /// <param name="objetoAlterar">Objeto que será alterado o valor.</param>
        /// <param name="dadosAlterar">A tabela que será percorrida para alterar as propriedades do objeto.</param>
        public static void SetPropriedadesObjetoPorReflection<T>(ref T objetoAlterar, DataTable dadosAlterar)
        {
            foreach (DataRow linha in dadosAlterar.Rows)
            {
                foreach (Object nomeColuna in dadosAlterar.Columns)
                {
                    Object valorPropriedade = linha[nomeColuna.ToString()];

                    SetPropriedadeObjetoPorReflection<T>(ref objetoAlterar, nomeColuna, valorPropriedade);
                }
            }
        }

        /// <summary>
        /// Altera os dados de propriedades do objeto informado por reflection.
        /// </summary>
        /// <typeparam name="T">Tipo do objeto que receberá os dados.</typeparam>
        /// <param name="objetoAlterar">Objeto que será alterado o valor.</param>
        /// <param name="dadosAlterar">O dicionário que será percorrido para alterar as propriedades do objeto.</param>
        public static void SetPropriedadesObjetoPorReflection<T>(ref T objetoAlterar, Dictionary<object, object> dadosAlterar)
        {
            foreach (var itemDicionario in dadosAlterar)
            {
                SetPropriedadeObjetoPorReflection<T>(ref objetoAlterar, itemDicionario.Key, itemDicionario.Value);
            }
        }

        /// <summary>
        /// Altera o valor da propriedade de um objeto por reflection.
        /// </summary>
        /// <typeparam name="T">Tipo do objeto que será feita a alteração da propriedade.</typeparam>
        /// <param name="objetoAlterar">Objeto que será alterado a propriedade.</param>
        /// <param name="nomePropriedade">Nome da propriedade que deseja alterar.</param>
        /// <param name="valorPropriedade">Valor da propriedade.</param>
        public static void SetPropriedadeObjetoPorReflection<T>(ref T objetoAlterar, Object nomePropriedade, Object valorPropriedade)
        {
            PropertyInfo? prop = objetoAlterar.GetType().GetProperty(nomePropriedade.ToString(), BindingFlags.Public | BindingFlags.Instance);

            if (prop is null || !prop.CanWrite)
            {
                return;
            }

            Type tipoPropriedade = prop.PropertyType;

            if (tipoPropriedade.IsGenericType && tipoPropriedade.GetGenericTypeDefinition().Equals(typeof(Nullable<>))) // Se for do tipo Nullable
            {
                tipoPropriedade = new NullableConverter(prop.PropertyType).UnderlyingType;
            }

            object valor = valorPropriedade is null or DBNull ? null : System.Convert.ChangeType(valorPropriedade, tipoPropriedade);

            prop.SetValue(objetoAlterar, valor);
        }

        /// <summary>
        /// Retorna atraves de uma lista de propriedades agrupado com "in" e outro grupo com and alguma propriedades.
        /// </summary>
        /// <param name="propriedadeTabela">Propriedade da tabela.</param>
        /// <param name="listaIds">Lista com os ids que comporá o in.</param>
        /// <returns>Propriedades agrupadas em formato de texto.</returns>
        public static string DismemberListToIn(string propriedadeTabela, List<long>? listaIds)
        {
            if (listaIds is not { Count: > 0 })
            {
                return string.Empty;
            }

            var idsDistintos = listaIds.Distinct().ToList();
            var construtorFiltro = new StringBuilder(" and ( ");
            int totalPaginas = CalcularQuantidadePaginas(idsDistintos.Count);

            for (int numeroPagina = 1; numeroPagina <= totalPaginas; numeroPagina++)
            {
                var idsPagina = idsDistintos
                    .Skip((numeroPagina - 1) * LimiteExpressaoOracle)
                    .Take(LimiteExpressaoOracle)
                    .ToList();

                var conectorSql = numeroPagina == 1 ? string.Empty : "or";
                construtorFiltro.Append($" {conectorSql} {propriedadeTabela} in ({string.Join(",", idsPagina)}) ");
            }

            construtorFiltro.Append(" ) ");

            return construtorFiltro.ToString();
        }

        /// <summary>
        /// Calcula a quantidade de pagínas baseando no total itens.
        /// </summary>
        /// <param name="totalItens">Total de itens.</param>
        /// <returns>Quantidade de páginas.</returns>
        private static int CalcularQuantidadePaginas(int totalItens)
        {
            if (totalItens == LimiteExpressaoOracle)
            {
                return 1;
            }

            return (int)Math.Ceiling((decimal)totalItens / LimiteExpressaoOracle);
        }

        /// <summary>
        /// Monta a tabela de conversão para remover acentos sem realocar a cada chamada.
        /// </summary>
        private static char[] ObterTabelaDiacriticos()
        {
            var tabela = new char[256];

            for (int indice = 0; indice < tabela.Length; indice++)
            {
                tabela[indice] = (char)indice;
            }

            DefinirMapeamentoAcentos(tabela, "áàãâä", 'a');
            DefinirMapeamentoAcentos(tabela, "ÁÀÃÂÄ", 'A');
            DefinirMapeamentoAcentos(tabela, "éèêë", 'e');
            DefinirMapeamentoAcentos(tabela, "ÉÈÊË", 'E');
            DefinirMapeamentoAcentos(tabela, "íìîï", 'i');
            DefinirMapeamentoAcentos(tabela, "ÍÌÎÏ", 'I');
            DefinirMapeamentoAcentos(tabela, "óòôõö", 'o');
            DefinirMapeamentoAcentos(tabela, "ÓÒÔÕÖ", 'O');
            DefinirMapeamentoAcentos(tabela, "úùûü", 'u');
            DefinirMapeamentoAcentos(tabela, "ÚÙÛÜ", 'U');

            tabela['ç'] = 'c';
            tabela['Ç'] = 'C';
            tabela['ñ'] = 'n';
            tabela['Ñ'] = 'N';
            tabela['ÿ'] = tabela['ý'] = 'y';
            tabela['Ý'] = 'Y';

            return tabela;
        }

        /// <summary>
        /// Aplica a mesma substituição para um conjunto de caracteres acentuados.
        /// </summary>
        private static void DefinirMapeamentoAcentos(char[] tabela, string caracteresAcentuados, char caractereBase)
        {
            foreach (char caractere in caracteresAcentuados)
            {
                tabela[caractere] = caractereBase;
            }
        }

        /// <summary>
        /// Idade mínima para maioridade.
        /// </summary>
        private const int IdadeMaioridade = 18;
    }
}
