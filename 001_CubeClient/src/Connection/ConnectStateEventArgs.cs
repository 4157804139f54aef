/*
 * Carries a connection state, and optionally a message, to handlers of a connection-state event.
 * Both values are fixed at construction and exposed only through read-only properties.
 */
using System;

namespace Cube.Client.Connection
{
  /// <summary>
  /// 接続状態を通知するイベントの利用時に使用するイベント引数です。
  /// </summary>
  public sealed class ConnectStateEventArgs : EventArgs
  {
    #region Fields

    private ConnectState _State;
    private string _Message;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// This constructor chains to the two-argument form and passes null, so Message is null.
    /// </summary>
    public ConnectStateEventArgs(ConnectState State)
      : this(State, null)
    {
    }

    public ConnectStateEventArgs(ConnectState State, string Message)
    {
      _State = State;
      _Message = Message;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// 接続処理の状態を表す ConnectState 型の値を取得します。
    /// </summary>
    public ConnectState State
    {
      get
      {
        return _State;
      }
    }

    /// <summary>
    /// 接続状態に関するメッセージを返します。
    /// </summary>
    public string Message
    {
      get
      {
        // Returns null when the state-only constructor was used.
        return _Message;
      }
    }
    #endregion Properties
  }
}
