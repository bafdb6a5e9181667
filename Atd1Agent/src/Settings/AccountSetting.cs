/*
 * Stores the account settings as a 3DES-encrypted JSON file in a per-user local application data
 * folder, and defines SettingData, the record that is stored. SaveSetting serializes the record
 * and encrypts it with a fresh key and IV. It protects the key with DPAPI for the current user and
 * writes three length-prefixed blocks. LoadSetting reads the blocks back in the same order and
 * returns a default SettingData when the file is absent or any step fails. LoadSetting and
 * SaveSetting log errors instead of throwing; IsExists and InitSetting test for and delete the
 * same file.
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
    /// 設定ファイルの読み書きを行うクラス
    /// </summary>
    public static class AccountSetting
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
                // The path is computed once and cached, for example
                // LocalApplicationData\Company\Product. The existence check runs on every call, so
                // a folder deleted while running is recreated. A missing company or product
                // attribute throws NullReferenceException.
                if (string.IsNullOrEmpty(_localUserAppDataPath))
                {
                    var attributeC = (AssemblyCompanyAttribute)
                        Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyCompanyAttribute));
                    var attributeP = (AssemblyProductAttribute)
                        Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyProductAttribute));
                    _localUserAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\"+ attributeC.Company + "\\" + attributeP.Product;
                }
                // TaskSetting locks the same object around the same check, so the two classes do
                // not race to create the folder.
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
                    // Reading Path goes through LocalUserAppDataPath, so it also ensures the
                    // folder exists.
                    _path = LocalUserAppDataPath + "\\config.conf";
                }
                return _path;
            }
        }
        private static string _path = null;

        /// <summary>
        /// 設定情報をロードする
        /// </summary>
        /// <returns>SettingData</returns>
        public static SettingData LoadSetting()
        {
            // Replaced only after a successful deserialize, so any failure part way through still
            // returns these defaults.
            SettingData _data = new SettingData();
            try
            {
                if (File.Exists(Path))
                {
                    TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                    using (FileStream fs = File.OpenRead(Path))
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            // Each block is a 4-byte little-endian length, as
                            // BinaryWriter.Write(int) produced it, followed by that many bytes:
                            // key, then IV, then ciphertext.
                            int length = br.ReadInt32();
                            // ValidKeySize accepts 128 or 192 bits, so only a 16- or 24-byte block
                            // is used as a raw key. A longer block is unprotected first, and that
                            // fails for another Windows user, ending in the catch with defaults.
                            Byte[] key = br.ReadBytes(length);
                            // The key is protected for the current Windows user (DPAPI). A key
                            // of a 3DES length was written in the clear, before that.
                            if (!tdes.ValidKeySize(key.Length * 8)) key = ProtectedData.Unprotect(key, null, DataProtectionScope.CurrentUser);

                            length = br.ReadInt32();
                            Byte[] iv = br.ReadBytes(length);

                            length = br.ReadInt32();
                            // The decryptor uses the provider's default mode and padding, the same
                            // defaults SaveSetting's provider uses. A mismatched key or IV gives
                            // an exception or unreadable JSON, and both end in the catch.
                            using (MemoryStream ms = new MemoryStream(br.ReadBytes(length)))
                            {
                                // The IV comes from the file itself; the key only opens for the
                                // user who saved it.
                                using (CryptoStream cs = new CryptoStream(ms, tdes.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                                {
                                    using (StreamReader sr = new StreamReader(cs))
                                    {
                                        // StreamReader's default UTF-8 matches the StreamWriter
                                        // default used when saving.
                                        string jsonString = sr.ReadToEnd();
                                        JavaScriptSerializer deserializer = new JavaScriptSerializer();
                                        _data = deserializer.Deserialize<SettingData>(jsonString);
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
        /// <param name="data">SettingData</param>
        public static void SaveSetting(SettingData data)
        {
            try
            {
                // Updates the application settings object in memory; this method does not call
                // Save on it.
                Atd1Agent.Properties.Settings.Default.TenantName = data.tenant;

                // A new random key and IV are generated on every save. The key is written
                // protected for the current Windows user (DPAPI), so the file alone does not
                // decrypt the passwords.
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                byte[] key = tdes.Key;
                byte[] iv = tdes.IV;
                // Only this protected form reaches the file; the raw key is used solely in memory
                // to build the encryptor.
                byte[] protectedKey = ProtectedData.Protect(key, null, DataProtectionScope.CurrentUser);

                // OpenWrite does not truncate. If the new content is shorter, old bytes remain
                // past its end, and LoadSetting ignores them because it reads only the
                // length-prefixed blocks.
                using (FileStream fs = File.OpenWrite(Path))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        // The ciphertext is buffered because its length must be written before it.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            bw.Write(protectedKey.Length);
                            bw.Write(protectedKey, 0, protectedKey.Length);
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
                            // Disposing the CryptoStream wrote the final padded block and closed
                            // ms, and ToArray still works on a closed MemoryStream. With 8-byte
                            // blocks and PKCS7 padding, 100 bytes of JSON become 104.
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
            // A missing file is a no-op. After deletion, LoadSetting returns defaults. Path is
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
    public class SettingData
    {
        /// <summary>
        /// JavaScriptSerializer reads and writes these public fields by name, so renaming one
        /// changes the stored JSON.
        /// </summary>
        public Boolean useAutenticationProxy = false;          // プロキシの認証を使用する
        /// <summary>
        /// Read from application settings when the object is constructed, so a fresh SettingData
        /// reflects the current values.
        /// </summary>
        public string tenant = Atd1Agent.Properties.Settings.Default.TenantName;  // テナント名
        public string proxyId;                 // プロキシID
        public string proxyPassword;           // プロキシパスワード
        public string id = string.Empty;        // ログインID
        public string password = string.Empty;  // ログインパスワード
        public string version = "api/v1";      // APIのバージョン
        public string host = Atd1Agent.Properties.Settings.Default.Host; // ホストアドレス

        public string port = string.Empty;
        public string protocol = "HTTPS";
        public string plugin;
        /// <summary>
        /// 指定されたSettingDataの各データと同じであるかチェック
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Equals(SettingData data)
        {
            // Compares nine fields with ordinal string equality; version and plugin are not
            // compared. This is an overload, so object.Equals and GetHashCode are unaffected. A
            // null argument throws NullReferenceException.
            if (    this.host != data.host ||
                    this.tenant != data.tenant ||
                    this.id != data.id ||
                    this.password != data.password ||
                    this.port != data.port ||
                    this.protocol != data.protocol ||
                    this.useAutenticationProxy != data.useAutenticationProxy ||
                    this.proxyId != data.proxyId ||
                    this.proxyPassword != data.proxyPassword)
            {
                return false;
            }
            return true;
        }
    }
}
