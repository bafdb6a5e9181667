/*
 * Stores task selections as a 3DES-encrypted JSON file, taskconfig.conf, in the same per-user
 * folder the account settings use, and defines TaskSettingData, the stored record. SaveSetting
 * writes three length-prefixed blocks (key, IV and ciphertext), and LoadSetting reads them back in
 * that order. Here the key block holds the raw key with no DPAPI step. A missing or unreadable
 * file yields a default TaskSettingData, and errors in loading or saving are logged rather than
 * thrown.
 */
using WeldaLio;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows;

namespace Atd1Agent.Settings
{
    /// <summary>
    /// Task設定ファイルの読み書きを行うクラス
    /// </summary>
    public static class TaskSetting
    {

        /// <summary>
        /// ローカルユーザーAppデータパスを返す
        /// ※LoaclApplicationDataフォルダに
        /// 会社名/製品名/のフォルダを作成しフルパスを返す
        /// （なければフォルダを作る）
        /// </summary>
        public static string LocalUserAppDataPath
        {
            get
            {
                // The path is computed once and cached. The folder check runs on every call, so a
                // deleted folder is recreated, and a missing company or product attribute throws
                // NullReferenceException.
                if (string.IsNullOrEmpty(_localUserAppDataPath))
                {
                    var attributeC = (AssemblyCompanyAttribute)
                        Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyCompanyAttribute));
                    var attributeP = (AssemblyProductAttribute)
                        Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyProductAttribute));
                    _localUserAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + attributeC.Company + "\\" + attributeP.Product;
                }
                // AccountSetting locks the same object around its identical check, which keeps the
                // two from racing to create the folder.
                lock (typeof(Application))
                {
                    if (!Directory.Exists(_localUserAppDataPath))
                    {
                        Directory.CreateDirectory(_localUserAppDataPath);
                    }
                }
                return _localUserAppDataPath;
            }
        }
        private static string _localUserAppDataPath = null;

        /// <summary>
        /// 保存先のファイルパス
        /// </summary>
        private static string Path
        {
            get
            {
                if (string.IsNullOrEmpty(_path))
                {
                    // A sibling of config.conf; reading it also ensures the folder exists.
                    _path = LocalUserAppDataPath + "\\taskconfig.conf";
                }
                return _path;
            }
        }
        private static string _path = null;

        /// <summary>
        /// 設定情報をロードする
        /// </summary>
        /// <returns>TaskSettingData</returns>
        public static TaskSettingData LoadSetting()
        {
            // Returned unchanged when the file is absent or any step below throws.
            TaskSettingData _data = new TaskSettingData();
            try
            {
                if (File.Exists(Path))
                {
                    TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                    using (FileStream fs = File.OpenRead(Path))
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            // Each block is a 4-byte little-endian length followed by its bytes.
                            // The key is used exactly as stored, so a block other than 16 or 24
                            // bytes makes CreateDecryptor throw, and the result is defaults.
                            int length = br.ReadInt32();
                            Byte[] key = br.ReadBytes(length);

                            length = br.ReadInt32();
                            Byte[] iv = br.ReadBytes(length);

                            length = br.ReadInt32();
                            using (MemoryStream ms = new MemoryStream(br.ReadBytes(length)))
                            {
                                // Uses the provider's default mode and padding, matching the
                                // encryptor in SaveSetting; a wrong key or IV ends in the catch.
                                using (CryptoStream cs = new CryptoStream(ms, tdes.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                                {
                                    using (StreamReader sr = new StreamReader(cs))
                                    {
                                        // StreamReader's default UTF-8 matches the default
                                        // encoding of the StreamWriter that saved the file.
                                        string jsonString = sr.ReadToEnd();
                                        JavaScriptSerializer deserializer = new JavaScriptSerializer();
                                        _data = deserializer.Deserialize<TaskSettingData>(jsonString);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.error(e.Message);
            }
            return _data;
        }

        /// <summary>
        /// 設定情報を保存する
        /// </summary>
        /// <param name="data">TaskSettingData</param>
        public static void SaveSetting(TaskSettingData data)
        {
            try
            {
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                // The provider generates a fresh random key and IV on construction, so each save
                // writes different bytes for the same data. Both are written unmodified, and
                // LoadSetting needs nothing beyond the file.
                byte[] key = tdes.Key;
                byte[] iv = tdes.IV;

                // OpenWrite does not truncate, so bytes left from a longer earlier file stay past
                // the end, where the length prefixes keep LoadSetting from reading them.
                using (FileStream fs = File.OpenWrite(Path))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        // The ciphertext is buffered because its length must precede it in the
                        // file.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            bw.Write(key.Length);
                            bw.Write(key, 0, key.Length);
                            bw.Write(iv.Length);
                            bw.Write(iv, 0, iv.Length);

                            Byte[] buff;
                            using (CryptoStream cs = new CryptoStream(ms, tdes.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                            {
                                using (StreamWriter sw = new StreamWriter(cs))
                                {
                                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                                    string jsonString = serializer.Serialize(data);
                                    sw.Write(jsonString);
                                }
                            }
                            // Disposing the CryptoStream flushed the final padded block; 100 bytes
                            // of JSON become 104 with 8-byte blocks and PKCS7 padding.
                            buff = ms.ToArray();

                            bw.Write(buff.Length);
                            bw.Write(buff, 0, buff.Length);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.error(e.Message);
            }
        }

        /// <summary>
        /// 設定情報があるか
        /// </summary>
        /// <returns>true:あり / false:なし</returns>
        public static bool IsExists()
        {
            // Reading Path can create the folder even when this returns false.
            return File.Exists(Path);
        }

        /// <summary>
        /// 設定ファイルを初期化する
        /// </summary>
        public static void InitSetting()
        {
            string filename = Path;
            // A missing file is a no-op, and after deletion LoadSetting returns defaults. Path is
            // read outside the try, so a folder-creation error propagates.
            if (!File.Exists(filename)) return;
            try
            {
                File.Delete(filename);
            }
            catch (Exception e)
            {
                Logging.error(e.Message);
            }
        }
    }

    /// <summary>
    /// 設定情報を記録するクラス
    /// </summary>
    public class TaskSettingData
    {
        /// <summary>
        /// All four fields default to empty strings and are serialized by name as public fields.
        /// </summary>
        public string team_id = string.Empty;
        public string task_id = string.Empty;
        public string detail1 = string.Empty;
        public string detail2 = string.Empty;
        /// <summary>
        /// 指定されたSettingDataの各データと同じであるかチェック
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Equals(TaskSettingData data)
        {
            // Compares all four fields with ordinal string equality. This overload does not
            // override object.Equals, and a null argument throws NullReferenceException.
            if (this.team_id != data.team_id ||
                    this.task_id != data.task_id ||
                    this.detail1 != data.detail1 ||
                    this.detail2 != data.detail2)
            {
                return false;
            }
            return true;
        }
    }
}
