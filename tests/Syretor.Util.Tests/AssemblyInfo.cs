// Comum guarda o ambiente e o cache de configuração em campos estáticos: os testes rodam em sequência.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
