using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using DetectData;

namespace Atd1Detector
{
    /// <summary>
    /// Camera-backed face registration and recognition device; raises PropertyChanged for its
    /// bindable state.
    /// </summary>
    public interface IDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// デバイス名
        /// </summary>
        string DeviceName { get; }
        /// <summary>
        /// カメラデバイス名
        /// </summary>
        string CameraDeviceName { get; }
        /// <summary>
        /// 開始
        /// </summary>
        void Start();
        /// <summary>
        /// 開始
        /// </summary>
        /// <param name="evidenceResolution">証跡解像度</param>
        void Start(System.Drawing.Size evidenceResolution);
        /// <summary>
        /// 停止
        /// </summary>
        void Stop();

        /// <summary>
        /// 稼動中判定
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// イメージ
        /// </summary>
        BitmapSource ImageSource { get; }
        /// <summary>
        /// フェイスイメージ
        /// </summary>
        KeyValuePair<string, BitmapSource> RegistFace { get; set; }

        /// <summary>
        /// Removes the registered face with this feature id; the result reports success.
        /// </summary>
        bool RemoveFace(string featureId);

        /// <summary>
        /// Persists the current registrations; the result reports success.
        /// </summary>
        bool SaveRegists();

        /// <summary>
        /// Reinitialises the registration store; the result reports success.
        /// </summary>
        bool InitRegists();

        /// <summary>
        /// Removes all registrations; the result reports success.
        /// </summary>
        bool ClearRegists();

        /// <summary>
        /// Identifiers of registered faces, as used by RemoveFace.
        /// </summary>
        IEnumerable<string> FeatureIds { get; }

        /// <summary>
        /// Face cut from the latest frame.
        /// </summary>
        BitmapSource CurrentFace { get; }

        /// <summary>
        /// Registered face matched to the current one.
        /// </summary>
        BitmapSource CurrentDictionaryFace { get; }


        /// <summary>
        /// Faces found in the latest detection.
        /// </summary>
        IEnumerable<IDetectFace> Faces { get; }

        /// <summary>
        /// 認証状態
        /// </summary>
        RecognizeStatuses RecognizeStatus { get; }
        /// <summary>
        /// Windows取得
        /// </summary>
        /// <param name="id">ウインドウ識別用ID</param>
        /// <returns></returns>
        Window GetPluginSettingWindow(int id = 0);
        /// <summary>
        /// 撮影可能
        /// </summary>
        bool CanUse { get; }
        /// <summary>
        /// 撮影状態
        /// </summary>
        string RecognitionStats { get; }
        /// <summary>
        /// 動作モード
        /// </summary>
        DetectionMode Mode { get; set; }
        /// <summary>
        /// 最終認証
        /// </summary>
        IDetectResults DetectResults { get; }


        /// <summary>
        /// 登録されている顔を検出する
        /// </summary>
        /// <param name="source"></param>
        /// <param name="timeout"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        IDetectResult DetectFaces(BitmapSource source, int timeout = 0, object timestamp = null);
        /// <summary>
        /// 顔を抜き出す
        /// </summary>
        /// <param name="source"></param>
        /// <param name="detect"></param>
        /// <returns></returns>
        BitmapSource GetFaceImage(BitmapSource source, IDetectFace detect);
        /// <summary>
        /// カメラ設定画面を開く
        /// </summary>
        /// <param name="handle"></param>
        void ShowDeviceSettingWindow(IntPtr handle);
        /// <summary>
        /// パラメータの設定(デフォルト用)
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        bool SetProperties(Dictionary<string, object> values);
    }
}
