/*
 * Interpolates each channel from _a toward _b, letting _t run past 0 or 1 to extrapolate.
 */
using UnityEngine;

public static class ColourUtils
{
	public static Color LerpNoClamp(Color _a, Color _b, float _t)
	{
		return new Color(_a.r + (_b.r - _a.r) * _t, _a.g + (_b.g - _a.g) * _t, _a.b + (_b.b - _a.b) * _t, _a.a + (_b.a - _a.a) * _t);
	}
}
