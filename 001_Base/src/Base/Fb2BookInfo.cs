/*
 * Parses an FB2 book from a stream into bindable data: an annotation, a table of contents and a
 * list of embedded images. Load is the entry point and walks the XML once. It hands the
 * description to readDescription, the first body to readContent or readAnnoContent, and each
 * binary to readBinary. Annotation is filled in from the description, or from the authors and
 * title when none is given. Content and ContentItems hold the contents tree, and ImagesList gets
 * the decoded images with the cover moved to the front. Property changes are raised through
 * SetProperty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace Base {
	public class Fb2BookInfo : INotifyPropertyChanged {
		public bool IsCancel { get; set; } = false;
		public Task loadTask { get; set; }
		public List<ImageInfo> imageList { get; set; }
		private object _imagesList;
		public object ImagesList { get => _imagesList; set => SetProperty(ref _imagesList, value, "ImagesList"); }
		/// <summary>
		/// Cover image id from the coverpage href with '#' removed; equImg matches images against
		/// it.
		/// </summary>
		private string coverpage { get; set; }

        private string _Annotation;
		public string Annotation { get => _Annotation; set => SetProperty(ref _Annotation, value, "Annotation"); }
		public bool IsAnnoHtml { get; set; }
        private object _content;
		/// <summary>
		/// Raises ContentList too, because ContentList is derived from Content.
		/// </summary>
		public object Content { get => _content; set { SetProperty(ref _content, value, "Content"); OnPropertyChanged("ContentList"); } }
		/// <summary>
		/// Wraps Content in a one-element list; the element is null when Content is not a
		/// ContentItem.
		/// </summary>
		public object ContentList => new List<ContentItem>() { Content as ContentItem };

        private List<ContentItem> _ContentItems;
		public List<ContentItem> ContentItems { get => _ContentItems; set => SetProperty(ref _ContentItems, value, "ContentItems"); }

		private bool _IsEmpty;
		public bool IsEmpty { get => _IsEmpty; set => SetProperty(ref _IsEmpty, value, "IsEmpty"); }

		public bool HasAnno { get; set; } = false;

		public Stream stream { get; set; }
		
		public Fb2BookInfo(Stream anno) {
			stream = anno;
			HasAnno = true;
		}

		/// <summary>
		/// Returns null on success, otherwise an error text. imageList is reset on each call, so a
		/// repeated call does not pile up images.
		/// </summary>
		public string Load() {
			imageList = new List<ImageInfo>();
			if (stream == null) {
				IsEmpty = true;
				return "stream is empty";
			}
			XmlReader reader ;
			try {
				// Rewinds memory streams so a second Load reads from the start again.
				if (stream is MemoryStream) {
					(stream as MemoryStream).Seek(0, SeekOrigin.Begin);
				}
				reader = XmlReader.Create(stream, new XmlReaderSettings() { IgnoreWhitespace = false });
			} catch (Exception ex) {
				return ex.MyToString();
			}

			int bodyCnt = 0;
			try {
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.Element) {
						string name = reader.Name;
						switch (name) {
							case "description":
								readDescription(reader.ReadSubtree());
								break;
							case "body":
								// Only the first body gives the contents; later bodies are just
								// counted.
								if (bodyCnt == 0) {
									if (reader.GetAttribute("anno") == "true") {
										// An annotated body holds plain indented lines instead of
										// sections, so its raw inner text is parsed by
										// readAnnoContent.
										string rrrr = reader.ReadInnerXml();
										ContentItems = readAnnoContent(rrrr);
										bodyCnt++;
										break;
									} else {
										if (reader.NodeType == XmlNodeType.Element) {
											ContentItem _x = new ContentItem();
											readContent(reader.ReadSubtree(), _x);
											Content = _x;

											List<ContentItem> l = new List<ContentItem>();
											if (_x.Items != null) {
												// A single top-level section is unwrapped, so the
												// list shows its chapters rather than one node for
												// the whole book.
												if (_x.Items.Count == 1) {
													l = _x.Items[0].Items;
												} else {
													l = _x.Items;
												}
												// The temporary wrapper is there so that
												// NormalizeItems prunes the top-level list itself.
												NormalizeItems(new ContentItem() { Items = l });
											}
											if (l == null) {
												l = new List<ContentItem>();
											}
											ContentItems = l;
										}

									}
								}
								if (bodyCnt > 0) {
									reader.GetAttribute("name");
								}
								bodyCnt++;
								break;
							case "binary":
								readBinary(reader.ReadSubtree());
								break;
						}
					}
				}
			} catch (Exception ex) {
				IsEmpty = true;
				return ex.MyToString();
			}

			// Moves the image whose id equals the coverpage href to index 0.
			ImageInfo coverImg = imageList.Find(equImg);
			if (coverImg != null) {
				imageList.Remove(coverImg);
				imageList.Insert(0, coverImg);
			}
			ImagesList = imageList;
			return null;
		}

		/// <summary>
		/// Returns an empty list for blank text and null when the lines do not form a tree.
		/// BuildContentTree drops lines with unexpected indentation, so a count from CountRealItem
		/// that differs from the line count makes the result null.
		/// </summary>
		public static List<ContentItem> readAnnoContent(string content) {
			if (content.IsBlank()) {
				return new List<ContentItem>();
			}
			var contentLines = content?.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			if (contentLines == null || contentLines.Count() == 0) {
				return null;
			}
			List<ContentItem> rez = BuildContentTree(contentLines.ToList(), 0);
			int count = 0;
			foreach (ContentItem item in rez) {
				item.CountRealItem(ref count);
			}
			if (contentLines.Count()!= count) {
				return null;
			}
			return rez;
		}

		private void readDescription(XmlReader description) {
			string tna = string.Empty;
			string author = null;
			description.MoveToContent();
			bool TextFromDescr = false;
			while (description.Read()) {
				XmlNodeType nodeType = description.NodeType;

				// The flag is true between the start and end tags of title-info, so only the
				// book's own authors are collected.
				if (description.Name.MyCompareTo("title-info", false) == 0) {
					TextFromDescr = nodeType == XmlNodeType.Element;
				}

				if (nodeType == XmlNodeType.Element) {
					string name = description.Name;
					switch (name) {
						case "annotation":
							// An html attribute takes priority. The inner text is still read so
							// the reader moves past the element, but that text is discarded.
							string cont = description.GetAttribute("html");
							if (!cont.IsBlank()) {
								Annotation = cont;
								IsAnnoHtml = true;
								fillInnerText(description.ReadSubtree());
							} else {
								Annotation = fillInnerText(description.ReadSubtree());
							}
							break;
						case "coverpage":
							readCoverpage(description.ReadSubtree());
							break;
						case "book-title":
							tna = description.ReadString();
							break;
						case "author":
							if (TextFromDescr) {
								XmlReader auth = description.ReadSubtree();
								string firstName = "";
								string middleName = ""; ;
								string lastName = "";
								while (auth.Read()) {
									if (auth.NodeType == XmlNodeType.Element) {
										switch (auth.Name) {
											case "last-name":
												lastName = auth.ReadString();
												break;
											case "first-name":
												firstName = auth.ReadString();
												break;
											case "middle-name":
												middleName = auth.ReadString();
												break;
											default:
												break;
										}
									}
								}
								// Builds "last first middle", removes the double space left by an
								// empty part, HTML-encodes it and joins several authors with
								// ",</br>".
								string aut = $"{lastName} {firstName} {middleName}".Replace("  ", " ").MyTrim();
								if (!aut.IsBlank()) {
									if (!author.IsBlank()) {
										author += ",</br>";
									}
									author += WebUtility.HtmlEncode(aut);
								}
							}
							break;
						default:
							break;
					}
				}
			}
			// With no annotation, an HTML fallback is built from the authors and the quoted,
			// encoded book title.
			if (Annotation.IsBlank()) {
				IsAnnoHtml = true;
				Annotation = $"<span style=\"transform:scale(1.1)\">{author}</span></br></br>\"{WebUtility.HtmlEncode(tna)}\"";
			}
		}

		private void readCoverpage(XmlReader coverpage) {
			coverpage.MoveToContent();
			while (coverpage.Read()) {
				if (coverpage.NodeType == XmlNodeType.Element && coverpage.Name == "image") {
					if (coverpage.MoveToAttribute("l:href")) {
						this.coverpage = coverpage.Value.Replace("#", "");
					}
				}
			}
		}

		/// <summary>
		/// Recursively fills item from one section subtree: the title from its own title, and one
		/// child per nested section. Exceptions are swallowed and the rest of the element is
		/// skipped.
		/// </summary>
		private void readContent(XmlReader body, ContentItem item) {
			if (IsCancel) {
				return;
			}
			body.MoveToContent();
			try {
				while (body.Read()) {
					if (body.NodeType == XmlNodeType.Element) {
						switch (body.Name) {
							// Only the section's own title, not one of its poems.
							case "title" when body.Depth == 1:
								// Line breaks become spaces so the title fits on one line.
								item.Title = fillInnerText(body.ReadSubtree()).Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
								break;
							case "section":
								ContentItem _item = new ContentItem();
								readContent(body.ReadSubtree(), _item);
								item.Items.Add(_item);
								break;
							default:
								break;
						}
					}
				}
			}
			catch { body.Skip(); }
		}

		/// <summary>
		/// Recursively gives each blank-titled node the title "---" and removes children that have
		/// a blank title and no children of their own.
		/// </summary>
		internal static void NormalizeItems(ContentItem item) {
			if (item.Items == null) {
				return;
			}
			if (item.Title.IsBlank()) {
				item.Title = "---";
			}
			for (int i = 0; i < item.Items.Count; i++) {
				if (item.Items[i].Title.IsBlank()) {
					if (item.Items[i] == null || item.Items[i].Items.Count == 0) {
						// i is decremented so the item shifted into this index is checked too.
						item.Items.RemoveAt(i);
						i--;
					}
				}
			}
			foreach (var _item in item.Items) {
				NormalizeItems(_item);
			}
		}

		private void readBinary(XmlReader binary) {
			binary.MoveToContent();
			// Binaries without a content-type are ignored. Invalid base64 or an image that is not
			// IsOk is dropped silently.
			if (binary.MoveToAttribute("content-type")) {
				string id = null;
				if (binary.MoveToAttribute("id")) {
					id = binary.Value;
				}
				binary.MoveToContent();
				string cont = binary.ReadElementContentAsString();
				byte[] bts;
				try {
					bts = Convert.FromBase64String(cont);
				} catch {
					return;
				}
				ImageInfo ii = new ImageInfo(bts);
				// The id is kept as Text so equImg can find the cover.
				ii.Text = id;
				if (ii.IsOk) {
					imageList.Add(ii);
				}
			}
		}

		/// <summary>
		/// Joins the subtree's non-blank text nodes and each paragraph's text, one per line, then
		/// trims the result.
		/// </summary>
		private string fillInnerText(XmlReader textContent) {
			textContent.MoveToContent();
			StringBuilder sb = new StringBuilder();
			while (textContent.Read()) {
				if (textContent.NodeType == XmlNodeType.Text) {
					if (!textContent.Value.IsBlank()) {
						sb.AppendLine(textContent.Value);
					}
				} else if (textContent.Name == "p") {
					string x = get_innertext(textContent.ReadSubtree());
					if (!x.IsBlank()) {
						sb.AppendLine(x);
					}
				}
			}
			return sb.MyTrim().MyTrim();
		}

		private string get_innertext(XmlReader textContent) {
			textContent.MoveToContent();
			StringBuilder sb = new StringBuilder();
			XmlNodeType prewType = XmlNodeType.None;
			while (textContent.Read()) {
				// A run of whitespace nodes adds a single line break; text nodes are appended as
				// they are.
				if (textContent.NodeType == XmlNodeType.Whitespace && prewType != XmlNodeType.Whitespace) {
					sb.AppendLine();
					prewType = textContent.NodeType;
				}
				if (textContent.NodeType == XmlNodeType.Text) {
					sb.Append(textContent.Value);
					prewType = XmlNodeType.Text;
				}
			}
			return sb.MyTrim().MyTrim();
		}

		/// <summary>
		/// Always stores a changed value, but returns true only when the value changed and a
		/// PropertyChanged handler was called.
		/// </summary>
		public bool SetProperty<T>(ref T field, T value, string propName) {
			if (EqualityComparer<T>.Default.Equals(field, value)) {
				return false;
			}
			field = value;
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			} else {
				return false;
			}
			return true;
		}

		#region Techical
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		private bool equImg(ImageInfo a) {
			return a.Text == coverpage;
		}

		/// <summary>
		/// Counts only space characters; a tab ends the count.
		/// </summary>
		internal static int CountLeadingSpaces(string line) {
			int k = 0;
			string st = line;
			for (int i = 0; i < st.Length; i++) {
				if (st[i] == ' ') {
					k++;
				} else {
					break;
				}
			}
			return k;
		}

		/// <summary>
		/// Builds a tree from indentation: one extra leading space means one level deeper. For
		/// example, with "A", " B", " C", "D" at level 0, A is added. Then " B" starts a block that
		/// collects " B" and " C" until "D". The loop steps back one line, so "D" is processed
		/// next, and A gets the children " B" and " C". Titles keep their leading spaces.
		/// </summary>
		internal static List<ContentItem> BuildContentTree(List<string> contentLines, int curIntet) {
			List<ContentItem> rez = new List<ContentItem>();
			for (int i = 0; i < contentLines.Count(); i++) {
				string item = contentLines[i];
				int intent = CountLeadingSpaces(item);
				if (intent == curIntet) {
					rez.Add(new ContentItem() { Title = item });
				} else if (intent == curIntet + 1 && rez.Count > 0) {
					List<string> cc = new List<string>();
					while (i < contentLines.Count()) {
						if (CountLeadingSpaces(contentLines[i]) > curIntet) {
							cc.Add(contentLines[i++]);
						} else {
							// Steps back so the outer loop's increment lands on the line that
							// ended the block.
							i--;
							break;
						}
					}
					var items= BuildContentTree(cc, curIntet + 1);
					rez.Last().Items = items;
				}
			}
			return rez;
		}
	}
}
