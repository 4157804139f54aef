using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PowerLanguage;
using Xunit;

namespace BackEnd.Tests.PowerLanguage
{
    public class InputsTests
    {
        class Study
        {
            [Input] public int Length { get; set; } = 3;
            [Input("Fast", "Slow")] public string Mode { get; set; } = "Fast";
            [Input] public DayOfWeek Day { get; set; }
            [Input] public DateTime Start { get; set; }
            [Input] public Color Color { get; set; } = Color.Red;
            [Input] public Font Font { get; set; } = SystemFonts.DefaultFont;
            public int NotAnInput { get; set; }
        }

        class Bad
        {
            [Input] public List<int> Values { get; set; }
        }

        static Dictionary<string, InputProxy> Scan(object o)
        {
            return InputsScaner.Scan(o).ToDictionary(p => p.Name);
        }

        [Fact]
        public void InputsAreScannedReadVerifiedAndApplied()
        {
            var study = new Study();
            var inputs = Scan(study);
            Assert.Equal(6, inputs.Count);
            Assert.Equal("3", inputs["Length"].Value);
            inputs["Length"].Value = "7";
            inputs["Length"].Apply();
            Assert.Equal(7, study.Length);
            Assert.Equal(new[] { "Fast", "Slow" }, inputs["Mode"].ValuesList);
            Assert.Contains("Friday", inputs["Day"].ValuesList);
            Assert.ThrowsAny<Exception>(() => inputs["Length"].Verify("x"));
            Assert.True(inputs["Color"].SupportCustomEdit);
            Assert.False(inputs["Length"].SupportCustomEdit);
            Assert.Throws<WrongInputFormatException>(() => InputsScaner.Scan(new Bad()));
        }

        [Fact]
        public void DateInputsTakeTheTwentyFourHourClock()
        {
            var study = new Study();
            var start = Scan(study)["Start"];
            start.Value = "20240105 14:30:00";
            start.Apply();
            Assert.Equal(new DateTime(2024, 1, 5, 14, 30, 0), study.Start);
            start.Verify("143000");
        }

        [Fact]
        public void CustomEditOpensTheColourAndFontDialogsBeforeTheValueWasRead()
        {
            var closer = new Timer { Interval = 300 };
            closer.Tick += (s, e) => { foreach (var f in Application.OpenForms.Cast<Form>().ToArray()) f.Close(); };
            closer.Start();
            try
            {
                Assert.Equal("Red", Scan(new Study())["Color"].CustomEdit(IntPtr.Zero));
                Assert.Contains(SystemFonts.DefaultFont.Name, Scan(new Study())["Font"].CustomEdit(IntPtr.Zero));
            }
            finally { closer.Dispose(); }
        }
    }
}
