using System;

/// <summary>
/// 2D and 3D simplex noise in [-1, 1]. The gradient permutation is shuffled from a seed, so the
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
    private const float F3 = 1f / 3f;
    private const float G3 = 1f / 6f;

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

    private static float Dot(int[] g, float x, float y, float z)
    {
        return g[0] * x + g[1] * y + g[2] * z;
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

    public float Noise(float xin, float yin, float zin)
    {
        float s = (xin + yin + zin) * F3;
        int i = FastFloor(xin + s);
        int j = FastFloor(yin + s);
        int k = FastFloor(zin + s);
        float t = (i + j + k) * G3;
        float x0 = xin - (i - t);
        float y0 = yin - (j - t);
        float z0 = zin - (k - t);

        // Which of the cell's six tetrahedra.
        int i1, j1, k1, i2, j2, k2;
        if (x0 >= y0)
        {
            if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
            else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
        }
        else
        {
            if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
            else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
            else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
        }

        float x1 = x0 - i1 + G3, y1 = y0 - j1 + G3, z1 = z0 - k1 + G3;
        float x2 = x0 - i2 + 2f * G3, y2 = y0 - j2 + 2f * G3, z2 = z0 - k2 + 2f * G3;
        float x3 = x0 - 1f + 3f * G3, y3 = y0 - 1f + 3f * G3, z3 = z0 - 1f + 3f * G3;

        int ii = i & 255;
        int jj = j & 255;
        int kk = k & 255;
        int gi0 = perm[ii + perm[jj + perm[kk]]] % 12;
        int gi1 = perm[ii + i1 + perm[jj + j1 + perm[kk + k1]]] % 12;
        int gi2 = perm[ii + i2 + perm[jj + j2 + perm[kk + k2]]] % 12;
        int gi3 = perm[ii + 1 + perm[jj + 1 + perm[kk + 1]]] % 12;

        float n0 = 0f, n1 = 0f, n2 = 0f, n3 = 0f;
        float t0 = 0.6f - x0 * x0 - y0 * y0 - z0 * z0;
        if (t0 > 0f) { t0 *= t0; n0 = t0 * t0 * Dot(grad3[gi0], x0, y0, z0); }
        float t1 = 0.6f - x1 * x1 - y1 * y1 - z1 * z1;
        if (t1 > 0f) { t1 *= t1; n1 = t1 * t1 * Dot(grad3[gi1], x1, y1, z1); }
        float t2 = 0.6f - x2 * x2 - y2 * y2 - z2 * z2;
        if (t2 > 0f) { t2 *= t2; n2 = t2 * t2 * Dot(grad3[gi2], x2, y2, z2); }
        float t3 = 0.6f - x3 * x3 - y3 * y3 - z3 * z3;
        if (t3 > 0f) { t3 *= t3; n3 = t3 * t3 * Dot(grad3[gi3], x3, y3, z3); }

        return 32f * (n0 + n1 + n2 + n3);
    }
}
