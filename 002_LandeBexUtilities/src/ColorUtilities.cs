using System;
using System.Windows.Media;

namespace LandeBex.Utilities
{
    //maps a number to a color
    public static class ColorUtilities
    {
        /// <summary>
        /// Numbers 1 to 8 always give the same fixed colour; any other number, including 0 and
        /// negatives, gets a new random colour on every call.
        /// </summary>
        public static Color NumberToColor(int number)
        {
            switch (number)
            {
                case 1:
                    return Colors.Red;
                case 2:
                    return Colors.Green;
                case 3:
                    return Colors.Blue;
                case 4:
                    return Colors.Yellow;
                case 5:
                    return Colors.Orange;
                case 6:
                    return Colors.Aquamarine;
                case 7:
                    return Colors.Olive;
                case 8:
                    return Colors.BlueViolet;
                default:
                    return GetRandomColor();
            }
        }

        /// <summary>
        /// One shared generator, so calls made close together do not repeat the same seed and
        /// colour.
        /// </summary>
        private static readonly Random Random = new Random();
        private static Color GetRandomColor()
        {
            return Color.FromRgb(Convert.ToByte(Random.Next(256)), Convert.ToByte(Random.Next(256)), Convert.ToByte(Random.Next(256)));
        }
    }
}
