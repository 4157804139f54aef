/*
 * Display settings for study plots. PlotAttributes holds the shape, colours, width, style,
 * last-price marker, alignment, format and precision of a numeric plot; StringPlotAttributes holds
 * the name, colours and alignment of a text plot. The short constructors chain into the full one
 * and fill the gaps from a six-colour palette and a "Plot" plus number naming rule, both shared
 * with StringPlotAttributes. The name-only constructor picks a random palette entry through one
 * shared Random. All fields are public, so callers can change any value after construction.
 */
namespace PowerLanguage {
	using System.Drawing;
	using System;

	/// <summary>Plot attributes</summary>
	/// <devdoc>Description of name, type, style, color and starting value of the approximating schedule</devdoc>
	public struct PlotAttributes {
		/// <summary>Plot attributes default name</summary>
		public string       Name;
		/// <summary>PLot attributes type</summary>
		public EPlotShapes   Type;
		/// <summary>Plot line color</summary>
		public Color        Color;
		/// <summary>Plot background colour if it exists</summary>
		public Color        BGColor;
		/// <summary>Plot line width</summary>
		public int          Width;
		/// <summary>Plot style</summary>
		public EPlotStyle    Style;
		/// <summary>Show last price marker</summary>
		public bool         MarkerLastPrice;
		/// <summary>Show shortest/float marker</summary>
		public PlotAlignment Alignment;
		/// <summary>Plot format</summary>
		public PlotFormat   Format;
		/// <summary>Plot precision</summary>
		public int Precision;

        /// <summary>The plot colors palette</summary>
        private static readonly Color[] s_palette = new[] { 
            Color.Red, Color.Blue, Color.Cyan, 
            Color.Yellow, Color.Magenta, Color.Green };

        /// <summary>Get color by num</summary>
        /// <param name="num">Color num</param>
        /// <returns>Color from the palette</returns>
        internal static Color generate_color_by_num(int num) {
            // Maps any number into the six-entry palette by absolute value modulo 6: 0 gives Red,
            // 7 gives Blue and -2 gives Cyan. For int.MinValue, Math.Abs throws an
            // OverflowException.
            return s_palette[Math.Abs(num) % s_palette.Length];
        }

        /// <summary>The plot colors generator</summary>
        private static readonly Random s_rand = new Random();

        /// <summary>Get plot name by his num</summary>
        /// <param name="plotNum">Plot num</param>
        /// <returns>Plot name by his num</returns>
        internal static string generate_name_by_num(int plotNum) {
            // Appends the number as decimal text, so 3 gives "Plot3" and -1 gives "Plot-1".
            return "Plot" + plotNum;
        }

        /// <summary>Create a new plot attributes</summary>
        /// <param name="name">Plot name</param>
        /// <param name="type">Plot type</param>
        /// <param name="fgColor">Plot line color</param>
        /// <param name="bgColor">Plot background color if it exists</param>
        /// <param name="width">Plot line width</param>
        /// <param name="style">Plot style</param>
        /// <param name="showLastPriceMarker">Show last price marker</param>
        public PlotAttributes(string name, EPlotShapes type, Color fgColor, Color bgColor,
                              int width, EPlotStyle style, bool showLastPriceMarker) {
            // Assigning a fresh zeroed value to this makes the whole struct definitely assigned
            // before any individual field is set.
            this = new PlotAttributes();
            Name            = name;
            Type            = type;
            Color           = fgColor;
            BGColor         = bgColor;
            Width           = width;
            Style           = style;
            MarkerLastPrice = showLastPriceMarker;
            // Alignment, format and precision are not parameters, so every constructor ends with
            // Center, SameAsInstrument and 5. Callers can overwrite them through the public
            // fields.
            Alignment       = PlotAlignment.Center;
            Format          = PlotFormat.SameAsInstrument;
	        Precision       = 5;

            // Width is kept only for the Solid style; any other style forces it to 1, so a width
            // of 3 with a non-solid style is stored as 1. The three-argument constructor passes
            // width 0 with Solid, so its width stays 0.
            if (EPlotStyle.Solid != Style)
                Width = 1;
        }

        /// <summary>Create a new plot attributes</summary>
        /// <param name="name">Plot name</param>
        /// <param name="type">Plot type</param>
        /// <param name="fgColor">Plot line color</param>
        /// <param name="bgColor">Plot background color if it exists</param>
        /// <param name="width">Plot line width</param>
        /// <param name="style">Plot style</param>
        /// <param name="showLastPriceMarker">Show last price marker</param>
        public PlotAttributes(string name, EPlotShapes type, Color fgColor, Color bgColor,
                              int width, int style, bool showLastPriceMarker)
            : this(name, type, fgColor, bgColor, width, (EPlotStyle)style, showLastPriceMarker) {
        }

        /// <summary>Create a new plot attributes</summary>
        /// <param name="name">Plot name</param>
        /// <param name="type">Plot type</param>
        /// <param name="fgColor">Plot line color</param>
        public PlotAttributes(string name, EPlotShapes type, Color fgColor)
            : this(name, type, fgColor, Color.Black, 0, EPlotStyle.Solid, true) {
        }

        /// <summary>Create a new plot attributes</summary>
        /// <param name="name">Plot name</param>
        /// <param name="plotNum">Plot number</param>
        public PlotAttributes(string name, int plotNum)
            : this(name, EPlotShapes.Line, generate_color_by_num(plotNum)) {
        }

        /// <summary>Create a new plot attributes</summary>
        /// <param name="name">Plot name</param>
        public PlotAttributes(string name)
            : this(name, s_rand.Next(s_palette.Length)) {
        }

        /// <summary>Create a new plot attributes</summary>
        /// <param name="plotNum">Plot number</param>
        public PlotAttributes(int plotNum)
            : this(generate_name_by_num(plotNum), plotNum) {
        }
    } // PlotAttributes

	/// <summary>Plot attributes</summary>
	/// <devdoc>Description of name, type, style, color and starting value of the approximating schedule</devdoc>
    public struct StringPlotAttributes {
		/// <summary>Plot attributes default name</summary>
		public string       Name;
		/// <summary>Plot background colour</summary>
		public Color        Color;
		/// <summary>Plot background colour if it exists</summary>
		public Color        BGColor;
		/// <summary>Show shortest/float marker</summary>
		public PlotAlignment Alignment;

        /// <summary>Create a new plot attributes</summary>
        /// <param name="name">Plot name</param>
        /// <param name="color">Plot background colour</param>
        /// <param name="bgColor">Plot background colour if it exists</param>
        public StringPlotAttributes(string name, Color color, Color bgColor) {
            // A struct constructor must assign all four fields, and alignment is always Center.
            // The plot-number constructor reuses the PlotAttributes name and colour rules, so
            // plotNum 0 gives "Plot0" in Red on a Black background.
            Name      = name;
            Color     = color;
            BGColor   = bgColor;
            Alignment = PlotAlignment.Center;
        }

        /// <summary>Create a new plot attributes</summary>
        /// <param name="name">Plot name</param>
        /// <param name="color">Plot background color</param>
        public StringPlotAttributes(string name, Color color)
            : this(name, color, Color.Black) {
        }

        /// <summary>Create a new plot attributes</summary>
        /// <param name="plotNum">Plot num</param>
        public StringPlotAttributes(int plotNum)
            : this(PlotAttributes.generate_name_by_num(plotNum), PlotAttributes.generate_color_by_num(plotNum)) {
        }
    } // StringPlotAttributes
} // PowerLanguage
