using System.Collections.Generic;

/// <summary>
/// A queue that drops its oldest items once it holds more than Limit.
/// </summary>
public class FixedSizedQueue<T> : Queue<T>
{
    public int Limit;

    public FixedSizedQueue(int limit)
    {
        Limit = limit;
    }

    public new void Enqueue(T item)
    {
        base.Enqueue(item);
        while (Count > Limit)
        {
            Dequeue();
        }
    }
}
