using System;

/// <summary>
/// The float helpers the game's scripts use for their fades, timers and pulses.
/// </summary>
public static class MathProject
{
	/// <summary>
	/// Equal within a small relative tolerance (at least 8 float epsilons), so a fade that has reached 0 or 1 by
	/// clamping compares equal.
	/// </summary>
	public static bool Approximately(float a, float b)
	{
		return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
	}

	public static float Clamp01(float value)
	{
		return value < 0f ? 0f : (value > 1f ? 1f : value);
	}

	/// <summary>
	/// t is clamped to [0, 1].
	/// </summary>
	public static float Lerp(float a, float b, float t)
	{
		return a + (b - a) * Clamp01(t);
	}

	public static float Max(float a, float b)
	{
		return a > b ? a : b;
	}

	public static float Min(float a, float b)
	{
		return a < b ? a : b;
	}

	/// <summary>
	/// Wraps value into [0, length): with a length of 2 PI, a pulse timer keeps cycling without growing.
	/// </summary>
	public static float Repeat(float value, float length)
	{
		return Math.Min(Math.Max(value - (float)Math.Floor(value / length) * length, 0f), length);
	}
}
