/*
 * Holds one integer and eight string settings, with no defaults or checks, so any string left
 * unset stays null.
 */
namespace Syretor.Util
{
    public class Config
    {
        public int Timeout { get; set; }
        public string Dominio { get; set; }

        public string ChaveAutenticacaoApi { get; set; }
        public string CaminhoAlertas { get; set; }
        public string CaminhoErros { get; set; }
        public string CaminhoServicos { get; set; }
        public string CaminhoPortais { get; set; }
        public string CaminhoUsuarios { get; set; }
        public string CaminhoEmplacamentos { get; set; }
    }

}
