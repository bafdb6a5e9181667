/*
 * Estimates from a window of recent detection results whether a person is present, spoofing,
 * peeping or has left, using two probability models. A two-state forward HMM runs over the newest
 * result's status and returns Peep at once when Peep is more likely than Other. Otherwise a
 * three-state Bayesian filter (index 0 Presence, 1 Spoof, 2 Leave) multiplies a likelihood from
 * the share of results with a face by a likelihood from the best face similarity, whose
 * beta-distribution curves SetLikelifood builds from settings. The status changes only when the
 * previous state's posterior falls below one minus PostProbThreshold. One lock guards all mutable
 * state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DetectData;
using BetaDistOperator;
using System.Collections;

namespace Atd1Detector.Results
{
    using static DetectData.RecognizeStatuses;
    using static WeldaLio.Logging;
    internal class ProbModelResults : DefaultDetectResults
    {
        /// <summary>
        /// Timestamp of the newest result already folded into the filter; CalcStatus skips any
        /// window whose oldest entry is not later than this.
        /// </summary>
        private DateTime _unitTime;
        /// <summary>
        /// Likelihood curves over face similarity (exist, faund) and over face-detect rate
        /// (existFd, nonExistFd); SetLikelifood builds all four, and they stay null until it runs.
        /// </summary>
        private Likelifood _existLikelifood;
        private Likelifood _faundLikelifood;
        private Likelifood _existFdLikelifood;
        private Likelifood _nonExistFdLikelifood;
        /// <summary>
        /// Floor for every likelihood and posterior, so the normalizer sn in CalcStatus never
        /// becomes zero and a state pushed near zero can still recover.
        /// </summary>
        double minValue = 2e-10;

        /// <summary>
        /// Representative probability of the latest decision: the Peep posterior, the previous
        /// state's posterior, or the posterior of a newly chosen state.
        /// </summary>
        public double PostProbNow;

        #region double型定義
        /// <summary>
        /// Prior of the three-state filter, overwritten by each posterior; indices 0 Presence, 1
        /// Spoof, 2 Leave, as in the switches of CalcStatus.
        /// </summary>
        private readonly double[] _prevProb = new double[3];

        private readonly double[] _likelifood = new double[3];

        private readonly double[] _postProb = new double[3];
        #endregion
        #region 遷移確率
        /// <summary>
        /// Hidden states of the peep HMM; both tables below are indexed by these names first.
        /// </summary>
        private readonly string[] _hmmState = { "Peep", "Other" };

        /// <summary>
        /// Probability of moving from the outer key's state to the inner key's state; each row sums
        /// to one.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, double>> _peepTransitionProbTable = new Dictionary<string, Dictionary<string, double>>
        {
            {
                "Peep", new Dictionary<string, double>()
                {
                    {"Peep", 0.7083333333333334},
                    {"Other", 0.2916666666666667}
                }
            },
            {
                "Other", new Dictionary<string, double>()
                {
                    {"Peep", 0.2222222222222222},
                    {"Other", 0.7777777777777778}
                }
            }
        };

        /// <summary>
        /// Probability of each observed status given the hidden state; each row sums to one.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, double>> _peepEmissionProbTabel = new Dictionary<string, Dictionary<string, double>>()
        {
            {
                "Peep", new Dictionary<string, double>()
                {
                    {"Presence", 0.2413793103448276},
                    {"Spoof", 0.20689655172413793},
                    {"Leave", 0.20689655172413793},
                    {"Peep", 0.3448275862068966}
                }
            },
            {
                "Other", new Dictionary<string, double>()
                {
                    {"Presence", 0.2777777777777778},
                    {"Spoof", 0.2777777777777778},
                    {"Leave", 0.3333333333333333},
                    {"Peep", 0.1111111111111111}
                }
            }
        };

        /// <summary>
        /// Current Peep/Other belief; ResetPrevProb fills both keys, which CalcForwardHmm reads
        /// before its first update.
        /// </summary>
        private Dictionary<string,double> _peepProbHmm= new Dictionary<string,double>();
        #endregion

        /// <summary>
        /// Only these statuses feed the HMM; a newest result with any other status skips the peep
        /// check.
        /// </summary>
        private readonly Dictionary<RecognizeStatuses, string> _stateKey = new Dictionary<RecognizeStatuses, string>
        {
            {Presence, "Presence"},
            {Spoof, "Spoof"},
            {Leave, "Leave"},
            {Peep, "Peep"}
        };

        private readonly object _thislock = new object();


        //リセット機能
        public void ResetPrevProb()
        {
            // Restores a uniform three-state prior and the HMM's starting belief, and sets
            // _unitTime to now so a window whose oldest entry predates the reset is skipped.
            lock (_thislock)
            {
                _prevProb[0] = 0.3333333333333333;
                _prevProb[1] = 0.3333333333333333;
                _prevProb[2] = 0.3333333333333333;

                _peepProbHmm["Peep"] = 0.3611111111111111;
                _peepProbHmm["Other"] = 0.6388888888888888;

                _unitTime = DateTime.Now;
                PostProbNow = 0.3333333333333333;
            }
        }

        public ProbModelResults()
        {
            // The likelihoods must exist before the first CalcStatus, and ResetPrevProb seeds both
            // the prior and the HMM keys.
            SetLikelifood();
            ResetPrevProb();
        }

        public ProbModelResults(DefaultDetectResults defaultDetectResults) : base(defaultDetectResults)
        {
            SetLikelifood();
            ResetPrevProb();
        }

        //尤度を定義(人が前方にいるときには尤度が高い時に発火するような動き)
        public void SetLikelifood()
        {
            // Settings are read at call time, so changed settings take effect only after this runs
            // again.
            lock (_thislock)
            {
                double[] existBetaParam;
                double[] faundBetaParam = new double[2];

                //いい自分を見つけた時にいい値が出る条件を算出
                var faceSf = GetBataDistSiftValue(Properties.Settings.Default.MinFaceSimilarity);

                // The faund curve takes its parameters straight from settings, while the exist
                // curve's parameters are shifted by the polynomial value of MinFaceSimilarity.
                if (Properties.Settings.Default.IsUsePrivateDistFlag)
                {
                    faundBetaParam[0] = Properties.Settings.Default.PrivateFaundAlpha;
                    faundBetaParam[1] = Properties.Settings.Default.PrivateFaundBeta;
                    existBetaParam = BetaDistOperatorCs.GetBetaParamByShift(faceSf, new[] { Properties.Settings.Default.PrivateExistAlpha, Properties.Settings.Default.PrivateExistBeta });
                }
                else
                {
                    faundBetaParam[0] = Properties.Settings.Default.GeneralFaundAlpha;
                    faundBetaParam[1] = Properties.Settings.Default.GeneralFaundBeta;
                    existBetaParam = BetaDistOperatorCs.GetBetaParamByShift(faceSf, new[] { Properties.Settings.Default.GeneralExistAlpha, Properties.Settings.Default.GeneralExistBeta });
                }

                // Peak of the faund density and the similarities where the two densities cross.
                var faundPeak = BetaDistOperatorCs.GetPeakPoint(faundBetaParam)[0];
                var crossPoints = BetaDistOperatorCs.GetCrossPointByAnotoherDist(existBetaParam, faundBetaParam);

                //いい自分を見つけた時にいい値が出る条件を少しだけ安定させる
                var existLowerLimit = (crossPoints.Count(x => x < faundPeak) != 0) ? crossPoints.Where(x => x < faundPeak).Max() : 0;

                // Below the largest crossing under the faund peak (0 if there is none), both
                // similarity likelihoods are pinned to minValue; above it exist averages the two
                // densities, so it exceeds faund exactly where the exist density outweighs the
                // faund density.
                _faundLikelifood = new Likelifood(x => x < existLowerLimit ? minValue : BetaDistOperatorCs.GetBetaDist(faundBetaParam)(x));
                _existLikelifood = new Likelifood(x => x < existLowerLimit ? minValue : (BetaDistOperatorCs.GetBetaDist(existBetaParam)(x) / 2.0 + BetaDistOperatorCs.GetBetaDist(faundBetaParam)(x) / 2.0));

                // For detect rate r, nonExist is 1.5 − r and exist reduces to 1.15 − 0.3r: r = 0
                // gives 1.15 against 1.5, favouring Leave, and r = 1 gives 0.85 against 0.5,
                // favouring the face states.
                _nonExistFdLikelifood = new Likelifood((x => -1 * x + 1.5));
                _existFdLikelifood = new Likelifood((x => (-1 * x + 1.5) / 2 + (0.4 * x + 0.8) / 2));
            }
        }

        protected override RecognizeStatuses CalcStatus(RecognizeStatuses prev)
        {
            lock (_thislock)
            {
                // The early exits change nothing but _unitTime; the filter runs only when even the
                // oldest entry is later than the last processed result.
                var count = this.Count();
                // A single result only sets the baseline timestamp and keeps the status.
                if (Count == 1)
                {
                    _unitTime = this.Last().TimeStamp;
                    return prev;
                }

                if (count == 0 || _unitTime >= this.First().TimeStamp)
                {
                    return prev;
                }
                //ステータスをセット　タイムスタンプをセット
                var neoStatus = this.Last();
                _unitTime = neoStatus.TimeStamp;


                
                if (_stateKey.ContainsKey(neoStatus.Status))
                {
                    string observationResult = _stateKey[neoStatus.Status];
                    // From the reset belief (Peep 0.361, Other 0.639), one Peep observation gives
                    // about 0.137 against 0.067 before normalising, so Peep is about 0.67 and Peep
                    // is returned at once.
                    _peepProbHmm = CalcForwardHmm(observationResult, _peepProbHmm);
                    //peep判定
                    if (_peepProbHmm["Other"] < _peepProbHmm["Peep"])
                    {
                        PostProbNow = _peepProbHmm["Peep"];
                        // A previous Spoof is kept rather than replaced by Peep.
                        return prev == Spoof ? prev : Peep;
                    }
                }

                //人の割合　= 直近N回の人がいる判定回数÷直近N回の判定回数
                double faceDetectRate = this.Count(result => result.Status == Presence || result.Status == Spoof) / (double)count;

                // With no face in any result there is no similarity to weigh, so only the
                // detect-rate likelihood is used.
                if (faceDetectRate == 0)
                {
                    for (int i = 0; i < _likelifood.Length; i++) _likelifood[i] = Math.Max(GetFdLikelifood(faceDetectRate, i), minValue);
                }
                else
                {
                    //人が映っている時には尤度に加えて画像類似度を加味
                    //人があいた瞬間に前方の状態になるのを防ぐため画像類似度がnullの場合はログに吐かずに前周期の状態を維持する
                    double maxSim = this.Where(result => result.Faces.Count() == 1)
                        .Max(result => !result.Faces.Last().Similarities.Any() ? -1 : result.Faces.Last().Similarities.Values.Max());

                    //okao等で計算した類似度に1を入力した際にNaNが送出されるため999とすることでNanを防ぐ
                    if (maxSim > 0.999)
                    {
                        maxSim = 0.999;
                    }

                    //類似度がおかしい場合には前周期の値を維持する
                    if (maxSim <= 0.0)
                    {
                        return prev;
                    }

                    //Hmmに追加して尤度を計算(時刻t+1の更新)

                    for (int i = 0; i < _likelifood.Length; i++) _likelifood[i] = Math.Max(GetFdLikelifood(faceDetectRate, i) * GetFrLikelifood(maxSim, i), minValue);
                }
                //確率を算出
                double sn = _likelifood.Select((t, stateIndex) => _prevProb[stateIndex] * t).Sum();
                // Bayes step: each posterior is prior times likelihood divided by sn, and it
                // becomes the next prior. Example: a uniform prior with rate 0 gives likelihoods
                // 1.15, 1.15, 1.5, sn ≈ 1.267 and posteriors ≈ 0.303, 0.303, 0.395, so Leave is
                // the most likely state.
                for (int i = 0; i < _likelifood.Length; i++)
                {
                    _postProb[i] = Math.Max(_prevProb[i] * _likelifood[i] / sn, minValue);
                    _prevProb[i] = _postProb[i];
                }

                //最大確率を記録
                var nextState = Array.IndexOf(_postProb, _postProb.Max());

                //存在確率がもっとも高い確率を代表値とする
                switch (prev)
                {
                    // Reports the previous state's posterior; for Peep or any other previous
                    // status, PostProbNow keeps its earlier value.
                    case Presence:
                        PostProbNow = _postProb[0];
                        break;
                    case Spoof:
                        PostProbNow = _postProb[1];
                        break;
                    case Leave:
                        PostProbNow = _postProb[2];
                        break;
                }
                int prevIndex;
                //前周期が退出している時や初期化中の時は存在推定値が閾値を超えたタイミングで状態を遷移させる
                switch (prev)
                {
                    // Peep shares Spoof's index; any other status gives -1.
                    case Presence:
                        prevIndex = 0;
                        break;
                    case Spoof:
                        prevIndex = 1;
                        break;
                    case Peep:
                        prevIndex = 1;
                        break;
                    case Leave:
                        prevIndex = 2;
                        break;
                    default:
                        prevIndex = -1;
                        break;
                }

                // Without a known previous state, a change needs the most likely state to reach at
                // least 0.5.
                if (prevIndex == -1 && _postProb[nextState] < 0.5)
                {
                    return prev;
                }

                //現在の確率値が50%以上これまでストックしてきた確率値の50%(％はしきい値で略)を超えた時に発火
                if (prevIndex == -1 || _postProb[prevIndex] < 1.0 - Properties.Settings.Default.PostProbThreshold)
                {
                    //状態遷移をした時には確率を記録しておく
                    //確率を代表値とする
                    PostProbNow = _postProb[nextState];
                    // The state changes once the previous state's posterior drops below 1 −
                    // PostProbThreshold; with a threshold of 0.8, Presence is left only below 0.2.
                    // The chosen state may equal the previous one, and Array.IndexOf takes the
                    // first of tied maxima, so a Presence/Spoof tie goes to Presence.
                    switch (nextState)
                    {
                        case 0:
                            return Presence;
                        case 1:
                            return Spoof;
                        case 2:
                            return Leave;
                    }
                }
                // Otherwise the current state holds even when another state has a higher
                // posterior.
                return prev;
            }
        }

        /// <summary>
        /// Presence uses the exist similarity curve, Spoof and Leave share the faund curve, and any
        /// other index gives -1; it is called only inside CalcStatus's lock.
        /// </summary>
        private double GetFrLikelifood(double maxSim, int stateIndex)
        {
            switch (stateIndex)
            {
                case 0:
                    return _existLikelifood.GetLikelifood(maxSim);
                case 1:
                case 2:
                    return _faundLikelifood.GetLikelifood(maxSim);
                default:
                    return -1;
            }
        }

        //尤度を計算(人がいるかいないかの範囲で表現したい時でかつこれまで同様事前分布が変取れてくる場合)
        private double GetFdLikelifood(double faceDetectRate, int stateIndex)
        {
            // Presence and Spoof share the exist detect-rate curve; every other index uses
            // nonExist.
            switch (stateIndex)
            {
                case 0:
                case 1:
                    return _existFdLikelifood.GetLikelifood(faceDetectRate);
                default:
                    return _nonExistFdLikelifood.GetLikelifood(faceDetectRate);
            }
        }

        //前方分布更新
        private Dictionary<string,double> CalcForwardHmm(string observationResult, IDictionary<string, double> priorProb)
        {
            // One forward step: for each state, sum the transition probability from every state
            // times that state's prior, multiply by the emission of the observation, then
            // normalise so Peep and Other sum to one. The result is a new dictionary and the prior
            // is not modified.
            var res = new Dictionary<string, double>() { { "Peep", 0 }, { "Other", 0 } };
            foreach (var im in _hmmState)
            {
                var sum = 0.0;
                foreach (var stateIm in _hmmState)
                {
                    sum += _peepTransitionProbTable[stateIm][im] * priorProb[stateIm];
                }
                res[im] = _peepEmissionProbTabel[im][observationResult] * sum;
            }
            var ssum = res.Sum(x => x.Value);

            foreach (var s in _hmmState)
            {
                res[s] = res[s] / ssum;
            }
            return res;
        }

        /// <summary>
        /// Sixth-degree polynomial in similarity; its value is the shift SetLikelifood passes to
        /// GetBetaParamByShift.
        /// </summary>
        public static double GetBataDistSiftValue(double similarity)
        {
            return (-16045.074679159372) * Math.Pow(similarity, 6) + (45495.877556577775498) * Math.Pow(similarity, 5) - 53081.31816668235027 * Math.Pow(similarity, 4) + 32600.479282183284876 * Math.Pow(similarity, 3) - 11117.923887028900966 * Math.Pow(similarity, 2) + 2000.0234249651861595 * similarity - 149.06555748582068061;
        }
    }
}
