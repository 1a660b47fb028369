namespace Syretor.Util.Kit
{
    /// <summary>
    /// Ponto único de leitura do relógio do sistema.
    /// </summary>
    public static class SystemTime
    {
        /// <summary>
        /// Data e hora locais atuais.
        /// </summary>
        public static DateTime Now => DateTime.Now;
    }
}
