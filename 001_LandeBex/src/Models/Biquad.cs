using OxyPlot.Series;
using System;
using System.Collections.Generic;

namespace LandeBex.Models
{
    /// <summary>
    /// Describes a Biquad filter conisting of coefficients: b_0, b_1, b_2, a_0, a_1 and a_2.
    /// </summary>
    [Serializable]
    public class Biquad
    {
        #region properties
        /// <summary>
        /// Backing field for b_0
        /// </summary>
        private double b_0;
        /// <summary>
        /// Backing field for b_1
        /// </summary>
        private double b_1;
        /// <summary>
        /// Backing field for b_2
        /// </summary>
        private double b_2;
        /// <summary>
        /// Backing field for a_0
        /// </summary>
        private double a_0;
        /// <summary>
        /// Backing field for a_1
        /// </summary>
        private double a_1;
        /// <summary>
        /// Backing field for a_2
        /// </summary>
        private double a_2;

        /// <summary>
        /// coefficient b_0
        /// </summary>
        public double B_0
        {
            // Coefficients are read-only from outside and change only through the constructor or
            // setCoeffs.
            get { return this.b_0; }
        }

        /// <summary>
        /// coefficient b_1
        /// </summary>
        public double B_1
        {
            get { return this.b_1; }
        }

        /// <summary>
        /// coefficient b_2
        /// </summary>
        public double B_2
        {
            get { return this.b_2; }
        }

        /// <summary>
        /// coefficient a_0
        /// </summary>
        public double A_0
        {
            get { return this.a_0; }
        }

        /// <summary>
        /// coefficient a_1
        /// </summary>
        public double A_1
        {
            get { return this.a_1; }
        }

        /// <summary>
        /// coefficient a_2
        /// </summary>
        public double A_2
        {
            get { return this.a_2; }
        }
        #endregion
        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="b_0"></param>
        /// <param name="b_1"></param>
        /// <param name="b_2"></param>
        /// <param name="a_0"></param>
        /// <param name="a_1"></param>
        /// <param name="a_2"></param>
        public Biquad(double b_0, double b_1, double b_2, double a_0, double a_1, double a_2)
        {
            this.b_0 = b_0;
            this.b_1 = b_1;
            this.b_2 = b_2;
            this.a_0 = a_0;
            this.a_1 = a_1;
            this.a_2 = a_2;
        }

        /// <summary>
        /// Constructor only for xml serialisation
        /// </summary>
        public Biquad()
        {
        }
        #endregion
        #region functions

        /// <summary>
        /// convert this obiect into string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Values are divided by a_0 so that a_0 reads 1. If a_0 is 0 the doubles become
            // Infinity or NaN rather than throwing.
            List<string> strings = new List<string>();
            // Numbers use the current culture, so the decimal separator can be a comma.
            strings.Add("b_0: " + (this.b_0 / this.a_0).ToString());
            strings.Add("b_1: " + (this.b_1 / this.a_0).ToString());
            strings.Add("b_2: " + (this.b_2 / this.a_0).ToString());
            strings.Add("a_0: " + (this.a_0 / this.a_0).ToString());
            strings.Add("a_1: " + (this.a_1 / this.a_0).ToString());
            strings.Add("a_2: " + (this.a_2 / this.a_0).ToString());
            string output = "";
            foreach (string s in strings)
            {
                output += s + System.Environment.NewLine;
            }
            return output;
        }

        /// <summary>
        /// convert this obiect in original string without normalizing
        /// </summary>
        /// <returns></returns>
        public string ToStringOriginal()
        {
            List<string> strings = new List<string>();
            strings.Add("b_0: " + (this.b_0).ToString());
            strings.Add("b_1: " + (this.b_1).ToString());
            strings.Add("b_2: " + (this.b_2).ToString());
            strings.Add("a_0: " + (this.a_0).ToString());
            strings.Add("a_1: " + (this.a_1).ToString());
            strings.Add("a_2: " + (this.a_2).ToString());
            string output = "";
            foreach (string s in strings)
            {
                output += s + System.Environment.NewLine;
            }
            return output;
        }

        /// <summary>
        /// set the coefficients
        /// </summary>
        /// <param name="b_0"></param>
        /// <param name="b_1"></param>
        /// <param name="b_2"></param>
        /// <param name="a_0"></param>
        /// <param name="a_1"></param>
        /// <param name="a_2"></param>
        public void setCoeffs(double b_0, double b_1, double b_2, double a_0, double a_1, double a_2)
        {
            this.b_0 = b_0;
            this.b_1 = b_1;
            this.b_2 = b_2;
            this.a_0 = a_0;
            this.a_1 = a_1;
            this.a_2 = a_2;
        }
        #endregion

        /// <summary>
        /// converts this object to a string which can be transmitted over ethernet
        /// </summary>
        /// <returns></returns>
        public string toEthernetString()
        {
            {
                // Sends five values divided by a_0 and leaves out a_0, since after scaling it is 1.
                // Numbers are written with the current culture, so a comma decimal separator would
                // clash with nothing but can differ from '.'.
                return (this.b_0 / this.a_0) + ";" + (this.b_1 / this.a_0) + ";" + (this.b_2 / this.a_0) + ";" + (this.a_1 / this.a_0) + ";" + (this.a_2 / this.a_0);
            }         
        }
    }
}
