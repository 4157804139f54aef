/*
 * Runs one background worker thread that drains items given to Append and passes each to the
 * subclass's OnProcess. Producers and the worker share a main queue and an overflow buffer that
 * takes new items once the main queue passes the limit. The worker moves the buffer back into the
 * main queue when that queue runs dry. An auto-reset event wakes the worker after each Append, and
 * a second event with the exit flag stops it.
 */
namespace ElsaVia
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    //Async 工具包
    //以 ThreadQueueBase 為基底繼承此 class, 即可擁有 Async 功能
    internal abstract class ThreadQueueBase<T>
    {
        protected Queue<T> _lstQueues;
        protected Queue<T> _lstQueues_buffer;
        /// <summary>
        /// Main-queue size above which Append switches to the overflow buffer; the item that trips
        /// it still goes to the main queue.
        /// </summary>
        private int _activatebufferlimit = 20000;
        protected bool _activatebuffer;
        protected System.Threading.AutoResetEvent _evtAppend;
        protected System.Threading.AutoResetEvent _evtExit;
        protected bool _exitFlag;
        protected bool _pauseFlag;
        private string _queuename;
        protected System.Threading.Thread _thdBackground;

        public ThreadQueueBase()
        {
            _queuename = "";
            _lstQueues = new Queue<T>();
            _lstQueues_buffer = new Queue<T>();
            _activatebuffer = false;
            this._evtAppend = new System.Threading.AutoResetEvent(false);
            this._evtExit = new System.Threading.AutoResetEvent(false);
            this._thdBackground = new System.Threading.Thread(new System.Threading.ThreadStart(this.ThreadStart));
            this._thdBackground.IsBackground = true;
        }

        public void Append(T value)
        {
            // Null items are dropped without signalling the worker.
            if (value == null)
            {
                return;
            }
            if (false == _activatebuffer)
            {
                lock (_lstQueues)
                {
                    if (_lstQueues.Count > _activatebufferlimit) _activatebuffer = true;
                    _lstQueues.Enqueue(value);
                }
            }
            else
            {
                bool buffered = false;
                lock (_lstQueues_buffer)
                {
                    // The flag is rechecked under the buffer lock because the worker may have
                    // drained the buffer and cleared it meanwhile; the item then falls back to the
                    // main queue.
                    if (_activatebuffer)
                    {
                        _lstQueues_buffer.Enqueue(value);
                        buffered = true;
                    }
                }
                if (!buffered)
                {
                    lock (_lstQueues)
                    {
                        _lstQueues.Enqueue(value);
                    }
                }
            }
            this._evtAppend.Set();
        }

        public bool IsAlive
        {
            get
            {
                return this._thdBackground.IsAlive;
            }
        }

        public void StartThread()
        {
            if (this.IsAlive)
            {
                throw new InvalidOperationException("Already running");
            }
            this._exitFlag = false;
            this._evtExit.Reset();
            this._thdBackground.Start();
        }

        public string Name
        {
            get
            {
                return _queuename;
            }
            set
            {
                _queuename = value;
            }
        }

        public void EndThread()
        {
            if (!this.IsAlive)
            {
                throw new InvalidOperationException("Not running now");
            }
            this._evtExit.Set();
            this._exitFlag = true;
            // A Thread cannot be restarted, so a new one is made for the next StartThread. The old
            // worker returns once it sees it is no longer _thdBackground or takes the exit event.
            // There is no Join, so it may still be finishing an item.
            this._thdBackground = new System.Threading.Thread(new System.Threading.ThreadStart(this.ThreadStart));
        }

        protected abstract void OnProcess(T value);
        protected virtual void ThreadStart()
        {
            T data;
            System.Threading.WaitHandle[] waitHandleArray = new System.Threading.WaitHandle[] { this._evtExit, this._evtAppend };
            while (!this._exitFlag && this._thdBackground == System.Threading.Thread.CurrentThread)
            {
                // Blocks only when the main queue is empty; index 0 of the wait array is the exit
                // event, which ends the thread.
                if ((this._lstQueues.Count == 0) && (System.Threading.WaitHandle.WaitAny(waitHandleArray, -1, true) == 0))
                {
                    return;
                }
                data = default(T);
                lock (this._lstQueues)
                {
                    if (this._lstQueues.Count > 0)
                    {
                        data = this._lstQueues.Dequeue();
                    }
                    else
                    {
                        // With the main queue empty, buffered items are moved across in order, the
                        // buffer is switched off, and the first item is taken.
                        if (_activatebuffer)
                        {
                            lock (_lstQueues_buffer)
                            {
                                foreach (T item in _lstQueues_buffer)
                                {
                                    _lstQueues.Enqueue(item);
                                }
                                _lstQueues_buffer.Clear();
                                _activatebuffer = false;
                                if (this._lstQueues.Count > 0)
                                {
                                    data = this._lstQueues.Dequeue();
                                }
                                else
                                {
                                    this._pauseFlag = true;
                                }
                            }
                        }
                        else
                        {
                            this._pauseFlag = true;
                        }
                    }
                }
                // _pauseFlag marks a round with nothing dequeued, so OnProcess never sees
                // default(T). Exceptions from OnProcess are swallowed so one bad item does not end
                // the worker.
                if (!this._pauseFlag)
                {
                    try
                    {
                        this.OnProcess(data);
                    }
                    catch (Exception)
                    {
                    }
                }
                this._pauseFlag = false;
            }
        }
    }

}
