/*
 * Tells event handlers why the connection to the message passing server closed, using an
 * MPSCloseState value that only same-assembly code can supply.
 */
using System;

namespace Cube.Client.MPSNet
{
  /// <summary>
  /// メッセージパッシングサーバーとの接続が切断された時に使用されるイベントの引数です。
  /// </summary>
  public sealed class MPSClosedEventArgs : EventArgs
  {
    #region Constructor
    /// <summary>
    /// 新しいオブジェクトを生成します。
    /// </summary>
    /// 
    /// <param name="CS">サーバーと切断された理由(切断状態)</param>
    /// 
    /******************************************************/
    internal MPSClosedEventArgs(MPSCloseState CS)
    {
      // The value is set once here, and the private setter keeps handlers from changing it.
      State = CS;
    }
    #endregion Constructor

    #region Propertyies

    /// <summary>
    /// サーバーと切断された理由(切断状態)を取得します。
    /// </summary>
    public MPSCloseState State { get; private set; }

    #endregion Propertyies
  }
}
