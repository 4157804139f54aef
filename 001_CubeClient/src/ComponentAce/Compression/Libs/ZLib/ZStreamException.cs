/*
 * Internal IOException subtype with a parameterless constructor and one that takes a message.
 */
namespace ComponentAce.Compression.Libs.ZLib {
internal class ZStreamException : System.IO.IOException{
    public ZStreamException() : base() {
    }
    public ZStreamException(string s) : base(s) {
    }
}
}
