using AirParrot2;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void FormatLicense()
    {
        Assert.Equal("AB-CD\0", AirParrotLicense.FormatLicense("A B-CD"));
    }
}
