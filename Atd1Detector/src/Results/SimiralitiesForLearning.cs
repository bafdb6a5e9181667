/*
 * Keeps a rolling store of similarity values, capped at 1000 by EnQueue, that can be saved to and
 * reloaded from a Shift_JIS text file with one number per line. Learning fits a beta distribution
 * to the stored values and returns its two parameters. Load replaces the whole queue with the
 * file's contents, and both Load and Save log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using WeldaLio;

namespace Atd1Detector.Results
{
    using static WeldaLio.Logging;
    class SimiralitiesForLearning
    {
        private Queue<double> _queue;
        private int MaxNum = 1000;
        public SimiralitiesForLearning()
        {
            _queue = new Queue<double>();
        }

        public double[] GetQueueByArray()
        {
            return _queue.ToArray();
        }

        public void EnQueue(double value)
        {
            _queue.Enqueue(value);

            // Drops the oldest value once the count passes MaxNum, so at most 1000 remain after
            // each call.
            if (_queue.Count > MaxNum)
                _queue.Dequeue();
        }

        public void Load(string filepath)
        {
            try
            {
                string strAll;
                using (var file = new StreamReader(filepath, System.Text.Encoding.GetEncoding("Shift_JIS")))
                {
                    strAll = file.ReadToEnd();
                }

                // Splits on CRLF only, the line end Save writes; a malformed number throws
                // and leaves the queue unchanged.
                var arrayReadText =
                    Array.ConvertAll(strAll.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries), Convert.ToDouble);

                // Loaded values are not trimmed to MaxNum; a longer file keeps all of its values
                // until EnQueue drops them one per call.
                _queue = new Queue<double>(arrayReadText);
            }catch(Exception e)
            {
                Logging.error("cant load Simirality："+e.Message);
            }
        }

        public void Save(string filepath)
        {
            try
            {
                //読み込んだファイルに書き込み
                using (var file = new StreamWriter(filepath,false, System.Text.Encoding.GetEncoding("Shift_JIS")) { NewLine = "\r\n" })
                {
                    // Overwrites the file and writes values oldest first, the same order Load
                    // restores.
                    foreach (var d in _queue)
                    {
                        file.WriteLine(d);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.error(e.Message);
            }
        }

        /// <summary>
        /// 蓄積した類似度にベータ分布を当てはめる (alpha, beta)
        /// </summary>
        public double[] Learning()
        {
            return BetaDistOperator.BetaDistOperatorCs.Fitting(GetQueueByArray());
        }
    }
}
