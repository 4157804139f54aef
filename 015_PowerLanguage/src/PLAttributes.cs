/*
 * Declares attributes that mark script properties as inputs and set options on a class. Most class
 * attributes carry one bool Value that defaults to true when no argument is given, and they
 * implement IBoolValueAttribute. IOGModeAttribute holds a nullable mode that stays null without an
 * argument. ExitFromOneEntryOnceAttribute holds the enum's default value when no argument is
 * given. Every attribute here is marked serializable.
 */
using System;

namespace PowerLanguage
{
    [Serializable, AttributeUsage(AttributeTargets.Property)]
    public class InputAttribute : Attribute
    {
        /// <summary>
        /// This is null when the attribute is written without arguments, because the parameterless
        /// constructor is chosen over the empty params form. [Input("A", "B")] stores an array of
        /// two items.
        /// </summary>
        public readonly string[] m_enumeration;

        public InputAttribute(params string[] _enumeration)
        {
            m_enumeration = _enumeration;
        }

        public InputAttribute()
        {
        }
    }

    [Serializable, AttributeUsage(AttributeTargets.Class)]

    public class RecoverDrawingsAttribute : Attribute, IBoolValueAttribute
    {
        public RecoverDrawingsAttribute(bool value)
        {
            Value = value;
        }

        /// <summary>
        /// Writing [RecoverDrawings] with no argument is the same as [RecoverDrawings(true)]. The
        /// other bool attributes below follow the same pattern.
        /// </summary>
        public RecoverDrawingsAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable, AttributeUsage(AttributeTargets.Class)]
    public class MouseEventsAttribute : Attribute, IBoolValueAttribute
    {
        public MouseEventsAttribute(bool value)
        {
            Value = value;
        }

        public MouseEventsAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable, AttributeUsage(AttributeTargets.Class)]
    public class SameAsSymbolAttribute : Attribute, IBoolValueAttribute
    {
        public SameAsSymbolAttribute(bool value)
        {
            Value = value;
        }

        public SameAsSymbolAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable, AttributeUsage(AttributeTargets.Class)]
    public class UpdateOnEveryTickAttribute : Attribute, IBoolValueAttribute
    {
        public UpdateOnEveryTickAttribute(bool value)
        {
            Value = value;
        }

        public UpdateOnEveryTickAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable, AttributeUsage(AttributeTargets.Class)]
    public class SkipIdenticalTicksAttribute : Attribute, IBoolValueAttribute
    {
        public SkipIdenticalTicksAttribute(bool value)
        {
            Value = value;
        }

        public SkipIdenticalTicksAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable, AttributeUsage(AttributeTargets.Class)]
    public class CalcAtOpenNextBarAttribute : Attribute, IBoolValueAttribute
    {
        public CalcAtOpenNextBarAttribute(bool value)
        {
            Value = value;
        }

        public CalcAtOpenNextBarAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }

    [Serializable, AttributeUsage(AttributeTargets.Class)]
    public class IOGModeAttribute : Attribute
    {
        public IOGModeAttribute(IOGMode value)
        {
            Value = value;
        }

        public IOGModeAttribute()
        {
        }

        /// <summary>
        /// Nullable, so an attribute written without a mode can be told apart from one that names
        /// any mode.
        /// </summary>
        public IOGMode? Value { get; set; }
    }

    [Serializable, AttributeUsage(AttributeTargets.Class)]
    public class ExitFromOneEntryOnceAttribute : Attribute
    {
        public ExitFromOneEntryOnceAttribute(ExitFromOneEntryOnce value)
        {
            Value = value;
        }

        public ExitFromOneEntryOnceAttribute()
        {
        }

        /// <summary>
        /// Not nullable: without an argument this holds the enum's default value, which can't be
        /// told apart from that value given explicitly.
        /// </summary>
        public ExitFromOneEntryOnce Value { get; set; }
    }

    [Serializable, AttributeUsage(AttributeTargets.Class)]
    public class AllowSendOrdersAlwaysAttribute : Attribute, IBoolValueAttribute
    {
        public AllowSendOrdersAlwaysAttribute(bool value)
        {
            Value = value;
        }

        public AllowSendOrdersAlwaysAttribute() : this(true)
        {
        }

        public bool Value { get; set; }
    }
}
