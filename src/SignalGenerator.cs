using System;
using UnityEngine;

/// <summary>
/// Periodic waveforms for oscillating bonds and particles and for CRPL's SIGN statement. x is the
/// time (ticks / 30), frequency the cycles per unit of x and phase a fraction of a cycle. Values
/// lie in -1..1, or 0..1 when oneSided.
/// </summary>
public static class SignalGenerator {

	public enum SignalType {
		NONE = 0,
		SINE = 1,
		SQUARE = 2,
		TRIANGLE = 3,
		SAWTOOTH = 4,
		RANDOM = 5,
		CONSTANT = 6
	}

	public static float GetValue(float x, float frequency, float phase, bool oneSided, double randSeed, SignalType type) {
		double cycles = (double)x * frequency + phase;
		double cycle = Math.Floor(cycles);
		// Position inside the current cycle, 0..1.
		float t = (float)(cycles - cycle);
		float v;
		switch (type) {
		case SignalType.SINE:
			v = Mathf.Sin(t * 2f * Mathf.PI);
			break;
		case SignalType.SQUARE:
			v = (t < 0.5f) ? 1f : -1f;
			break;
		case SignalType.TRIANGLE:
			// Starts at 0, peaks at a quarter cycle, bottoms at three quarters, like the sine.
			if (t < 0.25f) {
				v = t * 4f;
			} else if (t < 0.75f) {
				v = 2f - t * 4f;
			} else {
				v = t * 4f - 4f;
			}
			break;
		case SignalType.SAWTOOTH:
			v = t * 2f - 1f;
			break;
		case SignalType.RANDOM:
			// One value per cycle, the same for the same seed and cycle, so replays repeat.
			v = (float)(Noise(randSeed, (long)cycle) * 2.0 - 1.0);
			break;
		case SignalType.CONSTANT:
			v = 1f;
			break;
		default:
			v = 0f;
			break;
		}
		if (oneSided) {
			v = (v + 1f) / 2f;
		}
		return v;
	}

	/// <summary>
	/// A value in 0..1 from the seed and the cycle number, by the same Park–Miller step the game's
	/// Rand uses.
	/// </summary>
	static double Noise(double randSeed, long cycle) {
		long s = (long)(randSeed * 2147483646.0) + 1;
		s = (s + cycle * 7919L) % 2147483647L;
		if (s <= 0) {
			s += 2147483646L;
		}
		for (int i = 0; i < 3; i++) {
			s = (s * 16807L) % 2147483647L;
		}
		return s / 2147483647.0;
	}
}
