/*
 * Posts monitoring data as JSON to an HTTP API whose base address, authentication key, timeout and
 * endpoint paths come from Syretor.MON.Biblioteca.Config.xml in the application base directory.
 * The constructor loads that file and every public method reads the resulting Config. Each call
 * builds a fresh HttpClient through Post or PostAsync, which throw on transport errors or
 * non-success status codes. The two status-service methods wrap that in a retry loop, while the
 * other senders let exceptions reach the caller.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Xml.Serialization;

namespace Syretor.Util
{
    public class Monitor : IMonitor
    {
        private readonly Config _configuracoes;
        private readonly XmlSerializer _serializer;
        private readonly byte[] _xml;
        /// <summary>
        /// The configuration file is read and deserialised on every construction, so a missing or
        /// malformed file makes the constructor throw.
        /// </summary>
        public Monitor()
        {
            var caminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Syretor.MON.Biblioteca.Config.xml");

            if (_xml == null)
                _xml = File.ReadAllBytes(caminho);

            if (_configuracoes == null)
            {
                _serializer = new XmlSerializer(typeof(Config));

                using MemoryStream stream = new(_xml);
                _configuracoes = (Config)_serializer.Deserialize(stream);
            }
        }
        /// <summary>
        /// The link is resolved against Dominio as the base address, and the LSCA header is added
        /// only when a key is configured. Timeout is taken as milliseconds. The call blocks on
        /// Result, so a transport failure surfaces wrapped in an AggregateException, while a
        /// non-2xx status throws from EnsureSuccessStatusCode.
        /// </summary>
        public void Post(string link, object dados)
        {
            Uri baseUri = new(_configuracoes?.Dominio);
            using var httpClient = new HttpClient { BaseAddress = baseUri };
            if (!string.IsNullOrWhiteSpace(_configuracoes.ChaveAutenticacaoApi))
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("LSCA", _configuracoes.ChaveAutenticacaoApi);
            }
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
            httpClient.Timeout = TimeSpan.FromMilliseconds(_configuracoes.Timeout);

            var json = JsonSerializer.Serialize(dados);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = httpClient.PostAsync(link, content).Result;
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Same request as Post, but awaited, so exceptions reach the caller unwrapped.
        /// </summary>
        public async Task PostAsync(string link, object dados)
        {
            Uri baseUri = new(_configuracoes.Dominio);
            using var httpClient = new HttpClient { BaseAddress = baseUri };
            if (!string.IsNullOrWhiteSpace(_configuracoes.ChaveAutenticacaoApi))
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("LSCA", _configuracoes.ChaveAutenticacaoApi);
            }
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
            httpClient.Timeout = TimeSpan.FromMilliseconds(_configuracoes.Timeout);

            var json = JsonSerializer.Serialize(dados);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(link, content);
            response.EnsureSuccessStatusCode();
        }
        public void AtualizarAlertas()
        {
            // With a null payload the serialised body is the JSON literal null.
            Post(_configuracoes.CaminhoAlertas, null);
        }
        public void AddErro(int idTipo, string descricao, string complementos, string usuario, long idExterno, string html)
        {
            // The description is capped at 300 characters before sending.
            if(!string.IsNullOrEmpty(descricao) && descricao.Length > 300)
                    descricao = descricao.Substring(0,300);

            // System.Text.Json uses the anonymous property names as written, so these names are
            // the JSON field names the endpoint receives.
            var alerta = new
            {
                id = idTipo,
                mensagem = descricao,
                log = complementos,
                idUsuario = usuario,
                idExterno = idExterno,
                html = html
            };
            
            Post(_configuracoes.CaminhoErros, alerta);
        }

        public void UpdateStatusServico(string chave)
        {
            // The first attempt plus five retries gives up to six posts with no delay between
            // them; after the last failure the method returns without reporting anything.
            var qtTentativas = 5;
            while (true)
            {
                try
                {
                    Post(_configuracoes.CaminhoServicos, new { chave = chave });
                    return;
                }
                catch (Exception)
                {
                    if (qtTentativas > 0)
                    {
                        qtTentativas--;
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns an empty string on success, or after six failed attempts a message containing
        /// the key and the last exception's text, so callers must inspect the string.
        /// </summary>
        public async Task<string> UpdateStatusServicoAsync(string chave)
        {
            var qtTentativas = 5;
            while (true)
            {
                try
                {
                    await PostAsync(_configuracoes.CaminhoServicos, new { chave = chave });
                    return "";
                }
                catch (Exception ex)
                {
                    if (qtTentativas > 0)
                    {
                        qtTentativas--;
                        continue;
                    }
                    return "Erro atualizando status do serviço "+ chave + ":" +ex.Message;
                }
            }
        }

        public void AtualizaStatusPortal(int id, bool online)
        {
            Post(_configuracoes.CaminhoPortais, new { id = id, online = online });
        }

        public void AtualizaUsuariosPortal(int id, int usuarios)
        {
            Post(_configuracoes.CaminhoUsuarios, new { id = id, usuarios = usuarios });
        }

        /// <summary>
        /// The last plate-registration date is sent under the field name dataUltimaConsulta.
        /// </summary>
        public void AtualizaEmplacamento(int id, DateTime dataUltimoEmplacamento, int quantidadeDia, int quantidadeMes, int quantidadeAno)
        {
            Post(_configuracoes.CaminhoEmplacamentos, new { id = id, dataUltimaConsulta = dataUltimoEmplacamento, quantidadeDia = quantidadeDia, quantidadeMes = quantidadeMes, quantidadeAno = quantidadeAno });
        }
    }
}
