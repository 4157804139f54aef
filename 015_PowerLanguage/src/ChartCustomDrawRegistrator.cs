/*
 * Lets drawers register with a chart and be called on each draw pass. DrawContext turns a native
 * device-context handle and a font handle into GDI+ objects for one pass, and Free releases them.
 * ChartCustomDrawRegistrator keeps the list of drawers. It calls activate when the first drawer
 * arrives after initialization and deactivate when the last one leaves, and it repeats that
 * pairing on initialization. ROList exposes a list through a read-only interface, and
 * ROListDisposable also disposes every item once.
 */
using System.Collections.Generic;
using System.Drawing;

namespace PowerLanguage
{
    public static class _IDrawSymbolBarsExtensions
    {
        /// <summary>
        /// Both helpers assume at least one bar is present; neither checks Count before indexing.
        /// </summary>
        public static Bar Last(this IDrawSymbolBars _this)
        {
            return _this[_this.Count - 1u];
        }

        public static Bar First(this IDrawSymbolBars _this)
        {
            return _this[0u];
        }
    }

    public sealed class DrawContext
    {
        public readonly Graphics graphics;
        public readonly RectangleF FullRect;
        public readonly RectangleF DrawRect;
        public RectangleF DirtyRect;
        public bool ReDraw;
        public readonly bool FinalDraw;
        public readonly IDrawDataEnviroment Environment;
        public readonly Color BackGround;
        public readonly System.Drawing.Font StatusLineFont;

        public DrawContext(
            System.IntPtr graphics, 
            RectangleF fullRect, 
            RectangleF drawRect, 
            IDrawDataEnviroment evnironment, 
            bool finalDraw, 
            Color backGround, System.IntPtr sl_font)
        {
            // Font.FromHfont and Graphics.FromHdc wrap the native handles passed in, and Free
            // disposes both wrappers.
            this.StatusLineFont = System.Drawing.Font.FromHfont(sl_font);
            this.graphics = Graphics.FromHdc(graphics);
            this.FullRect = fullRect;
            this.DrawRect = drawRect;
            this.Environment = evnironment;
            this.FinalDraw = finalDraw;
            this.BackGround = backGround;
            // The dirty area starts as the whole drawable area and ReDraw starts false. Both are
            // public mutable fields that drawers can change during the pass.
            this.DirtyRect = drawRect;
            this.ReDraw = false;
        }

        /// <summary>
        /// Call this once the pass is over, because the constructor created the Graphics and Font
        /// objects.
        /// </summary>
        public void Free()
        {
            graphics.Dispose();
            this.StatusLineFont.Dispose();
        }
    }

    public abstract class ChartCustomDrawRegistrator : IChartCustomDrawRegistrator
    {
        public abstract IDrawDataEnviroment Environment { get; }
        protected abstract void activate();
        protected abstract void deactivate();
        public abstract void ReDraw();

        protected void OnInitialize()
        {
            OnInitializeEx(false);
        }

        /// <summary>
        /// Marks the registrator initialized. If drawers are already registered, it deactivates and
        /// then activates again; with _force_deactivate_only set to true it only deactivates. With
        /// no drawers nothing else happens, and the next Register will activate.
        /// </summary>
        protected void OnInitializeEx(bool _force_deactivate_only)
        {
            lock (this)
            {
                m_initialized = true;
                bool has_items;
                // m_items has its own lock because OnDraw takes only that lock. Drawing therefore
                // never waits on the outer lock, which is held across activate and deactivate.
                lock (m_items)
                {
                    has_items = 0 < m_items.Count;
                }
                if (has_items)
                {
                    deactivate();
                    if (false == _force_deactivate_only)
                    {
                        activate();
                    }
                }
            }
        }

        protected void OnDraw(DrawContext context, EDrawPhases _phase)
        {
            IChartCustomDrawer[] arr;
            lock (m_items)
            {
                // The list is copied under the lock and drawers run without it. Register or
                // Unregister on another thread cannot change the list during iteration, and a
                // drawer can unregister itself while drawing.
                arr = m_items.ToArray();
            }
            foreach (var drw in arr)
            {
                drw.Draw(context, _phase);
            }
        }

        void IChartCustomDrawRegistrator.Register(IChartCustomDrawer drawer)
        {
            lock (this)
            {
                bool activated;
                lock (m_items)
                {
                    // Activation happens only for the first drawer and only after OnInitialize has
                    // run. It is called before the drawer is added.
                    activated = 0 == m_items.Count && m_initialized;
                }
                if (activated)
                {
                    activate();
                }

                lock (m_items)
                {
                    m_items.Add(drawer);
                }
            }
        }

        void IChartCustomDrawRegistrator.Unregister(IChartCustomDrawer drawer)
        {
            lock (this)
            {
                bool deactivated;
                lock (m_items)
                {
                    // Removing a drawer that was never registered leaves the list unchanged. If
                    // the list is then empty and initialized, deactivate is still called.
                    m_items.Remove(drawer);
                    deactivated = 0 == m_items.Count && m_initialized;
                }
                if (deactivated)
                {
                    deactivate();
                }
            }
        }

        /// <summary>
        /// Set to true by OnInitializeEx and never cleared.
        /// </summary>
        private volatile bool m_initialized = false;
        private readonly List<IChartCustomDrawer> m_items = new List<IChartCustomDrawer>();
    }

    public class ROList<T> : IROList<T>
    {
        /// <summary>
        /// Items returns the underlying mutable list, so the owner can fill it while consumers see
        /// only the read-only interface.
        /// </summary>
        public List<T> Items { get { return m_impl; } }
        public int Count { get { return m_impl.Count; } }
        public T this[int idx] { get { return m_impl[idx]; } }

        public IEnumerator<T> GetEnumerator()
        {
            return m_impl.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected readonly List<T> m_impl = new List<T>();
    }

    /// <summary>
    /// <see cref="ROList{T}"/> where T is <see cref="System.IDisposable"/> with automatic 
    /// <see cref="System.IDisposable"/> invocation for each item on <see cref="ROListDisposable{T}.Dispose"/>.
    /// </summary>
    /// <typeparam name="T">Item type</typeparam>
    public class ROListDisposable<T> : ROList<T>, System.IDisposable where T : System.IDisposable
    {
        /// <summary>
        /// The disposed flag turns repeat calls into no-ops. The list is copied and cleared before
        /// any item is disposed, so it is empty even while items are being disposed.
        /// </summary>
        public void Dispose()
        {
            if(disposed)
                return;

            disposed = true;

            var arr = m_impl.ToArray();
            m_impl.Clear();

            foreach (var d in arr)
                d.Dispose();
        }

        private volatile bool disposed = false;
    }
}
