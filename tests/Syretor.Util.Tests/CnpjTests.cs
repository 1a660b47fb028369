using Syretor.Util;
using Xunit;

namespace Syretor.Util.Tests;

public class CnpjTests
{
    [Fact]
    public void IsValid_AceitaDigitoCorretoERecusaErrado()
    {
        Assert.True(CNPJ.IsValid("11.222.333/0001-81"));
        Assert.False(CNPJ.IsValid("11.222.333/0001-82"));
    }
}
