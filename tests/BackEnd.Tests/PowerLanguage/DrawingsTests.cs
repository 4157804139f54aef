using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PowerLanguage;
using PowerLanguageExample;
using Xunit;

namespace BackEnd.Tests.PowerLanguage
{
    public class DrawingsTests
    {
        public interface IArrow : IArrowObject, IDisposable { }
        public interface ILine : ITrendLineObject, IDisposable { }

        class Arrows : ArrowCreator<IArrow>
        {
            public bool? Same;
            public override IArrowObject Create(ChartPoint p, bool up, int dataStream) { return null; }
            public override IArrowObject Create(ChartPoint p, bool up, bool same) { Same = same; return null; }
            public override IArrowObject Active { get { return null; } }
            public override bool GetFirst(EDrawingSource s, out IArrow d) { d = null; return false; }
            public override bool GetNext(EDrawingSource s, IArrow prev, out IArrow d) { d = null; return false; }
        }

        class Lines : TrendLineCreator<ILine>
        {
            public bool? Same;
            public override ITrendLineObject Create(ChartPoint b, ChartPoint e, int dataStream) { return null; }
            public override ITrendLineObject Create(ChartPoint b, ChartPoint e, bool same) { Same = same; return null; }
            public override ITrendLineObject Active { get { return null; } }
            public override bool GetFirst(EDrawingSource s, out ILine d) { d = null; return false; }
            public override bool GetNext(EDrawingSource s, ILine prev, out ILine d) { d = null; return false; }
        }

        [Fact]
        public void DrawingsAreListedLazilyWithOneWrapperPerId()
        {
            var texts = new ExampleTexts();
            ITextContainer c = texts;
            var a = c.Create(new ChartPoint(DateTime.Today, 1), "a");
            c.Create(new ChartPoint(DateTime.Today, 2), "b", 0);
            var all = c.GetTextObjects(EDrawingSource.AnyTechOrManual);
            Assert.Equal(new[] { "a", "b" }, all.Select(t => t.Text));
            c.Create(new ChartPoint(DateTime.Today, 3), "c");
            Assert.Equal(new[] { "a", "b", "c" }, all.Select(t => t.Text));
            Assert.Same(a, all.First());
            Assert.Equal(3, texts.WrappersMade);
            Assert.True(a.Delete());
            Assert.False(a.Exist);
            Assert.Equal(new[] { "b", "c" }, all.Select(t => t.Text));
            var arrows = new Arrows();
            ((IArrowContainer)arrows).Create(new ChartPoint(), true);
            Assert.False(arrows.Same);
            var lines = new Lines();
            ((ITrendLineContainer)lines).Create(new ChartPoint(), new ChartPoint());
            Assert.False(lines.Same);
            Assert.Empty(((ITrendLineContainer)lines).GetTrendLineObjects(EDrawingSource.CurrentTech));
        }

        class Registrator : ChartCustomDrawRegistrator
        {
            public int Activated, Deactivated;
            public override IDrawDataEnviroment Environment { get { return null; } }
            protected override void activate() { Activated++; }
            protected override void deactivate() { Deactivated++; }
            public override void ReDraw() { }
            public void Init() { OnInitialize(); }
            public void Draw(DrawContext c) { OnDraw(c, EDrawPhases.BeforeSeries); }
        }

        class Drawer : IChartCustomDrawer
        {
            public EDrawPhases? Phase;
            public void Draw(DrawContext c, EDrawPhases phase) { Phase = phase; c.graphics.FillRectangle(Brushes.Red, c.DrawRect); }
        }

        [Fact]
        public void CustomDrawersAreActivatedAndDraw()
        {
            var r = new Registrator();
            IChartCustomDrawRegistrator ir = r;
            var d = new Drawer();
            ir.Register(d);
            Assert.Equal(0, r.Activated);
            r.Init();
            Assert.Equal(1, r.Activated);
            using (var bmp = new Bitmap(20, 20))
            using (var g = Graphics.FromImage(bmp))
            {
                var hdc = g.GetHdc();
                var ctx = new DrawContext(hdc, new RectangleF(0, 0, 20, 20), new RectangleF(0, 0, 10, 10), null, true, Color.White, IntPtr.Zero);
                r.Draw(ctx);
                ctx.Free();
                g.ReleaseHdc(hdc);
            }
            Assert.Equal(EDrawPhases.BeforeSeries, d.Phase);
            ir.Unregister(d);
            Assert.Equal(2, r.Deactivated);
        }

        class Bar : CustomToolBar
        {
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
            public IntPtr Created, Destroyed;
            public Bar(IntPtr h) : base(h) { start(); }
            protected override void on_create_control(IntPtr h) { Calls.Enqueue("create"); Created = h; }
            protected override void on_destroy_control(IntPtr h) { Destroyed = h; Calls.Enqueue("destroy"); }
            protected override void hide_control() { Calls.Enqueue("hide"); }
            protected override void show_control() { Calls.Enqueue("show"); }
            protected override void on_dock_changed(DockStyle style, bool before) { }
            public CustomToolBarsPool Pool; public Thread Getter; public CustomToolBar Got;
            protected override bool Dispose()
            {
                if (Pool != null) { Getter = new Thread(() => Got = Pool.Get(ChartHwnd)); Getter.Start(); Getter.Join(300); }
                return base.Dispose();
            }
        }

        class Pool : CustomToolBarsPool
        {
            protected override CustomToolBar create_tb(IntPtr h) { return new Bar(h); }
        }

        [Fact]
        public void ToolBarIsCreatedFilledHiddenAndDisposed()
        {
            var pool = new Pool();
            var tb = (Bar)pool.Get(new IntPtr(5));
            Assert.Same(tb, pool.Get(new IntPtr(5)));
            int items = 0;
            ((ICustomToolBar)tb).AccessToolBar(s => { s.Items.Add("Go"); items = s.Items.Count; });
            Assert.Equal(1, items);
            tb.Visible = false;
            pool.Free(tb);
            pool.Free(tb);
            var w = Stopwatch.StartNew();
            while (!tb.Calls.Contains("destroy") && w.ElapsedMilliseconds < 5000) Thread.Sleep(20);
            Assert.Equal(new[] { "create", "hide", "destroy" }, tb.Calls);
            Assert.Equal(tb.Created, tb.Destroyed); // the host destroys the handle it was given
            Assert.True(tb.Disposed);
            var again = (Bar)pool.Get(new IntPtr(5));
            Assert.NotSame(tb, again);
            again.Pool = pool; // a Get while the last Free disposes the toolbar gets a new one
            pool.Free(again);
            again.Getter.Join();
            Assert.NotSame(again, again.Got);
            Assert.False(again.Got.Disposed);
            pool.Free(again.Got);
        }
    }
}
