/*
 * Tests the private phase-unwrapping methods of ConversionUtilities through reflection, and the
 * matrix row and column and FindClosestIndex extensions. Unwrap looks up an instance method by
 * name, calls it on a fresh object and rethrows the inner exception. That lets a test assert the
 * method's own exception type rather than TargetInvocationException.
 */
using System;
using System.Linq;
using System.Reflection;
using LandeBex.Utilities;
using Xunit;

namespace LandeBex.Tests
{
    public class UtilitiesTests
    {
        private static double[] Unwrap(string method, double[] p)
        {
            // Only non-public instance methods are searched; if no method has that name, m is null
            // and the Invoke call throws NullReferenceException.
            var m = typeof(ConversionUtilities).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            try { return (double[])m.Invoke(new ConversionUtilities(), new object[] { p }); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        [Fact]
        public void UnwrapRadiansRemovesTheJumpAcrossPi()
        {
            // -3.0 lies 6.0 below 3.0, a drop of more than π, so 2π is added to give 2π - 3.0 ≈
            // 3.283; the same offset carries on to -2.9.
            var p = Unwrap("unwrapRadians", new[] { 3.0, -3.0, -2.9 });
            Assert.Equal(3.0, p[0]);
            Assert.Equal(2 * Math.PI - 3.0, p[1], 9);
            Assert.Equal(2 * Math.PI - 2.9, p[2], 9);
        }

        [Fact]
        public void UnwrapDegreeRemovesTheJumpAcross180()
        {
            var p = Unwrap("unwrapDegree", new[] { 170.0, -170.0, 10.0 });
            // The drop from 170 to -170 is 340, so 360 is added and gives 190. The step from -170
            // to 10 is exactly 180 and gets no further correction, so the 360 offset carries on
            // and 10 becomes 370.
            Assert.Equal(new[] { 170.0, 190.0, 370.0 }, p);
        }

        [Fact]
        public void UnwrapNeedsAtLeastOneSample()
        {
            // Empty input throws IndexOutOfRangeException instead of returning an empty array.
            Assert.Throws<IndexOutOfRangeException>(() => Unwrap("unwrapRadians", new double[0]));
        }

        [Fact]
        public void ColumnAndRowOfAMatrix()
        {
            var m = new double[,] { { 1, 2, 3 }, { 4, 5, 6 } };
            // Indices are zero-based: column 1 takes the second element of each row, and row 1 is
            // the whole second row.
            Assert.Equal(new[] { 2.0, 5.0 }, m.GetColumn<double>(1).ToArray());
            Assert.Equal(new[] { 4.0, 5.0, 6.0 }, m.GetRow(1).ToArray());
            // Index 3 is past the last of the three columns and throws.
            Assert.Throws<IndexOutOfRangeException>(() => m.GetColumn(3).ToArray());
        }

        [Fact]
        public void FindClosestIndexKeepsTheFirstTie()
        {
            var f = new[] { 100.0, 200.0, 300.0, 200.0 };
            // 210 is 10 from both 200s and 90 from 300, so the first 200, at index 1, wins over
            // index 3; an empty array gives -1.
            Assert.Equal(1, Extensions.FindClosestIndex<double, double>(210, f, (a, b) => Math.Abs(a - b)));
            Assert.Equal(-1, Extensions.FindClosestIndex<double, double>(1, new double[0], (a, b) => Math.Abs(a - b)));
        }
    }
}
