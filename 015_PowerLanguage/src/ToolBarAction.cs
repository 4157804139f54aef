/*
 * Delegate that receives a Windows Forms ToolStrip to act on.
 */
namespace PowerLanguage {
    public delegate
    void ToolBarAction(System.Windows.Forms.ToolStrip tb);
}
