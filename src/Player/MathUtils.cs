/*
 * Rounds a float to six decimals through Math.Round; the float result can only approximate that
 * value.
 */
using System;

public static class MathUtils {
	public static float Round6dec( float value ) {
		return ( float )Math.Round( value, 6 );
	}
}
