using System.Collections.Generic;

/// <summary>
/// An immutable pair with value equality, usable as a dictionary or set key. x and y are the same
/// values as Item1 and Item2.
/// </summary>
public class Tuple<T1, T2>
{
    public readonly T1 x;
    public readonly T2 y;

    public Tuple(T1 x, T2 y)
    {
        this.x = x;
        this.y = y;
    }

    public T1 Item1
    {
        get { return x; }
    }

    public T2 Item2
    {
        get { return y; }
    }

    public override bool Equals(object obj)
    {
        Tuple<T1, T2> other = obj as Tuple<T1, T2>;
        if (other == null)
        {
            return false;
        }
        return EqualityComparer<T1>.Default.Equals(x, other.x) && EqualityComparer<T2>.Default.Equals(y, other.y);
    }

    public override int GetHashCode()
    {
        int h1 = x == null ? 0 : EqualityComparer<T1>.Default.GetHashCode(x);
        int h2 = y == null ? 0 : EqualityComparer<T2>.Default.GetHashCode(y);
        return h1 * 31 + h2;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
