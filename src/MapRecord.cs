/// <summary>
/// One record of the mission heap's map list: sixteen values named after the XML elements they
/// come from, in the order MissionHeapPanel reads them.
/// </summary>
public class MapRecord<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>
{
	public T1 i;
	public T2 t;
	public T3 g;
	public T4 a;
	public T5 l;
	public T6 w;
	public T7 h;
	public T8 e;
	public T9 o;
	public T10 s;
	public T11 d;
	public T12 r;
	public T13 n;
	public T14 p;
	public T15 u;
	public T16 f;

	public MapRecord(T1 i, T2 t, T3 g, T4 a, T5 l, T6 w, T7 h, T8 e, T9 o, T10 s, T11 d, T12 r, T13 n, T14 p, T15 u, T16 f)
	{
		this.i = i; this.t = t; this.g = g; this.a = a; this.l = l; this.w = w; this.h = h; this.e = e;
		this.o = o; this.s = s; this.d = d; this.r = r; this.n = n; this.p = p; this.u = u; this.f = f;
	}
}
