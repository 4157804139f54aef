// The host's part of PowerLanguage in its plainest form: bar buffers, variables, orders and text drawings.
using System;
using System.Collections.Generic;
using System.Drawing;
using PowerLanguage;
using PowerLanguage.details;

namespace PowerLanguageExample
{
    /// <summary>Ring of bar slots: bar n lives in slot n % size; CloseBar and Recovery copy the last closed bar into the current one.</summary>
    public sealed class RingIndexator : Indexator
    {
        private readonly int m_size;
        public int Bar { get; set; }

        public RingIndexator(int size) { m_size = size; }

        public int this[int barsAgo] { get { return ((Bar - barsAgo) % m_size + m_size) % m_size; } }
        public int BufferSize { get { return m_size; } }
        public void CloseBarIndexes(out int src, out int dst) { src = this[1]; dst = this[0]; }
        public void RecoveryIndexes(out int src, out int dst) { src = this[1]; dst = this[0]; }
    }

    /// <summary>Keeps the study's variables and moves them bar by bar.</summary>
    public class StudyHost : IStudyControl
    {
        public RingIndexator Indexer;
        public readonly List<IVariablesControl> Variables = new List<IVariablesControl>();
        public readonly List<IFunctionAbstract> Functions = new List<IFunctionAbstract>();

        public StudyHost(int bufferSize) { Indexer = new RingIndexator(bufferSize); }

        public Indexator GetIndexer(int dataStream) { return Indexer; }
        public void AddVariable(IVariablesControl var, int dataStream) { Variables.Add(var); }
        public void AddFunction(IFunctionAbstract func) { Functions.Add(func); }
        public int StudyDataNumber { get { return 1; } }

        public void Initialize() { Variables.ForEach(v => v.Initialize()); }
        public void CloseBar() { Indexer.Bar++; Variables.ForEach(v => v.CloseBar()); }
        public void Recovery() { Variables.ForEach(v => v.Recovery()); }
    }

    /// <summary>Registers orders and prints the ones a study sends.</summary>
    public class PrintingOrderControl : IOrderControl
    {
        public readonly List<Order> Registered = new List<Order>();
        public readonly List<SOrder> Generated = new List<SOrder>();

        public int RegisterOrder(Order info)
        {
            Registered.Add(info);
            return Registered.Count;
        }

        public void GenerateOrder(SOrder order)
        {
            Generated.Add(order);
            var info = Registered[order.OrderID - 1];
            Console.WriteLine("order #{0} {1} {2} {3} lots {4}{5} prices {6}/{7}", order.OrderID, info.Name, info.Action, info.Category,
                order.Contract.Contract, order.Contract.IsDefault ? " (default)" : "", order.Price1, order.Price2);
        }
    }

    public sealed class ExampleOrderCreator : OrderCreator
    {
        private readonly IOrderControl m_host;

        public ExampleOrderCreator(IOrderControl host) { m_host = host; }

        protected override IOrderObject CreateOrder(Order info)
        {
            switch (info.Category)
            {
                case OrderCategory.Market: return new COrderMarket(info, m_host);
                case OrderCategory.StopLimit: return new COrderStopLimit(info, m_host);
                default: return new COrderPriced(info, m_host);
            }
        }
    }

    /// <summary>The host's text drawings, by id, in the order they were made.</summary>
    public sealed class ExampleTexts : TextCreator<ExampleText>, DrawingsContainer<ExampleText>.IDrawingCreator
    {
        internal readonly List<int> Ids = new List<int>();
        public int WrappersMade { get; private set; }

        public override ITextObject Create(ChartPoint point, string text, int dataStream) { return Create(point, text, false); }

        public override ITextObject Create(ChartPoint point, string text, bool onSameSubchart)
        {
            Ids.Add(Ids.Count == 0 ? 1 : Ids[Ids.Count - 1] + 1);
            var t = get_from_cache(Ids[Ids.Count - 1], this);
            t.Location = point;
            t.Text = text;
            Console.WriteLine("text #{0} \"{1}\" at {2}", t.ID, text, point);
            return t;
        }

        public override ITextObject Active { get { return Ids.Count == 0 ? null : get_from_cache(Ids[Ids.Count - 1], this); } }

        public override bool GetFirst(EDrawingSource drawingSource, out ExampleText drw)
        {
            drw = Ids.Count == 0 ? null : get_from_cache(Ids[0], this);
            return drw != null;
        }

        public override bool GetNext(EDrawingSource drawingSource, ExampleText prev, out ExampleText drw)
        {
            var i = Ids.IndexOf(prev.ID) + 1;
            drw = i == 0 || i >= Ids.Count ? null : get_from_cache(Ids[i], this);
            return drw != null;
        }

        ExampleText DrawingsContainer<ExampleText>.IDrawingCreator.Create(int id)
        {
            WrappersMade++;
            return new ExampleText(id, this);
        }
    }

    public sealed class ExampleText : TextObject, IDisposable
    {
        private readonly ExampleTexts m_owner;
        private readonly HashSet<FontStyle> m_font = new HashSet<FontStyle>();

        public ExampleText(int id, ExampleTexts owner) : base(id) { m_owner = owner; }

        public override bool Exist { get { return m_owner.Ids.Contains(ID); } }
        public override bool Delete() { return m_owner.Ids.Remove(ID); }
        public override bool Locked { set { } }
        public override Color Color { get; set; }
        public override Color BGColor { get; set; }
        public override ChartPoint Location { get; set; }
        public override ETextStyleH HStyle { get; set; }
        public override ETextStyleV VStyle { get; set; }
        public override bool Border { get; set; }
        public override int Size { get; set; }
        public override bool HaveFont(FontStyle style) { return m_font.Contains(style); }
        public override void SetFont(FontStyle style, bool val) { if (val) m_font.Add(style); else m_font.Remove(style); }
        public override string FontName { get; set; }
        public override string Text { get; set; }
        public void Dispose() { }
    }
}
