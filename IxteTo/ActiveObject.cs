// IxteTo.ActiveObject: the platform SDK's active objects (calls queued to one owning thread and run there one by one),
// written for the parts that call it (005, 011, 012, 014, 015) with the members they call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace IxteTo.ActiveObject
{
    public delegate void TVoidFunc();

    public abstract class ActiveObject : IDisposable
    {
        private readonly Queue<TVoidFunc> m_calls = new Queue<TVoidFunc>();
        private volatile bool m_active;
        private volatile bool m_disposed;

        protected object Sync { get { return m_calls; } }
        protected abstract bool OnOwnThread { get; }
        protected abstract void Wake();
        protected virtual void OnStart() { }
        protected virtual void OnStop(bool _wait) { }
        protected virtual void OnDispose() { }

        public bool IsActive { get { return m_active; } }

        public void DoAsync(TVoidFunc _func)
        {
            lock (m_calls)
            {
                if (m_disposed) return;
                m_calls.Enqueue(_func);
                if (m_active) Wake();
            }
        }

        public void DoSync(TVoidFunc _func)
        {
            DoSync(_func, Timeout.Infinite);
        }

        // false when the call did not finish within _ms (or the object was disposed meanwhile)
        public bool DoSync(TVoidFunc _func, int _ms)
        {
            if (OnOwnThread)
            {
                _func();
                return true;
            }
            Exception _error = null;
            var _done = new ManualResetEvent(false);
            DoAsync(() =>
            {
                try { _func(); }
                catch (Exception ex) { Trace.TraceError("ActiveObject call failed: {0}", ex); _error = ex; }
                finally { _done.Set(); }
            });
            var _watch = Stopwatch.StartNew();
            while (!_done.WaitOne(50))
                if (m_disposed || (_ms != Timeout.Infinite && _watch.ElapsedMilliseconds >= _ms)) return false;
            if (_error != null) ExceptionDispatchInfo.Capture(_error).Throw();
            return true;
        }

        public T DoSync<T>(Func<T> _func)
        {
            T _result = default(T);
            DoSync(() => { _result = _func(); });
            return _result;
        }

        public void Start()
        {
            lock (m_calls)
            {
                if (m_disposed || m_active) return;
                m_active = true;
                OnStart();
                Wake();
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        // _wait: wait until the call now running on the owning thread has finished; queued calls stay for the next Start
        public void Stop(bool _wait)
        {
            lock (m_calls)
            {
                if (!m_active) return;
                m_active = false;
                Wake();
            }
            OnStop(_wait);
        }

        public void Dispose()
        {
            Stop(true);
            lock (m_calls)
            {
                if (m_disposed) return;
                m_disposed = true;
                m_calls.Clear();
            }
            OnDispose();
        }

        // runs the queued calls on the owning thread while active
        protected void RunCalls()
        {
            for (;;)
            {
                TVoidFunc _func;
                lock (m_calls)
                {
                    if (!m_active || m_calls.Count == 0) return;
                    _func = m_calls.Dequeue();
                }
                try { _func(); }
                catch (Exception ex) { Trace.TraceError("ActiveObject call failed: {0}", ex); }
            }
        }

        protected bool HasCalls { get { return m_calls.Count != 0; } }
    }

    // calls run on a private worker thread
    public class ActiveObjectOnThread : ActiveObject
    {
        private Thread m_thread;

        public ActiveObjectOnThread(bool _start)
        {
            if (_start) Start();
        }

        protected override bool OnOwnThread { get { return Thread.CurrentThread == m_thread; } }

        protected override void OnStart()
        {
            m_thread = new Thread(Loop) { IsBackground = true, Name = "ActiveObjectOnThread" };
            m_thread.Start();
        }

        protected override void Wake()
        {
            Monitor.PulseAll(Sync);
        }

        protected override void OnStop(bool _wait)
        {
            var _thread = m_thread;
            if (_wait && _thread != null && Thread.CurrentThread != _thread) _thread.Join();
        }

        private void Loop()
        {
            while (IsActive && m_thread == Thread.CurrentThread)
            {
                RunCalls();
                lock (Sync)
                    if (IsActive && !HasCalls) Monitor.Wait(Sync);
            }
        }
    }

    // calls run as window messages: on the thread of the managed control whose handle is given, else on a private
    // thread with a message loop and a hidden control
    public class ActiveObjectOnWindowMessages : ActiveObject
    {
        private Control m_control;
        private readonly bool m_own_thread;

        public ActiveObjectOnWindowMessages(bool _start) : this(_start, IntPtr.Zero) { }

        public ActiveObjectOnWindowMessages(bool _start, IntPtr _hwnd)
        {
            m_control = _hwnd == IntPtr.Zero ? null : Control.FromChildHandle(_hwnd);
            if (m_control == null)
            {
                m_own_thread = true;
                var _ready = new ManualResetEvent(false);
                var _thread = new Thread(() =>
                {
                    m_control = new Control();
                    var _h = m_control.Handle;
                    _ready.Set();
                    Application.Run();
                }) { IsBackground = true, Name = "ActiveObjectOnWindowMessages" };
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
                _ready.WaitOne();
            }
            if (_start) Start();
        }

        protected override bool OnOwnThread { get { return !m_control.InvokeRequired; } }

        protected override void Wake()
        {
            try { m_control.BeginInvoke((MethodInvoker)RunCalls); }
            catch (Exception ex) { Trace.TraceError("ActiveObject post failed: {0}", ex); }
        }

        protected override void OnStop(bool _wait)
        {
            if (!_wait || OnOwnThread) return;
            try { m_control.Invoke((MethodInvoker)delegate { }); }
            catch (Exception ex) { Trace.TraceError("ActiveObject stop failed: {0}", ex); }
        }

        protected override void OnDispose()
        {
            if (!m_own_thread) return;
            var _control = m_control;
            try { _control.BeginInvoke((MethodInvoker)delegate { _control.Dispose(); Application.ExitThread(); }); }
            catch (Exception ex) { Trace.TraceError("ActiveObject dispose failed: {0}", ex); }
        }
    }
}
