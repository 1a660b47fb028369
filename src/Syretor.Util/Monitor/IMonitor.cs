/*
 * Declares a monitoring contract: posting arbitrary data to a link, recording errors, refreshing
 * alerts, and updating service, portal, user-count and dated day/month/year count figures, with
 * async forms of the post and service-status calls.
 */
namespace Syretor.Util
{
    public interface IMonitor
    {
        void Post(string link, object dados);
        void AtualizarAlertas();
        void AddErro(int idTipo, string descricao, string complementos, string usuario, long idExterno, string html);
        void UpdateStatusServico(string chave);
        void AtualizaStatusPortal(int id, bool online);
        void AtualizaUsuariosPortal(int id, int usuarios);
        void AtualizaEmplacamento(int id, System.DateTime dataUltimoEmplacamento, int quantidadeDia, int quantidadeMes, int quantidadeAno);
        System.Threading.Tasks.Task PostAsync(string link, object dados);
        /// <summary>
        /// Unlike the void synchronous form, the async form yields a string result.
        /// </summary>
        System.Threading.Tasks.Task<string> UpdateStatusServicoAsync(string chave);
    }
}
