/*
 * Hosts a Windows Forms tool strip on a chart window and shares one instance for each chart
 * handle. CustomToolBarsPool looks up or creates the tool bar for a window and counts users with
 * AddRef and Release. Free drops the tool bar from the pool once the last reference is released.
 * CustomToolBar runs all control work through its active object: start builds the strip there, and
 * disposal destroys it there. Subclasses supply creation, showing, hiding, destruction and
 * reactions to docking changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using IxteTo.ActiveObject;

namespace PowerLanguage
{
    public abstract class CustomToolBarsPool
    {
        public CustomToolBar Get(IntPtr chart_hwnd)
        {
            // Loops until it can return a live existing tool bar, a newly stored one, or null. A
            // disposed entry is removed and the lookup is tried again.
            for (;;)
            {
                lock (this)
                {
                    CustomToolBar _tb;
                    if (m_tool_bars_per_chart.TryGetValue(chart_hwnd, out _tb))
                    {
                        if (_tb.Disposed)
                        {
                            m_tool_bars_per_chart.Remove(chart_hwnd);
                            continue;
                        }

                        _tb.AddRef();
                        return _tb;
                    }
                }

                // Creation runs outside the lock, so another thread may store a tool bar for the
                // same window first. In that case the new one is released, which disposes it
                // because its count starts at 1, and the loop then picks up the stored one.
                CustomToolBar tb;
                try
                {
                    // Any exception from the subclass factory makes Get return null.
                    tb = create_tb(chart_hwnd);
                }
                catch (Exception)
                {
                    return null;
                }

                lock (this)
                {
                    if (m_tool_bars_per_chart.ContainsKey(chart_hwnd) == false)
                    {
                        m_tool_bars_per_chart[chart_hwnd] = tb;
                        // A new tool bar is returned with its starting count of 1 and no AddRef
                        // call, whereas an existing one gets AddRef.
                        return tb;
                    }
                }

                tb.Release();
            }
        }

        public void Free(CustomToolBar _tb)
        {
            lock(this)
            {
                // The pool entry is removed only when this release brought the count to zero and
                // disposed the tool bar.
                if (_tb.Release() == false)
                    return;
                m_tool_bars_per_chart.Remove(_tb.ChartHwnd);
            }
        }

        protected abstract CustomToolBar create_tb(IntPtr _h);
        readonly Dictionary<IntPtr, CustomToolBar> m_tool_bars_per_chart = new Dictionary<IntPtr, CustomToolBar>();
    }

    public abstract class CustomToolBar : ICustomToolBar
    {
        void ICustomToolBar.AccessToolBar(ToolBarAction action)
        {
            // Runs the action through the active object and waits, with the 2000 limit set in
            // DoSync. The async variant queues the action without waiting.
            DoSync(() => action(m_tb));
        }

        void ICustomToolBar.AccessToolBarAsync(ToolBarAction action)
        {
            m_ao.DoAsync(() => action(m_tb));
        }

        private MyToolStrip m_tb;
        private ActiveObject m_ao;
        private volatile bool disposed = false;

        /// <summary>
        /// Write-only property: it shows or hides the control through the subclass, waiting for the
        /// active object.
        /// </summary>
        public bool Visible
        {
            set
            {
                if (value)
                    DoSync(show_control);
                else
                    DoSync(hide_control);
            }
        }

        public IntPtr ChartHwnd { get; private set; }

        protected abstract void on_create_control(IntPtr _handle);
        protected abstract void on_destroy_control(IntPtr _handle);
        protected abstract void hide_control();
        protected abstract void show_control();
        protected abstract void on_dock_changed(DockStyle _style, bool _before_or_after);

        /// <summary>
        /// A tool strip placed inside a UserControl. The UserControl's handle is what subclasses
        /// receive, and it is resized to match the strip whenever items or docking change.
        /// </summary>
        private sealed class MyToolStrip : ToolStrip
        {
            private readonly UserControl m_layout;
            private readonly CustomToolBar m_owner;

            public MyToolStrip(CustomToolBar mOwner)
            {
                m_layout = new UserControl();
                m_owner = mOwner;
                // для того чтоб получить корректный handle для окна ToolStrip 
                // добавим его в child окно
                m_layout.Controls.Add(this);
            }

            public IntPtr MyHandle
            {
                get { return m_layout.Handle; }
            }

            protected override void OnItemAdded(ToolStripItemEventArgs e)
            {
                recalc_bounds();
                base.OnItemAdded(e);
            }

            protected override void OnItemRemoved(ToolStripItemEventArgs e)
            {
                recalc_bounds();
                base.OnItemRemoved(e);
            }

            public override DockStyle Dock
            {
                get
                {
                    return base.Dock;
                }
                set
                {
                    base.Dock = value;
                    recalc_bounds();
                }
            }

            private void recalc_bounds()
            {
                // Guards calls that arrive before the constructor has assigned m_owner.
                if(m_owner != null)
                {
                    // An empty strip shrinks the layout to a zero rectangle; otherwise the layout
                    // takes the strip's bounds. Subclasses are then told that the dock change has
                    // finished.
                    m_layout.Bounds = 
                        0 >= Items.Count
                            ? new System.Drawing.Rectangle()
                            : this.Bounds;
                    m_owner._DockChangedFinish(Dock);
                }
            }
        }

        private void DoSync(TVoidFunc _func)
        {
            m_ao.DoSync(_func, 2000);
        }

        private long m_refs = 1L; // единица зарезервирована на жизнь объекта-владельца
        protected CustomToolBar(IntPtr _hndl)
        {
            ChartHwnd = _hndl;
            m_ao = new ActiveObjectOnWindowMessages(true, _hndl);
        }

        /// <summary>
        /// Subclasses must call this before the tool bar is used. Until it runs m_tb is null, and
        /// AccessToolBar would pass null to the action.
        /// </summary>
        protected void start()
        {
            DoSync(() =>
            {
                m_tb = new MyToolStrip(this);

                m_tb.SuspendLayout();
                m_tb.AutoSize = true;
                m_tb.Stretch = false;
                m_tb.BackColor = System.Drawing.SystemColors.Control;
                on_create_control(m_tb.MyHandle);
                m_tb.PerformLayout();
                m_tb.ResumeLayout();
                // Dock is set last, after layout resumes, so its setter sizes the layout and
                // raises the dock-finished callback on the finished strip.
                m_tb.Dock = DockStyle.Top;
            });
        }

        internal void _DockChangedStart(DockStyle _new)
        {
            on_dock_changed(_new, true);
        }

        internal void _DockChangedFinish(DockStyle _new)
        {
            on_dock_changed(_new, false);
        }

        public void AddRef()
        {
            Interlocked.Increment(ref m_refs);
        }

        public bool Release()
        {
            // Dispose runs only when the decrement reaches zero. The method returns true only if
            // this call disposed the object.
            return 0L == Interlocked.Decrement(ref m_refs)
                    && Dispose();
        }

        public bool Disposed
        {
            get
            {
                return disposed;
            }
        }

        /// <summary>
        /// Marks the object disposed at once and clears m_ao so later calls no longer reach it.
        /// Teardown is queued on the old active object: it destroys the subclass control, disposes
        /// the strip, and finally disposes the active object itself.
        /// </summary>
        protected virtual bool Dispose()
        {
            if (disposed)
                return false;

            disposed = true;
            var ao = m_ao;
            m_ao = null;

            ao?.DoAsync(() =>
            {
                if (m_tb != null)
                {
                    on_destroy_control(m_tb.MyHandle);
                    m_tb.Dispose();
                }

                m_tb = null;
                ao.Dispose();
            });
            return true;
        }
    }
}
