/*
 * Lets the user choose the video input camera for the default device. InitCameraSetting binds the
 * Devices list to an observable collection, fills it with the cameras DirectShow reports, and
 * preselects the one whose moniker string matches the default device's video source, falling back
 * to the first entry. On OK, ChangeDeviceSetting compares the selected moniker with that source.
 * The moniker is stored in the application settings, and the dialog closes with a true result,
 * only when the two differ or no source is set; otherwise the window simply closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using System.Windows;
using System.Windows.Data;

using Atd1Detector.Properties;

using AForge.Video.DirectShow;
using System.Collections.ObjectModel;

namespace Atd1Detector
{
    /// <summary>
    /// DeviceSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceSettingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backs the Devices list; RefreshDeviceList edits it in place so the bound list updates
        /// without resetting ItemsSource.
        /// </summary>
        ObservableCollection<FilterInfo> FilterInfos { get; set; }

        public DeviceSettingWindow()
        {
            InitializeComponent();

            //プラグインに登録されているインスタンスから名前だけを取得し,文字列型のリストとする
            foreach (var name in Plugin.GetDevicesName())
            {
                //ComboBoxItemにデバイス名をバインドする
                var item = new System.Windows.Controls.ComboBoxItem();
                // Each item's content is bound one way to the device's DeviceName, so its text
                // follows the device object.
                item.DataContext = Plugin.GetDevice(name);
                var binding = new Binding("DeviceName") { Mode = BindingMode.OneWay };
                item.SetBinding(System.Windows.Controls.ComboBoxItem.ContentProperty, binding);
            }
            //カメラの初期化
            InitCameraSetting();
        }
        
        //カメラのリストを更新する
        private void RefreshDeviceList()
        {
            //接続されているカメラが1つ以上あるなら
            if (new FilterInfoCollection(FilterCategory.VideoInputDevice).Count > 0)
            {
                // Runs only when at least one camera is connected; with none, FilterInfos is left
                // as it was. Entries are matched with FilterInfoComparer rather than by reference.
                var Current = new FilterInfoCollection(FilterCategory.VideoInputDevice).OfType<FilterInfo>();
                var Earlier = FilterInfos.OfType<FilterInfo>();

                //現在接続されているものとお互いに足りないものをピックアップしたコレクション
                var Added = Current.Except(Earlier, new FilterInfoComparer()).ToList();
                // ToList materializes both diffs before the collection changes, because Earlier is
                // a lazy view over FilterInfos and changing it mid-enumeration would throw.
                var Removed = Earlier.Except(Current, new FilterInfoComparer()).ToList();

                //足りないものをFilterInfosに追加していく
                foreach (FilterInfo info in Added)
                {
                    FilterInfos.Add(info);
                }

                //接続されなくなったものをFilterInfosから削除していく
                foreach (FilterInfo info in Removed)
                {
                    // Removed holds objects taken from FilterInfos itself, so Remove finds the
                    // exact instances.
                    FilterInfos.Remove(info);
                }

            }
        }
        
        //カメラの初期化
        public void InitCameraSetting()
        {
            //コレクションを初期化。
            FilterInfos = new ObservableCollection<FilterInfo>();
            Devices.ItemsSource = FilterInfos;

            FilterInfo ConnectedCamera = null;

            // On this first call FilterInfos is empty, so every connected camera ends up in Added.
            RefreshDeviceList();//カメラのリストを更新

            //Defaultプラグインをデバイスのリストから取得して
            var d = Plugin.GetDevice("デフォルト") as DefaultDevice;
            //Defaultプラグインのデバイス,端末情報が有るなら
            if (d?.Video != null)
            {
                //デバイス情報を引っ張ってきて
                ConnectedCamera = FilterInfos.SingleOrDefault(fi => fi.MonikerString == d.Video.Source);
            }
            //一致するデバイス情報があるなら
            if (ConnectedCamera != null)
            {
                //接続されたカメラを選択する
                Devices.SelectedItem = ConnectedCamera;
            }
            //前回の設定が呼び出せなかったとき(インデックス0をセレクトする)
            else
            {
                // Reached when the default device has no video source or its moniker matches no
                // listed camera.
                Devices.SelectedIndex = 0;
            }
        }
        
        #region 適用ボタンを押した時にデバイスの設定に使われるメソッドと付随メソッド
        /// <summary>
        /// デバイス選択、OKボタンを押下したとき動く
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickOk(object sender, RoutedEventArgs e)
        {


            /*    まず現在のカメラリストから選択されたデバイスを取得し
                そのカメラが現在の設定と異なるなら
                そのカメラのモニカ文字列を引数にSaveメソッドを実行
                そして、ダイアログの結果をTrueにして、終了。
                それ以外なら、closeメソッドを実行してウィンドウを閉じる
            */
            var device = Devices.SelectedItem as FilterInfo;
            // With no camera selected, the window just closes and DialogResult stays unset.
            if (device != null)
            {
                var camera = device.MonikerString;
                if (ChangeDeviceSetting(camera))
                {
                    Save(null, camera);
                    // Setting DialogResult on a window opened with ShowDialog also closes it,
                    // which is why this path returns without calling Close.
                    DialogResult = true;
                    return;
                }
            }
            Close();
        }

        //設定ファイルのカメラ設定を保存する
        public void Save(string plugin, string camera)
        {
            //受け取ったカメラの設定が前回のものと一致するなら
            if (Settings.Default.Camera.Equals(camera))
            {
                // Returning early skips writing the settings file when the moniker is unchanged.
                return;
            }
            //そうでないなら,そのカメラを設定値として保存して、セーブする
            else
            {
                Settings.Default.Camera = camera;
                Settings.Default.Save();
            }
        }

        //Defaultプラグインのカメラが引数と異なるか、
        //Defaultプラグインのカメラが設定されていない時trueを返す
        private static bool ChangeDeviceSetting(string camera)
        {
            //デバイスリストから"デフォルト"をキー名デバイスを引っ張ってきて
            //正常に引っ張れたなら
            var device = Plugin.GetDevice("デフォルト") as DefaultDevice;
            // Example: a source of "A" with camera "A" gives false, so ClickOk only closes the
            // window, while camera "B" gives true and is saved. A device without Video or Source
            // also gives true.
            if (device != null)
            {
                //ビデオが接続されているのなら
                if (device.Video?.Source != null)
                {
                    //接続されているデバイスのモニカ文字列とDefaultのプラグインのモニカ文字列が
                    //同じなら、false.同じでないならtrue.
                    return ! device.Video.Source.Equals(camera);
                }
            }
            //そもそも"デフォルト"を指定したデバイスがないならとりあえずtrueにしておく
            return true;
        }
        #endregion
        #region プロパティ変更通知
        public event PropertyChangedEventHandler PropertyChanged;

        // このクラスのプロパティが更新されたときにUIに通知するメソッド
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        //終了ボタンが押された時
        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            // Closes without touching the settings.
            Close();
        }
    }
}
