// Stand-in for the mshtml COM document (Internet Explorer's HTML DOM), which exists on Windows
// only: ColorShemes reads a page's background and text colours from it.
namespace mshtml;

public class HTMLDocument
{
	public string bgColor { get; set; }
	public string fgColor { get; set; }
}
