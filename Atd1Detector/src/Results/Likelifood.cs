/*
 * Wraps a double-to-double function given at construction and evaluates it on request;
 * TestLikelifood writes its values as tab-separated lines to a Shift_JIS text file.
 */
using System;
using System.IO;
using System.Text;

namespace Atd1Detector.Results
{
    class Likelifood
    {
        private readonly Func<double, double> _likelifood;

        public Likelifood()
        {
            _likelifood = null;
        }

        public Likelifood(Func<double, double> likelifood)
        {
            _likelifood = likelifood;
        }

        public double GetLikelifood(double x)
        {
            return _likelifood(x);
        }

        public void TestLikelifood()
        {
            using (StreamWriter sw = new StreamWriter("test.txt", false, Encoding.GetEncoding("Shift_JIS")))
            {
                // Inputs step from 0 by 0.01 up to about 0.99, with accumulated floating-point
                // error in the printed inputs; the file path is relative to the working directory.
                for (double i = 0; i < 1; i += 0.01) sw.WriteLine(string.Format("{0}\t{1}", i, _likelifood(i)));

                sw.Flush();
                sw.Close();
            }
        }
    }
}
