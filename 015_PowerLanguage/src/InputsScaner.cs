/*
 * Exposes properties marked with InputAttribute as text-editable inputs. Scan reads a type's
 * public properties, keeps those carrying the attribute, and wraps each one in an InputProxyImpl
 * bound to an optional instance. Each proxy converts between text and the property's type through
 * a shared table of known types, and falls back to enum parsing or a static Parse method. Values
 * are cached in the proxy: reading Value loads the property once, setting Value only parses, and
 * the underlying object is written only when Apply invokes the setter. Colors and fonts can also
 * be picked through a modal dialog.
 */
using System;
using System.Linq;

namespace PowerLanguage
{
    public class InputsScaner
    {
        /// <summary>
        /// Scans with no target object, so each proxy later invokes the property accessors with a
        /// null target.
        /// </summary>
        static public InputProxy[] Scan(Type type)
        {
            return Scan(type, null);
        }
        /// <summary>
        /// Binds every proxy to the given instance, whose runtime type is read first, so instance
        /// must not be null.
        /// </summary>
        static public InputProxy[] Scan(object instance)
        {
            return Scan(instance.GetType(), instance);
        }

        /// <summary>
        /// Only the first InputAttribute of each property is used, and inherited attributes are
        /// ignored because inherit is false. If an attributed property has an unsupported type or
        /// lacks an accessor, the constructor throws and the whole scan fails.
        /// </summary>
        static private InputProxy[] Scan(Type type, object instance)
        {
            var properties = type.GetProperties();

            return (from d in (from info in properties
                               select new
                               {
                                   info,
                                   attribs = info.GetCustomAttributes(typeof(InputAttribute), false)
                               })
                    where 0 < d.attribs.Length
                    select new InputProxyImpl(d.info, instance, (InputAttribute)d.attribs[0])
                   )
                   .Cast<InputProxy>()
                   .ToArray();
        }

        private sealed class InputProxyImpl : PowerLanguage.InputProxy, IDisposable
        {
            /// <summary>
            /// Keyed by exact property type. An entry here wins over the enum and Parse fallbacks
            /// in ToType, and only these entries can offer a custom editor.
            /// </summary>
            private static readonly System.Collections.Generic.Dictionary<Type, KnownType> s_supported_types =
                new System.Collections.Generic.Dictionary<Type, KnownType>
                {
                    {typeof(string), new KnownType((val) => {
                        return val;
                    })},
                    {typeof(DateTime), new DateTimeType()},
                    {typeof(System.Drawing.Color), new ColorType()},
                    {typeof(System.Double), new KnownType((s) => {
                        try {
                            return double.Parse(s, System.Globalization.NumberFormatInfo.InvariantInfo);
                        }
                        catch (FormatException) {}
                        catch(OverflowException) {}
                        return double.Parse(s); }, 
                        (o) => {
                            return ((double)o).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                        })},
                    {typeof(System.Drawing.Font), new FontType()}
                };

            /// <summary>
            /// Pairs a parse delegate with a format delegate. When no format delegate is given, the
            /// value's own ToString is used.
            /// </summary>
            class KnownType
            {
                public delegate string ToString(object o);
                public delegate object FromString(string s);
                public KnownType(FromString mFrom, ToString mTo)
                {
                    m_to=mTo;
                    m_from = mFrom;
                    if (null == m_to) {m_to = (o) => o.ToString(); }
                }
                public KnownType(FromString mFrom) : this(mFrom,null) {}

                public virtual bool SupportCustomEdit{get{return false;}}
                public virtual string Object2String(object o) {return m_to(o);}
                public virtual object String2Object(string str) {return m_from(str);}
                public virtual string DoCustomEdit(IntPtr hwnd,object mValue) { return Object2String(mValue);}
                private readonly ToString m_to;
                private readonly FromString m_from;
            }

