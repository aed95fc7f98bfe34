/*
 * Returns a decimal's scale, the digits kept after the point: 1.50m gives 2.
 */
using System;

namespace ObbeNia
{
    public static class DecimalExtension
    {
        public static int GetDecimalPlaces(this decimal value)
        {
            return BitConverter.GetBytes(Decimal.GetBits(value)[3])[2];
        }
    }
}
