using System;

/// <summary>
/// 2D simplex noise in [-1, 1]. The gradient permutation is shuffled from a seed, so the
/// same seed always gives the same field.
/// </summary>
public class SimplexNoiseGenerator
{
    private static readonly int[][] grad3 = {
        new int[] {1, 1, 0}, new int[] {-1, 1, 0}, new int[] {1, -1, 0}, new int[] {-1, -1, 0},
        new int[] {1, 0, 1}, new int[] {-1, 0, 1}, new int[] {1, 0, -1}, new int[] {-1, 0, -1},
        new int[] {0, 1, 1}, new int[] {0, -1, 1}, new int[] {0, 1, -1}, new int[] {0, -1, -1}
    };

    private const float F2 = 0.36602540378f;   // (sqrt(3) - 1) / 2
    private const float G2 = 0.21132486540f;   // (3 - sqrt(3)) / 6

    // 512 entries: a permutation of 0..255 written twice, so indices need no wrapping.
    private int[] perm = new int[512];

    public SimplexNoiseGenerator() : this(0)
    {
    }

    public SimplexNoiseGenerator(int seed)
    {
        int[] p = new int[256];
        for (int i = 0; i < 256; i++)
        {
            p[i] = i;
        }
        Random rnd = new Random(seed);
        for (int i = 255; i > 0; i--)
        {
            int j = rnd.Next(i + 1);
            int t = p[i];
            p[i] = p[j];
            p[j] = t;
        }
        for (int i = 0; i < 512; i++)
        {
            perm[i] = p[i & 255];
        }
    }

    private static int FastFloor(float x)
    {
        int xi = (int)x;
        return x < xi ? xi - 1 : xi;
    }

    private static float Dot(int[] g, float x, float y)
    {
        return g[0] * x + g[1] * y;
    }

    public float Noise(float xin, float yin)
    {
        // Skew into the simplex grid and find the cell.
        float s = (xin + yin) * F2;
        int i = FastFloor(xin + s);
        int j = FastFloor(yin + s);
        float t = (i + j) * G2;
        float x0 = xin - (i - t);
        float y0 = yin - (j - t);

        // Which of the cell's two triangles.
        int i1, j1;
        if (x0 > y0) { i1 = 1; j1 = 0; }
        else { i1 = 0; j1 = 1; }

        float x1 = x0 - i1 + G2;
        float y1 = y0 - j1 + G2;
        float x2 = x0 - 1f + 2f * G2;
        float y2 = y0 - 1f + 2f * G2;

        int ii = i & 255;
        int jj = j & 255;
        int gi0 = perm[ii + perm[jj]] % 12;
        int gi1 = perm[ii + i1 + perm[jj + j1]] % 12;
        int gi2 = perm[ii + 1 + perm[jj + 1]] % 12;

        float n0 = 0f, n1 = 0f, n2 = 0f;
        float t0 = 0.5f - x0 * x0 - y0 * y0;
        if (t0 > 0f) { t0 *= t0; n0 = t0 * t0 * Dot(grad3[gi0], x0, y0); }
        float t1 = 0.5f - x1 * x1 - y1 * y1;
        if (t1 > 0f) { t1 *= t1; n1 = t1 * t1 * Dot(grad3[gi1], x1, y1); }
        float t2 = 0.5f - x2 * x2 - y2 * y2;
        if (t2 > 0f) { t2 *= t2; n2 = t2 * t2 * Dot(grad3[gi2], x2, y2); }

        // Scaled so the result spans about [-1, 1].
        return 70f * (n0 + n1 + n2);
    }
}
