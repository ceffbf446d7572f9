// Stand-in for Ude.Converter, the text decoder that Base's text and RTF readers call; the
// Ude.NetStandard package has the detector but not this class. It hands the work on to the
// package's CharsetDetector.
using System;
using System.IO;
using System.Text;

namespace Ude;

public static class Converter
{
	/// <summary>The stream's text, in the encoding that the detector finds (UTF-8 when it finds none).</summary>
	public static string GetString(Stream stream) => GetString(stream, 0);

	/// <summary>The stream's text, cut to maxChars characters unless that is 0.</summary>
	public static string GetString(Stream stream, int maxChars)
	{
		var data = new MemoryStream();
		stream.CopyTo(data);
		byte[] bytes = data.ToArray();
		var detector = new CharsetDetector();
		detector.Feed(bytes, 0, bytes.Length);
		detector.DataEnd();
		Encoding encoding;
		try { encoding = detector.Charset == null ? Encoding.UTF8 : Encoding.GetEncoding(detector.Charset); }
		catch (ArgumentException) { encoding = Encoding.UTF8; }
		string text = encoding.GetString(bytes);
		if (text.Length > 0 && text[0] == '\uFEFF')
			text = text.Substring(1);
		return maxChars > 0 && text.Length > maxChars ? text.Substring(0, maxChars) : text;
	}
}
