/*
 * Timer(1) after 0.4 seconds has ratio 0.4 and inverse 0.6. Another 0.6 seconds finishes it,
 * overshooting leaves the ratio at 1, and Reset returns it to 0.
 */
using Xunit;

public class TimerTests
{
    [Fact]
    public void IsDoneOnceItsTimeIsUpAndStartsOverOnReset()
    {
        Timer timer = new Timer(1f);
        Assert.False(timer.Update(0.4f));
        Assert.Equal(0.4f, timer.Ratio(), 3);
        Assert.Equal(0.6f, timer.InvRatio(), 3);
        Assert.True(timer.Update(0.6f));
        Assert.True(timer.IsDone());
        timer.Update(5f);
        Assert.Equal(1f, timer.Ratio());
        timer.Reset();
        Assert.False(timer.IsDone());
        Assert.Equal(0f, timer.Ratio());
    }
}
