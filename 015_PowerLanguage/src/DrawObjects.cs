/*
 * Abstract bases for chart drawing objects — text, trend lines and arrows — that share one
 * identity rule. Each object carries an integer ID, and equality and hashing use only that ID
 * together with the concrete runtime type. Subclasses supply the existence check, deletion,
 * locking and every visual property. The typed Equals overloads for each interface all pass
 * through Equals(object), so the same rule holds whichever interface a caller compares through.
 */
using System;
using System.Drawing;

namespace PowerLanguage
{
    public abstract class DrawingAbstract : IDrawObject, IEquatable<IDrawObject>, IEquatable<DrawingAbstract>
    {
         protected readonly int m_id;

        public abstract bool Exist { get; }

        public abstract bool Delete();

        public abstract bool Locked { set; }

        protected DrawingAbstract(int id)
        {
            m_id = id;
        }

        /// <summary>
        /// Compares the concrete runtime type and the ID; Equals(object) calls this method
        /// after its own type check.
        /// </summary>
        public bool Equals(DrawingAbstract obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return obj.m_id == m_id;
        }

        public bool Equals(IDrawObject other)
        {
            // Routing through Equals(object) adds the exact-type check, so an IDrawObject
            // implemented by an unrelated class is never equal to this one.
            return Equals((object) other);
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // For example, two instances of the same concrete trend line class with ID 7 are
            // equal. A text object and a trend line that both have ID 7 are not, because their
            // types differ.
            if (obj.GetType() != GetType()) return false;
            return Equals((DrawingAbstract) obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            // Returning the ID keeps hashing consistent with equality, since equal objects always
            // share an ID.
            return m_id;
        }

        public int ID
        {
            get { return m_id; }
        }
    }

    public abstract class TextObject:DrawingAbstract, ITextObject, IEquatable<ITextObject>
    {
        protected TextObject(int id) : base(id) {}

        public bool Equals(ITextObject other)
        {
            // Takes the same path as the base class, so text objects compare by concrete type and
            // ID.
            return Equals((object) other);
        }

        public abstract Color Color { get; set; }
        public abstract Color BGColor { get; set; }
        public abstract ChartPoint Location { get; set; }
        public abstract ETextStyleH HStyle { get; set; }
        public abstract ETextStyleV VStyle { get; set; }
        public abstract bool Border { get; set; }
        public abstract int Size { get; set; }
        public abstract bool HaveFont(FontStyle style);
        public abstract void SetFont(FontStyle style, bool val);
        public abstract string FontName { get; set; }
        public abstract string Text { get; set; }
    }

    public abstract class TrendLine : DrawingAbstract, ITrendLineObject, IEquatable<ITrendLineObject>
    {
        protected TrendLine(int id) : base(id) { }

        public bool Equals(ITrendLineObject other)
        {
            // Trend lines follow the same type-and-ID rule through Equals(object).
            return Equals((object) other);
        }

        public abstract ChartPoint Begin { get; set; }
        public abstract ChartPoint End { get; set; }
        public abstract Color Color { get; set; }
        public abstract ETLStyle Style { get; set; }
        public abstract EAlertType Alert { get; set; }
        public abstract int Size { get; set; }
        public abstract bool ExtLeft { get; set; }
        public abstract bool ExtRight { get; set; }
        public abstract double PriceValue(DateTime dateTime);
    }

    public abstract class Arrow : DrawingAbstract, IArrowObject, IEquatable<IArrowObject>
    {
        protected Arrow(int id) : base(id) { }

        public bool Equals(IArrowObject other)
        {
            return Equals((object) other);
        }

        public abstract ChartPoint Location { get; set; }
        public abstract EArrowForms Style { get; set; }
        public abstract bool Direction { get; }
        public abstract int Size { get; set; }
        public abstract Color Color { get; set; }
        public abstract  Color TextColor { get; set; }
        public abstract  Color TextBGColor { get; set; }
        public abstract  string Text { get; set; }
        public abstract int TextSize { get; set; }
        public abstract bool HaveFont(FontStyle style);
        public abstract void SetFont(FontStyle style, bool val);
        public abstract string FontName { get; set; }
    }
}
