// Stand-in for DSPLib's DSP.Window: the coefficients of a window function. Only the Hamming window
// is used; its values come from MathNet.Numerics (symmetric Hamming window of the given length).
using System;

namespace DSPLib
{
    public static class DSP
    {
        public static class Window
        {
            public enum Type
            {
                Hamming
            }

            public static double[] Coefficients(Type windowType, uint points)
            {
                switch (windowType)
                {
                    case Type.Hamming:
                        return MathNet.Numerics.Window.Hamming((int)points);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(windowType));
                }
            }
        }
    }
}
