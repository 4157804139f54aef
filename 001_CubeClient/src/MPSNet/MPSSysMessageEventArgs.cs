/*
 * Passes a system message item received from the MPS server to event handlers. Only same-assembly
 * code constructs it, and the item stays read-only to handlers.
 */
using System;

namespace Cube.Client.MPSNet
{
  /// <summary>
  /// MPSサーバーから「システムメッセージ（SysMessage）」を受信した時に使用するイベントの引数です。
  /// </summary>
  public class MPSSysMessageEventArgs : EventArgs
  {
    #region Constructor

    /// <summary>
    /// 新しいオブジェクトを生成します。
    /// </summary>
    /// 
    /// <param name="sysm">受信したメッセージ</param>
    /// 
    /******************************************************/
    internal MPSSysMessageEventArgs(MPSSysMessageItem sysm)
    {
      // Because the setter is private, this constructor is the only place that assigns the message
      // item.
      SysMessageItem = sysm;
    }
    #endregion Constructor

    #region Properties

    /// <summary>
    /// 受信したメッセージを取得します。
    /// </summary>
    public MPSSysMessageItem SysMessageItem { get; private set; }

    #endregion Properties
  }
}
