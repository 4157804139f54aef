/*
 * Routes event callbacks to a UI thread: when InvokeControl holds a Windows Forms Control,
 * delegates are queued with BeginInvoke; otherwise they run at once on the calling thread.
 */
using System;
using System.Threading;
using ComponentAce.Compression.Libs.ZLib;
namespace Cube.Client.MPSNet
{
    /// <summary>
    /// 判斷與非 UI Thread 上的 UI Invoke.
    /// </summary>
    public abstract class MPSUIInvokeBase
    {
        object _InvokeControl = null;
        public object InvokeControl
        {
            get
            {
                return _InvokeControl;
            }
            set
            {
                // Shares its lock with _InvokeBase, so a dispatch in progress finishes with the
                // old control; OnInvokeControlChanged runs afterwards, outside the lock.
                lock (this)
                {
                    _InvokeControl = value;
                }
                OnInvokeControlChanged();
            }
        }
        public bool InvokeControlExist
        {
            get
            {
                return _InvokeControl != null;
            }
        }
        protected virtual void OnInvokeControlChanged()
        {
        }
        delegate void Delegate_InvokeBase(Delegate caller, object[] param);
        /// <summary>
        /// InvokeControl must be a Control, and BeginInvoke returns at once, so callers do not wait
        /// for handlers.
        /// </summary>
        private void _InvokeBase(Delegate caller, object[] param)
        {
            lock (this)
            {
                if (_InvokeControl != null)
                {
                    if (param == null)
                        ((System.Windows.Forms.Control)_InvokeControl).BeginInvoke(caller);
                    else
                        ((System.Windows.Forms.Control)_InvokeControl).BeginInvoke(caller, param);
                    return;
                }
            }
            // Without a control, DynamicInvoke runs the handler synchronously and its exceptions
            // reach the caller wrapped in TargetInvocationException.
            if (param == null)
                caller.DynamicInvoke(null);
            else
                caller.DynamicInvoke(param);
        }
        protected void UIInvoke(Delegate caller)
        {
            _InvokeBase(caller, null);
        }
        protected void UIInvoke(Delegate caller, params object[] param)
        {
            _InvokeBase(caller, param);
        }
    }
}