            class ColorType : KnownType
            {
                /// <summary>
                /// Color text passes through the TypeDescriptor converter in invariant form in both
                /// directions.
                /// </summary>
                public ColorType() : base((s) => ColorConverter.ConvertFromInvariantString(s),
                                          (o) => ColorConverter.ConvertToInvariantString(o)) {}
                private static System.ComponentModel.TypeConverter ColorConverter { get { return System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Color));} }
                public override bool SupportCustomEdit { get { return true; } }
                /// <summary>
                /// Shows a modal ColorDialog preset to the current color and owned by the window
                /// wrapped from hwnd. On OK it returns the chosen color as text; otherwise it
                /// returns the current value's text.
                /// </summary>
                public override string DoCustomEdit(IntPtr hwnd, object mValue)
                {
                    var dialog = new System.Windows.Forms.ColorDialog
                    {
                        FullOpen = true,
                        AnyColor = true,
                        Color = (System.Drawing.Color)mValue
                    };
                    var wnd = System.Windows.Forms.NativeWindow.FromHandle(hwnd);
                    if(System.Windows.Forms.DialogResult.OK == dialog.ShowDialog(wnd))
                    {
                        return Object2String(dialog.Color);
                    }
                    return base.DoCustomEdit(hwnd, mValue);
                }
            }
            class FontType : KnownType
            {
                /// <summary>
                /// Here ColorConverter returns the converter for System.Drawing.Font, so font text
                /// round-trips in invariant form.
                /// </summary>
                public FontType() : base((s) => ColorConverter.ConvertFromInvariantString(s),
                                          (o) => ColorConverter.ConvertToInvariantString(o)) {}
                private static System.ComponentModel.TypeConverter ColorConverter { get { return System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Font));} }
                public override bool SupportCustomEdit { get { return true; } }
                public override string DoCustomEdit(IntPtr hwnd, object mValue)
                {
                    var dialog = new System.Windows.Forms.FontDialog
                    {
                        Font = (System.Drawing.Font)mValue
                    };
                    var wnd = System.Windows.Forms.NativeWindow.FromHandle(hwnd);
                    if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog(wnd))
                    {
                        return Object2String(dialog.Font);
                    }
                    return base.DoCustomEdit(hwnd, mValue);
                }
            }
            /// <summary>
            /// Has no format delegate, so dates are written with DateTime's own ToString in the
            /// current culture, and the TryParse branch reads that form back.
            /// </summary>
            class DateTimeType : KnownType
            {
                static readonly string[] s_dtformats = new string[]
                                           {
                                               //Choose a format from http://msdn.microsoft.com/en-us/library/8kb3ddd4.aspx
                                               "yyyyMMdd",	//Day
                                               "HH:mm:ss",	//Daily
                                               "HHmmss",	//Minute
                                               "HHmm",		//Minute very low frequency
                                               "yyyyMMdd HH:mm:ss",	// Multi day intervals of seconds
                                               "yyyy.MM.dd HH:mm:ss"
                                           };
                public DateTimeType() : base((val) =>
                {
                    DateTime ret;
                    // Current-culture parsing comes first. Only when it fails are the exact
                    // formats tried: for example "0930", if rejected, matches "HHmm" and gives
                    // 09:30 on the current date. ParseExact throws FormatException when no format
                    // matches.
                    if(DateTime.TryParse(val, out ret)) { return ret;}
                    return DateTime.ParseExact(val, s_dtformats, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                }) {}
            }

            /// <summary>
            /// Rejects the property unless its type is primitive, an enum, or in the table, and
            /// unless it has both accessors. Non-public accessors count, since both lookups pass
            /// true.
            /// </summary>
            public InputProxyImpl(System.Reflection.PropertyInfo info, object instance,InputAttribute _attr)
            {
                Name = info.Name;
                m_type = info.PropertyType;
                m_list = _attr.m_enumeration;

                if(!m_type.IsPrimitive && !m_type.IsEnum && !s_supported_types.ContainsKey(m_type))
                {
                    throw new WrongInputFormatException(Name);
                }
                m_setter = info.GetSetMethod(true);
                m_getter = info.GetGetMethod(true);

                if (null == m_setter || null == m_getter)
                { throw new WrongInputFormatException(Name); }
                m_instance = instance;
            }

            /// <summary>
            /// Drops the target reference; any later read or Apply then invokes the accessors with
            /// a null target.
            /// </summary>
            public void Dispose()
            {
                m_instance = null;
            }

            private readonly System.Type m_type;
            private readonly System.Reflection.MethodInfo m_setter;
            private readonly System.Reflection.MethodInfo m_getter;
            private object m_instance;
            private readonly string[] m_list;

            public string Name { get; private set; }

            /// <summary>
            /// Reading returns the cached value as text and loads it from the property on first
            /// use; a null value gives an empty string. Writing parses into the property type and
            /// caches the result without calling the setter, so bad text throws here and leaves the
            /// cache unchanged.
            /// </summary>
            public string Value
            {
                get
                {
                    return (null != inited_value) ? ToString : string.Empty;
                }
                set
                {
                    m_value = ToType(Type, value);
                }
            }

            private object m_value;
            /// <summary>
            /// The getter runs only while m_value is null, so a property whose value is null is
            /// read again on every access.
            /// </summary>
            private object inited_value { get { return m_value ?? (m_value = m_getter.Invoke(m_instance, null)); } }
            public Type Type { get { return m_type; } }

            /// <summary>
            /// Parses only to see whether it throws; the result and the cache are discarded.
            /// </summary>
            public void Verify(string val) { ToType(Type, val); }
            /// <summary>
            /// If Value was never set or read, the current value is read first and written back
            /// unchanged.
            /// </summary>
            public void Apply() { m_setter.Invoke(m_instance, new[] { inited_value }); }

            public string[] ValuesList
            {
                get
                {
                    // Enums list their member names, which ToType parses case-insensitively. Other
                    // types return the attribute's list, which may be null.
                    if (Type.IsEnum) { return Enum.GetNames(Type); }
                    return m_list;
                }
            }

            public bool SupportCustomEdit
            {
                get
                {
                    KnownType type;
                    return s_supported_types.TryGetValue(Type, out type) && type.SupportCustomEdit ;
                }
            }

            /// <summary>
            /// Callers must check SupportCustomEdit first, since for a type outside the table the
            /// indexer throws KeyNotFoundException. The returned text is not stored; assign it to
            /// Value to keep it.
            /// </summary>
            public string CustomEdit(IntPtr hwnd)
            {
                return s_supported_types[Type].DoCustomEdit(hwnd, inited_value);
            }


            /// <summary>
            /// Called only from the Value getter after inited_value has filled m_value, so m_value
            /// is non-null here.
            /// </summary>
            string ToString
            {
                get
                {
                    KnownType type;
                    if (s_supported_types.TryGetValue(Type,out type))
                    {
                        return type.Object2String(m_value);
                    }
                    return m_value.ToString();
                }
            }

            /// <summary>
            /// Tries the table entry, then enum parsing (case-insensitive), then a public static
            /// Parse(string) found by reflection. For int, "42" calls Int32.Parse and yields a
            /// boxed 42. Errors inside Parse arrive wrapped in TargetInvocationException.
            /// </summary>
            static object ToType(Type type, string val)
            {
                KnownType t;
                if (s_supported_types.TryGetValue(type, out t))
                {
                    return t.String2Object(val);
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, val, true);
                }
                return type.InvokeMember("Parse",
                                         System.Reflection.BindingFlags.Public |
                                         System.Reflection.BindingFlags.Static |
                                         System.Reflection.BindingFlags.InvokeMethod, null, null,
                                         new object[] {val});
            }
        }
    }
}
