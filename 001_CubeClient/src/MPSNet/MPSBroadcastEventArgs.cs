/*
 * Wraps a received broadcast symbol item so it can be passed to event handlers. Only same-assembly
 * code can create it, and handlers can only read the item.
 */
using System;

namespace Cube.Client.MPSNet
{
  /// <summary>
  /// 「メッセージブロードキャスト（ブロードキャストプッシュ）」が着信した時に使用するイベントの引数です。
  /// </summary>
  public sealed class MPSBroadcastEventArgs : EventArgs
  {
    #region Constructors

    /// <summary>
    /// 新しいオブジェクトを生成します。
    /// </summary>
    /// 
    /// <param name="symb">ブロードキャスト情報</param>
    /// 
    /******************************************************/
    internal MPSBroadcastEventArgs(MPSSymbolItem symb)
    {
      // Because the setter is private, this constructor is the only place that assigns the item.
      SymbolItem = symb;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// ブロードキャスト情報を取得します。
    /// </summary>
    public MPSSymbolItem SymbolItem { get; private set; }

    #endregion Properties
  }
}
