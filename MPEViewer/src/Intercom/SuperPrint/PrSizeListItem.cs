/*
 * Holds the data behind a paper-size list box: each PrSizeListItem stores an image brush, a
 * System.Drawing.Printing.PaperSize and a selection flag as WPF dependency properties. Each
 * property's change callback re-raises the change through OnPropertyChanged from
 * PrDependencyObject, so listeners on either change mechanism see it. Changing the paper size also
 * announces the computed SizeDescription text. PrSizeListItemCollection uses the ForEach extension
 * to attach its DataObject_Changed handler to items as they are added and detach it as they are
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Drawing.Printing;

namespace Intercom.SuperPrint
{
    /// <summary>コレクション用の拡張メソッド</summary>
    public static class IEnumerableExtensions
    {
        /// <summary>コレクションの各アイテムに対し指定したメソッドを実行することを表現する拡張メソッド</summary>
        /// <typeparam name="T">メソッドの対象アイテムのデータ型</typeparam>
        /// <param name="ie">メソッドを実行する対象アイテムのコレクション</param>
        /// <param name="action">実行するメソッド</param>
        public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action)
        {
            // Enumeration is eager and in source order; an empty sequence runs the action zero
            // times.
            foreach (T i in ie)
            {
                action(i);
            }
        }
    }

    /// <summary>DependencyObjectクラスのプロパティ変更通知イベント発火メソッドの追加</summary>
    public abstract class PrDependencyObject : DependencyObject, INotifyPropertyChanged
    {
        #region イベントの定義
        /// <summary>プロパティ変更通知イベント</summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region プロパティ変更通知イベント発火メソッドの定義
        public void OnPropertyChanged(string _strPropName)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(_strPropName));
            }
        }
        #endregion
    }

    /// <summary>用紙サイズリストボックスの各アイテムデータクラス</summary>
    public class PrSizeListItem : PrDependencyObject
    {
        #region 依存プロパティの定義

        #region サイズの依存プロパティの定義
        /// <summary>-サイズ依存プロパティ</summary>
        public static readonly DependencyProperty SizeImageProperty;
        #endregion

        #region サイズの確認プロパティの定義
        /// <summary>サイズの確認プロパティ</summary>
        public static readonly DependencyProperty SizePaperSizeInfProperty;
        #endregion

        #region 選択セルかどうかを判定する依存プロパティの定義
        /// <summary>選択セルかどうかを判定する依存プロパティ</summary>
        public static readonly DependencyProperty IsSizeSelectedProperty;
        #endregion

        #endregion

        #region コンストラクタ
        public PrSizeListItem()
        { }
        #endregion

        #region 静的コンストラクタ
        /// <summary>
        /// The runtime runs this once before the first use of the type, so the three properties are
        /// registered before any instance reads or writes them.
        /// </summary>
        static PrSizeListItem()
        {
            #region 依存プロパティの初期化
            try
            {
                #region 依存プロパティの初期化
                // サイズ画像用依存プロパティの初期化
                SizeImageProperty = DependencyProperty.Register(
                    "SizeImage",
                    typeof(ImageBrush),
                    typeof(PrSizeListItem),
                        new FrameworkPropertyMetadata((ImageBrush)null, new PropertyChangedCallback(OnSizeImageChanged)));
                #endregion

                // 保持するSizePaperSizeInf検知用依存プロパティの初期化
                SizePaperSizeInfProperty = DependencyProperty.Register(
                    "SizePaperSizeInf",
                    typeof(PaperSize),
                    typeof(PrSizeListItem),
                        new FrameworkPropertyMetadata((PaperSize)null, new PropertyChangedCallback(OnSizePaperSizeInfChanged)));

                // 選択セルかどうかを判定する依存プロパティの初期化
                IsSizeSelectedProperty = DependencyProperty.Register(
                    "IsSizeSelected",
                    typeof(bool),
                    typeof(PrSizeListItem),
                        new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsSizeSelectedChanged)));
            }
            catch (Exception ex)
            {
                // The message gets a prefix and the original exception is kept as the inner
                // exception. A throw from a static constructor reaches callers as a
                // TypeInitializationException on first use of the class.
                throw new Exception("用紙サイズアイテムクラスの初期化に失敗しました。\r\n" + ex.Message, ex);
            }
            #endregion
        }
        #endregion

        #region 依存プロパティ CLRラッパーの定義

        #region サイズ CLRラッパーの定義
        /// <summary>-サイズの取得設定プロパティ</summary>
        public ImageBrush SizeImage
        {
            get { return GetValue(SizeImageProperty) as ImageBrush; }
            set { this.SetValue(SizeImageProperty, value); }
        }

        /// <summary>-値変更検知のハンドラ</summary>
        private static void OnSizeImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // These callbacks are registered only with PrSizeListItem as owner, so the cast yields
            // the item; any exception from a PropertyChanged subscriber is swallowed here.
            try { (obj as PrSizeListItem).OnPropertyChanged("SizeImage"); }
            catch { }
        }
        #endregion

        #region SIZEの確認 CLRラッパー
        /// <summary>用紙サイズ情報の取得設定プロパティ</summary>
        public PaperSize SizePaperSizeInf
        {
            get { return GetValue(SizePaperSizeInfProperty) as PaperSize; }
            set { SetValue(SizePaperSizeInfProperty, value); }
        }

        /// <summary>値が変更された際のハンドラ</summary>
        private static void OnSizePaperSizeInfChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrSizeListItem).OnPropertyChanged("SizePaperSizeInf");
            }
            catch
            {
            }
            // SizeDescription has no dependency property of its own and is derived from the paper
            // size, so its change is announced here for bindings to re-read it. The separate try
            // block lets this run even if the first notification throws.
            try
            {
                (obj as PrSizeListItem).OnPropertyChanged("SizeDescription");
            }
            catch
            {
            }
        }

        /// <summary>サイズの説明文字列を返します。値の取得時のみ動作します。</summary>
        public string SizeDescription
        {
            get
            {
                // The paper size must be set before this getter runs, because its Width is read
                // without a null check.
                PaperSize ps = this.SizePaperSizeInf;
                // The int casts truncate rather than round, so a converted 209.9 shows as 209.
                return string.Format("{0} mm x {1} mm", (int)PrCommon.PrUnitConverter.perInch2mm((float)ps.Width), (int)PrCommon.PrUnitConverter.perInch2mm((float)ps.Height));
            }
        }
        #endregion

        #region 選択セルかどうかを判定する事のできるプロパティ CLRラッパー
        /// <summary>選択セルかどうかを判定する事のできるプロパティの取得設定プロパティ</summary>
        public bool IsSizeSelected
        {
            // The cast to bool cannot fail, because the property is typed bool with a default of
            // false.
            get { return (bool)GetValue(IsSizeSelectedProperty); }
            set { SetValue(IsSizeSelectedProperty, value); }
        }

        private static void OnIsSizeSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try { (obj as PrSizeListItem).OnPropertyChanged("IsSizeSelected"); }
            catch { }
        }
        #endregion

        #endregion
    }

    public class PrSizeListItemCollection : ObservableCollection<PrSizeListItem>
    {
        //
        // 概要:
        //     System.Collections.ObjectModel.ObservableCollection`1 クラスの OnCollectionChanged
        //     メソッドをオーバーライドします。
        //
        // パラメーター:
        //   e:
        //     項目のコレクションに対する更新に関する情報。
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The base call raises CollectionChanged before the item subscriptions below are
            // changed.
            base.OnCollectionChanged(e);

            // コレクションに追加されたオブジェクトにイベント処理を追加する
            if (e.NewItems != null)
            {
                // Cast throws InvalidCastException for an item that does not implement
                // INotifyPropertyChanged. PrSizeListItem implements it through PrDependencyObject.
                // A null item would throw at the += step. On a Replace action both NewItems and
                // OldItems are set, so the incoming item is subscribed and the outgoing one is
                // unsubscribed.
                e.NewItems.Cast<INotifyPropertyChanged>().ForEach(
                    inpc => { inpc.PropertyChanged += this.DataObject_Changed; });
            }

            // コレクションから削除されたオブジェクトからイベント処理を削除する
            if (e.OldItems != null)
            {
                // Unsubscribing removes the item's reference to this collection, so the collection
                // no longer receives that item's property changes.
                e.OldItems.Cast<INotifyPropertyChanged>().ForEach(
                    inpc => { inpc.PropertyChanged -= this.DataObject_Changed; });
            }
        }

        /// <summary>
        /// Each item currently in the collection has this handler on its PropertyChanged event; it
        /// receives the item as sender and the property name in e.
        /// </summary>
        private void DataObject_Changed(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
