using System;

namespace Reader
{
    /// <summary>
    /// Converts a setting (0 - 1) to a value, with the parameters (min, max, factor, offset).
    /// </summary>
    public delegate float ConversionFunction(float value, Tuple<float, float, float, float> parameters);
}
