using Xunit;

// Issue 5: the debug trace queue keeps only its newest Limit items.
public class FixedSizedQueueTests
{
    [Fact]
    public void EnqueuePastLimitDropsTheOldest()
    {
        FixedSizedQueue<string> q = new FixedSizedQueue<string>(3);
        foreach (string s in new[] { "a", "b", "c", "d", "e" })
            q.Enqueue(s);
        Assert.Equal(new[] { "c", "d", "e" }, q.ToArray());
    }
}
