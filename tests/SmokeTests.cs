using Xunit;

public class SmokeTests : Harness
{
    [Fact]
    public void CreatesTheater()
    {
        CreateTheater("neo@home");
        Assert.Equal("GameScene", Scene);
    }
}
