/*
 * Delivers a received response item to event handlers. Construction is internal to the assembly,
 * and the item is exposed through a property that handlers can only read.
 */
using System;

namespace Cube.Client.MPSNet
{
  /// <summary>
  /// 「応答データ」の受信時に使用するイベントの引数です。
  /// </summary>
  public class MPSResponseEventArgs : EventArgs
  {
    #region Constructor

    /// <summary>
    /// 新しいオブジェクトを生成します。
    /// </summary>
    /// 
    /// <param name="resp">応答データ</param>
    /// 
    /******************************************************/
    internal MPSResponseEventArgs(MPSResponseItem resp)
    {
      // The item is assigned only here, through the private setter.
      ResponseItem = resp;
    }
    #endregion Constructor

    #region Properties

    /// <summary>
    /// 応答データを取得します。
    /// </summary>
    public MPSResponseItem ResponseItem { get; private set; }

    #endregion Properties
  }
}
