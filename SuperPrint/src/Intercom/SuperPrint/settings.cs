/*
 * Keeps a small set of product values in the Windows registry. PerMachine's properties read and
 * write named values under a fixed subkey of the .DEFAULT profile in HKEY_USERS, opened through
 * NewKey. UserName, RegistrationNo and PrevID are also mirrored, hex-encoded, into at least three
 * spare subkeys chosen from seven fixed ids under a key in HKEY_CURRENT_USER. Reading one of those
 * three compares the spare copy with the main value, picks one, and writes the choice back to both
 * whenever they differ, so those getters can also write. The remaining properties are plain reads
 * and writes, with an empty or minimum default when the key is absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Intercom.SuperPrint
{
  /// <summary>
  /// 設定クラスの定義群
  /// </summary>
  public static class Settings
  {
    /// <summary>
    /// 予備キーと全ユーザー設定のレジストリーを開く
    /// </summary>
    private class NewKey
    {
      // インストーラー機能キー(32bit)
      private const string kPerMachineClassKey32 = @"Software\Microsoft\Installer\Features";
      // インストーラー機能キー(64bit)
      private const string kPerMachineClassKey64 = @"Software\Microsoft\Installer\Features";

      /// <summary>
      /// インストーラー機能キーを書き込みモードでオープン
      /// </summary>
      internal static RegistryKey ClassKeyForWrite()
      {
        // Both path constants hold the same text, so the IntPtr.Size check picks the same subkey
        // for a 32-bit or 64-bit process. ret starts null and stays null if the open does not
        // complete, and every caller shown checks for null.
        RegistryKey ret = null;
        Common.IgnoreError(() =>
        {
          string keyName = (IntPtr.Size == 4) ? kPerMachineClassKey32 : kPerMachineClassKey64;
          // CreateSubKey opens the key for writing and creates it under HKEY_CURRENT_USER if it is
          // missing.
          ret = Registry.CurrentUser.CreateSubKey(keyName);
        });
        return ret;
      }

      /// <summary>
      /// インストーラー機能キーを読み込みモードでオープン
      /// </summary>
      internal static RegistryKey ClassKey()
      {
        RegistryKey ret = null;
        Common.IgnoreError(() =>
        {
          string keyName = (IntPtr.Size == 4) ? kPerMachineClassKey32 : kPerMachineClassKey64;
          // Opened read-only; OpenSubKey returns null when the key is absent, which the spare-key
          // readers treat as having no copies.
          ret = Registry.CurrentUser.OpenSubKey(keyName, false);
        });
        return ret;
      }

      /// <summary>
      /// Main store for every PerMachine property, a subkey of the .DEFAULT profile under
      /// HKEY_USERS.
      /// </summary>
      private const string kAllUserKey = @".DEFAULT\Software\MelvoFen\PrintExpert";

      /// <summary>
      /// すべてのユーザーのレジストリーを書き込みモードでオープン
      /// </summary>
      public static RegistryKey AllUserKeyForWrite()
      {
        RegistryKey ret = null;
        Common.IgnoreError(delegate()
        {
          string keyName = kAllUserKey;
          // Because this creates the path, the first setter call builds it; the getters open it
          // read-only and get null while it does not exist.
          ret = Registry.Users.CreateSubKey(keyName);
        });
        return ret;
      }

      /// <summary>
      /// すべてのユーザーのレジストリーを読み込みモードでオープン
      /// </summary>
      public static RegistryKey AllUserKey()
      {
        RegistryKey ret = null;
        Common.IgnoreError(() =>
        {
          string keyName = kAllUserKey;
          ret = Registry.Users.OpenSubKey(keyName, false);
        });
        return ret;
      }
    }

    /// <summary>
    /// Per-Machineで保存する設定項目のアクセッサとコンバータ
    /// </summary>
    ///
    /// <remarks>
    /// <para>レジストリーの保存場所変更IDC-4179用の対応を含めている。</para>
    /// </remarks>
    public class PerMachine
    {
      #region 予備のキーリスト
      /// <summary>
      /// ゲッター用予備キー
      /// </summary>
      private static List<Guid> sGuidList = null;

      /// <summary>
      /// 予備キーリストを返却
      /// </summary>
      private static List<Guid> GuidList()
      {
        // The seven spare ids are built once, on first use. Each spare key path is derived from
        // its id, so changing an id leaves copies already written under the old id unread.
        if (sGuidList == null)
        {
          // 予備は７つ分取っておく
          sGuidList = new List<Guid>(new Guid[] { 
            new Guid(2448177053, 3388, 18545, 131, 206, 35, 10, 124, 18, 43, 200),
            new Guid(3363872902, 58094, 19763, 161, 234, 241, 177, 88, 228, 55, 230),
            new Guid(1747556589, 7649, 19245, 182, 56, 55, 7, 70, 101, 164, 154),
            new Guid(1691838481, 40836, 19193, 150, 92, 110, 218, 231, 27, 25, 163),
            new Guid(2923954809, 6809, 18026, 128, 249, 244, 201, 98, 22, 207, 162),
            new Guid(2771039029, 45179, 20449, 187, 204, 99, 215, 121, 192, 216, 249),
            new Guid(1984906536, 31796, 17347, 143, 160, 18, 69, 126, 90, 65, 140)});
        }
        return sGuidList;
      }
      #endregion

      /// <summary>
      /// 設定項目名から予備キー名を作成
      /// </summary>
      /// <param name="inGuid">予備キーのGuid</param>
      /// <param name="inName">設定項目名</param>
      /// <returns>作成された予備キー名</returns>
      private static string MakeForestKeyName(Guid inGuid, string inName)
      {
        // キーの名前
        //   グループ		: 予備キーのGuidを[N]形式の文字列にしたもの
        //   続けて			: "\Paramaters\"
        //   キー名			: 設定項目名に対応する名前
        //
        if (sKeyMap.Count == 0)
        {
          // The map is filled on the first call and has entries only for UserName, RegistrationNo
          // and PrevID, so any other inName makes the indexer below throw KeyNotFoundException.
          sKeyMap.Add("UserName", "09CB78A43D6F4c0b8B85F637988BE720");
          sKeyMap.Add("RegistrationNo", "94DE21D78EBB4e27A278C0D47ACA63A4");
          sKeyMap.Add("PrevID", "7EF90ECE26E641adB51D07AFFD00071C");
        }

        // Guid format "N" is 32 hex digits without hyphens, so a spare key name reads <32 hex
        // digits>\Paramaters\<mapped name>, relative to the key from NewKey.ClassKey.
        return (inGuid.ToString("N") + "\\Paramaters\\" + sKeyMap[inName]);
      }

      /// <summary>
      /// レジストリー保存用の文字列をエンコード
      /// </summary>
      /// <param name="inValue">エンコードする文字列</param>
      /// <returns>エンコードされた文字列</returns>
      /// <remarks>
      /// 既存データへの影響がある為、動的に文字列化しています。
      /// </remarks>
      private static string EncodeForestValue(string inValue)
      {
        // Each UTF-8 byte becomes two uppercase hex digits: "AB" is bytes 0x41 0x42 and encodes to
        // "4142", so the result is always twice the UTF-8 byte count long.
        byte[] value = System.Text.Encoding.UTF8.GetBytes(inValue);
        string xml = String.Join("", Array.ConvertAll<byte, string>(value, delegate(byte X)
        {
          return X.ToString("X2");
        }));

        return xml;
      }

      /// <summary>
      /// レジストリー保存用の文字列をデコード
      /// </summary>
      /// <param name="inValue">デコードする文字列</param>
      /// <returns>デコードされた文字列</returns>
      /// <remarks>
      /// 既存データへの影響がある為、動的に文字列化しています。
      /// </remarks>
      private static string DecodeForestValue(string inValue)
      {
        string ret = "";
        Common.IgnoreError(delegate()
        {
          // Reverses EncodeForestValue: "4142" gives bytes 0x41 0x42 and so "AB". Each pair must
          // be valid hex, and an odd length such as "414" makes the last Substring run past the
          // end; ret stays empty whenever the lambda does not reach its final assignment.
          byte[] value = new byte[inValue.Length / 2];
          for (int i = 0; i < inValue.Length; i += 2)
          {
            value[i / 2] = byte.Parse(inValue.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
          }
          ret = System.Text.Encoding.UTF8.GetString(value);
        });
        return ret;
      }

      /// <summary>
      /// 存在する予備キーのキー名一覧を取得
      /// </summary>
      /// <param name="inName">設定項目名</param>
      /// <returns>存在する予備キー名のリスト</returns>
      private static List<string> GetForestKeyNameList(string inName)
      {
        // Returns, in GuidList order, only the spare key names whose subkey already exists; the
        // list is empty when the root key cannot be opened.
        List<string> ret = new List<string>();
        using (RegistryKey key = NewKey.ClassKey())
        {
          if (key != null)
          {
            List<Guid> list = GuidList();
            foreach (Guid keyId in list)
            {
              Common.IgnoreError(delegate()
              {
                string keyName = MakeForestKeyName(keyId, inName);
                using (RegistryKey subKey = key.OpenSubKey(keyName))
                {
                  if (subKey != null)
                  {
                    ret.Add(keyName);
                  }
                }
              });
            }
          }
        }
        return ret;
      }

      /// <summary>
      /// 予備キーのレジストリーから値を取得
      /// </summary>
      /// <param name="inName">設定項目名</param>
      /// <returns>デコードされた値</returns>
      private static object GetStringFromForest(string inName)
      {
        object ret = null;
        List<string> list = GetForestKeyNameList(inName);

        using (RegistryKey key = NewKey.ClassKey())
        {
          if (key != null)
          {
            // Each existing spare copy overwrites ret, so when copies differ the one from the last
            // id in GuidList order is the one returned.
            foreach (string keyName in list)
            {
              using (RegistryKey subKey = key.OpenSubKey(keyName))
              {
                if (subKey != null)
                {
                  // A spare key without a name value yields an empty string here, which decodes to
                  // empty.
                  object name = subKey.GetValue("name", "");
                  object time = subKey.GetValue("type", 0);	// タイムスタンプ

                  ret = name;
                }
              }
            }
          }
        }

        // デコード
        if (ret != null)
        {
          // ret is null only when no spare key exists, so no copy can be told apart from an empty
          // copy; the properties turn null into empty with ??.
          ret = DecodeForestValue(ret.ToString());
        }

        return ret;
      }

      /// <summary>
      /// 予備キーのレジストリーへ保存
      /// </summary>
      /// <param name="inName">設定項目名</param>
      /// <param name="inValue">保存する情報</param>
      private static void SetStringToForest(string inName, object inValue)
      {
        // 既存の予備キーを取得する
        List<string> list = GetForestKeyNameList(inName);

        // 予備キーが３つになるまでランダムに追加する
        List<Guid> guidList = GuidList();
        // Random picks are added until at least three distinct names exist: with one existing
        // copy, draws continue until two new ids are hit, repeats being skipped by the Contains
        // check. With three or more existing copies nothing is added and all of them are
        // rewritten. The loop ends because seven ids exceed the target of three.
        Random ra = new Random();
        int keyNum = Math.Min(3, guidList.Count);
        while (list.Count < keyNum)
        {
          int rand = ra.Next(guidList.Count);
          string inKey = MakeForestKeyName(guidList[rand], inName);
          if (!list.Contains(inKey))
          {
            list.Add(inKey);
          }
        }
        // エンコード
        string value = EncodeForestValue(inValue.ToString());

        // Every chosen copy receives the same hex text plus the current time as a FILETIME in the
        // type value; nothing is written if the root key cannot be opened.
        using (RegistryKey root = NewKey.ClassKeyForWrite())
        {
          if (root != null)
          {
            // 書き込みモードで予備キーをオープン
            foreach (string keyName in list)
            {
              using (RegistryKey subKey = root.CreateSubKey(keyName))
              {
                if (subKey != null)
                {
                  subKey.SetValue("name", value);
                  subKey.SetValue("type", DateTime.Now.ToFileTime());
                }
              }
            }
          }
        }
      }

      #region 設定項目群

      /// <summary>
      /// ユーザー名
      /// </summary>
      public static string UserName
      {
        get
        {
          string keyName = ValueName.UserName;

          // A non-empty spare copy wins, otherwise the main value is used. Example: spare empty
          // and main X gives X, and since they differ the spare copies are rewritten with X; spare
          // Y and main X gives Y, written back to both. When both are empty nothing is written.
          string forestStr = (GetStringFromForest(keyName) ?? "").ToString();

          string ret = "";
          using (RegistryKey key = NewKey.AllUserKey())
          {
            if (key != null)
            {
              ret = Common.ReadStringDef(key, keyName, ret);
            }
          }

          string created = (!String.IsNullOrEmpty(forestStr)) ? forestStr : ret;

          // 予備とレジストリーの値が異なるとき
          if (forestStr != ret)
          {
            // 予備にもどちらかの結果を書く
            UserName = created;
          }

          // どちらかを戻す
          return created;
        }

        // Writes the spare copies first and then the main value; the setter never reads, so the
        // getter's write-back cannot recurse.
        set
        {
          // 予備にも書く
          SetStringToForest(ValueName.UserName, value);

          using (RegistryKey key = NewKey.AllUserKeyForWrite())
          {
            if (key != null)
            {
              key.SetValue(ValueName.UserName, value);
            }
          }
        }
      }

      /// <summary>
      /// 登録番号
      /// </summary>
      public static string RegistrationNo
      {
        get
        {
          // Same reconciliation as UserName: the non-empty spare copy first, the main value
          // otherwise, and both rewritten whenever they differ.
          string keyName = ValueName.RegistrationNo;

          string forestStr = (GetStringFromForest(keyName) ?? "").ToString();

          string ret = "";
          using (RegistryKey key = NewKey.AllUserKey())
          {
            if (key != null)
            {
              ret = Common.ReadStringDef(key, keyName, ret);
            }
          }

          string created = (!String.IsNullOrEmpty(forestStr)) ? forestStr : ret;

          // 予備とレジストリーの値が異なるとき
          if (forestStr != ret)
          {
            // 予備にもどちらかの結果を書く
            RegistrationNo = created;
          }

          // どちらかを戻す
          return created;
        }

        set
        {
          // 予備にも書く
          SetStringToForest(ValueName.RegistrationNo, value);

          using (RegistryKey key = NewKey.AllUserKeyForWrite())
          {
            if (key != null)
            {
              key.SetValue(ValueName.RegistrationNo, value);
            }
          }
        }
      }

      /// <summary>
      /// ツールの前回インストール時の登録ファイル名称。
      /// </summary>
      public static string PrevID
      {
        get
        {
          string keyName = ValueName.PrevID;

          string forestStr = (GetStringFromForest(keyName) ?? "").ToString();

          string ret = "";
          using(RegistryKey key = NewKey.AllUserKey())
          {
            if(key != null)
            {
              ret = Common.ReadStringDef(key, keyName, ret);
            }
          }

          string created = (!String.IsNullOrEmpty(forestStr)) ? forestStr : ret;

          // 予備とレジストリーの値が異なるとき
          if (forestStr != ret)
          {
            // When both texts parse as 64-bit integers the smaller one is kept: spare 5 and main 7
            // gives 5 because 5 < 7, while spare 9 and main 7 gives 7. If either fails to parse,
            // the UserName rule stands and a non-empty spare copy wins.
            long prev, now;
            if(long.TryParse(forestStr, out prev) &&
               long.TryParse(ret, out now))
            {
              created = (prev < now) ? forestStr : ret;
            }

            // 予備にもどちらかの結果を書く
            PrevID = created;
          }

          // どちらかを戻す
          return created;
        }

        set
        {
          // 予備にも書く
          SetStringToForest(ValueName.PrevID, value);

          using (RegistryKey key = NewKey.AllUserKeyForWrite())
          {
            if (key != null)
            {
              key.SetValue(ValueName.PrevID, value);
            }
          }
        }
      }

      /// <summary>
      /// 新規登録のＵＲＬを取得する
      /// </summary>
      public static string RegisterURL
      {
        get
        {
          // Plain read with no spare copy; an absent key leaves the empty default, and ret is also
          // passed to ReadStringDef as its default.
          string ret = "";
          using (RegistryKey key = NewKey.AllUserKey())
          {
            if (key != null)
            {
              ret = Common.ReadStringDef(key, ValueName.RegisterURL, ret);
            }
          }
          return ret;
        }
        set
        {
          // Written only to the main key; when AllUserKeyForWrite returns null the set does
          // nothing.
          using (RegistryKey key = NewKey.AllUserKeyForWrite())
          {
            if (key != null)
            {
              key.SetValue(ValueName.RegisterURL, value);
            }
          }
        }
      }

      /// <summary>
      /// 購入のＵＲＬを取得する
      /// </summary>
      public static string PurchaseURL
      {
        get
        {
          // Same read pattern as RegisterURL, against the PurchaseURL value name.
          string ret = "";
          using (RegistryKey key = NewKey.AllUserKey())
          {
            if (key != null)
            {
              ret = Common.ReadStringDef(key, ValueName.PurchaseURL, ret);
            }
          }
          return ret;
        }
        set
        {
          using (RegistryKey key = NewKey.AllUserKeyForWrite())
          {
            if (key != null)
            {
              key.SetValue(ValueName.PurchaseURL, value);
            }
          }
        }
      }

      /// <summary>
      /// 製品情報のＵＲＬを取得する
      /// </summary>
      public static string ProductURL
      {
        get
        {
          // Same read pattern as RegisterURL, against the ProductURL value name.
          string ret = "";
          using (RegistryKey key = NewKey.AllUserKey())
          {
            if (key != null)
            {
              ret = Common.ReadStringDef(key, ValueName.ProductURL, ret);
            }
          }
          return ret;
        }
        set
        {
          using (RegistryKey key = NewKey.AllUserKeyForWrite())
          {
            if (key != null)
            {
              key.SetValue(ValueName.ProductURL, value);
            }
          }
        }
      }

      /// <summary>
      /// 更新情報のＵＲＬ。
      /// </summary>
      public static string UpdateURL
      {
        get
        {
          // Same read pattern as RegisterURL; UpdateURL has no spare copy either.
          string ret = "";
          using (RegistryKey key = NewKey.AllUserKey())
          {
            if (key != null)
            {
              ret = Common.ReadStringDef(key, ValueName.UpdateURL, ret);
            }
          }
          return ret;
        }
        set
        {
          using (RegistryKey key = NewKey.AllUserKeyForWrite())
          {
            if (key != null)
            {
              key.SetValue(ValueName.UpdateURL, value);
            }
          }
        }
      }

      /// <summary>
      /// 最後に検出した更新。
      /// </summary>
      public static string LastFoundUpdate
      {
        get
        {
          // LastFoundUpdate is stored as text in the main key only, empty when absent.
          string ret = "";
          using (RegistryKey key = NewKey.AllUserKey())
          {
            if (key != null)
            {
              ret = Common.ReadStringDef(key, ValueName.LastFoundUpdate, ret);
            }
          }
          return ret;
        }
        set
        {
          using (RegistryKey key = NewKey.AllUserKeyForWrite())
          {
            if (key != null)
            {
              key.SetValue(ValueName.LastFoundUpdate, value);
            }
          }
        }
      }

      /// <summary>
      /// 最後に更新を検出した日時。
      /// </summary>
      public static DateTime LastUpdateCheck
      {
        get
        {
          // DateTime.MinValue is what callers get when no check has been stored or the key is
          // missing.
          DateTime ret = DateTime.MinValue;
          using (RegistryKey key = NewKey.AllUserKey())
          {
            if (key != null)
            {
              ret = Common.ReadDateTimeDef(key, ValueName.LastUpdateCheck, ret);
            }
          }
          return ret;
        }
        set
        {
          using (RegistryKey key = NewKey.AllUserKeyForWrite())
          {
            if (key != null)
            {
              // RegistryKey.SetValue stores a DateTime as a string through its ToString, so the
              // stored text follows the current culture's date format.
              key.SetValue(ValueName.LastUpdateCheck, value);
            }
          }
        }
      }

      /// <summary>
      /// キーにつける名前リスト
      /// </summary>
      protected class ValueName
      {
        /// <summary>
        /// ユーザー名
        /// </summary>
        public const string UserName = "UserName";

        /// <summary>
        /// 登録番号
        /// </summary>
        public const string RegistrationNo = "RegistrationNo";

        /// <summary>
        /// 購入のＵＲＬ
        /// </summary>
        public const string PurchaseURL = "PurchaseURL";

        /// <summary>
        /// 新規登録のＵＲＬ
        /// </summary>
        public const string RegisterURL = "RegisterURL";

        /// <summary>
        /// 製品情報のＵＲＬ
        /// </summary>
        public const string ProductURL = "ProductURL";

        /// <summary>
        /// 更新情報のＵＲＬ。
        /// </summary>
        public const string UpdateURL = "UpdateURL";

        /// <summary>
        /// ツールの前回インストール時の登録ファイル名称。
        /// </summary>
        public const string PrevID = "PrevID";

        /// <summary>
        /// 最後に検出した更新。
        /// </summary>
        public const string LastFoundUpdate = "LastFoundUpdate";

        /// <summary>
        /// 最後に更新を検出した日時。
        /// </summary>
        public const string LastUpdateCheck = "LastUpdateCheck";
      }

      /// <summary>
      /// キーにつける名前マッピング情報
      /// </summary>
      private static Dictionary<string, string> sKeyMap = new Dictionary<string, string>();

      #endregion
    }


  }
}
