using Mathematics;
using Xunit;

public class TesterTests
{
    [Fact]
    public void SelfTestRunsToTheEnd()
    {
        // The engine's own self-test throws a TestException on the first wrong result.
        Tester.Test();
    }
}
