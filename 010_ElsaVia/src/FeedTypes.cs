using System.Windows.Forms;

namespace ElsaVia
{
    /// <summary>What the history requests' bar extractors have in common (they are made by one factory).</summary>
    internal interface IBarsExtractor
    {
    }

    /// <summary>The status symbol types of the four categories (the same codes as SymbolType's *Status).</summary>
    internal enum CategorySTATUS : short
    {
        STOCK = 1990,
        INDEX = 2990,
        FUTURE = 3990,
        OPTION = 4990,
    }

    /// <summary>A message box over every other window.</summary>
    internal static class TopMostMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (Form owner = new Form { TopMost = true, ShowInTaskbar = false })
            {
                return MessageBox.Show(owner, text, caption, buttons, icon);
            }
        }
    }
}
