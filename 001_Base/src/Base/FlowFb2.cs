/*
 * Turns a FictionBook (FB2) XML file into a WPF FlowDocument for the reader. Load resolves the
 * file, LoadFb2 parses it into an FB2File that is kept in Fb, and LoadDoc builds the title info,
 * the main body and the remaining bodies into one detached Section before adding it to Flow.
 * StyledParagraphItemList dispatches each text item to a builder (paragraph, poem, cite, table,
 * section, image), and these builders call back into it recursively. They share two fields:
 * IsPseudoPoint, which suppresses the paragraph indent, and ibody, which controls page breaks.
 * RegisterID records element IDs so that link clicks can scroll to targets, and link tooltips
 * search the non-main bodies for note sections to preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Base.FB2Library;
using Base.FB2Library.Elements;
using Base.FB2Library.Elements.Poem;
using Base.FB2Library.Elements.Table;
using Base.FB2Library.HeaderItems;

namespace Base;

public partial class FlowFb2 : FlowBase
{
	/// <summary>
	/// Reset to zero in LoadDoc and incremented once per text item visited in
	/// StyledParagraphItemList, so it counts the items processed in the current load.
	/// </summary>
	private int ProgressBarCounter;

	/// <summary>
	/// Index of the body being converted; it is set only inside LoadDoc's extra-body loop, and
	/// SectionItem adds a page break before titled sections only while it is 0.
	/// </summary>
	private int ibody;

	/// <summary>
	/// While true, ParagraphItem leaves out the leading indent run; titles, subtitles and table
	/// cells set it and then reset it to false afterwards.
	/// </summary>
	private bool IsPseudoPoint;

	/// <summary>
	/// Parsed book; LoadFb2 parses only when this is null, and PrepareNote and GetImage read it
	/// after loading.
	/// </summary>
	protected FB2File Fb
	{
		get;
		set;
	}

	/// <summary>
	/// Returns false with info.error set on any failure, so LoadCompleted runs only after a
	/// successful load.
	/// </summary>
	public override bool Load(ReaderInfo info)
	{
		if (!preLoad(info))
		{
			return false;
		}
		try
		{
			FileRec fileRec = new FileRec(info.file, RecOpt.book | RecOpt.trynested);
			// A null stream means FileRec could not open the file; the message carries its full
			// name.
			if (fileRec.bookStream == null)
			{
				info.error = "не удалось открыть файл:\r\n" + fileRec.fullName;
				return false;
			}
			// LoadFb2 returns null on success and an error message otherwise; the property pattern
			// catches any non-null result.
			if (LoadFb2(fileRec.bookStream) is { } text)
			{
				info.error = text;
				return false;
			}
		}
		catch (System.Exception ex)
		{
			info.error = ex.Message;
			return false;
		}
		LoadCompleted();
		return true;
	}

	public static PreviewBase getPreview(ref string file, Stream stream = null)
	{
		return new Fb2Preview.Fb2Preview2(ref file, stream);
	}

	/// <summary>
	/// Returns null for a null stream, which Load treats as success, and returns the exception
	/// message if parsing fails; the stream is closed on both paths.
	/// </summary>
	public string LoadFb2(Stream rawdata)
	{
		if (rawdata == null)
		{
			return null;
		}
		Clear();
		IsParsing = true;
		busyFlash.Visibility = Visibility.Visible;
		IsParsing = false;
		readerInfo.history?.readBegin();
		taskSetPage = readerInfo.history.Page;
		if (Fb == null)
		{
			Fb = new FB2File();
			try
			{
				// Rewinding makes XDocument read from the start even if the stream was read
				// before.
				rawdata.Position = 0L;
				XDocument document = XDocument.Load(rawdata);
				Fb.Load(document, false);
				Fb.StreamSize = rawdata.Length;
			}
			catch (System.Exception ex)
			{
				rawdata?.Close();
				return ex.Message;
			}
		}
		rawdata?.Close();
		return LoadDoc(Fb);
	}

	/// <summary>
	/// Everything is built into the detached section2 and added to Flow only at the end. On an
	/// exception, Clear runs and the message is returned. The finally block queues hiding of
	/// busyFlash on the dispatcher whether or not the build succeeded.
	/// </summary>
	private string LoadDoc(FB2File book)
	{
		ProgressBarCounter = 0;
		System.Windows.Documents.Section section = null;
		System.Windows.Documents.Section section2 = new System.Windows.Documents.Section();
		try
		{
			section = GetTitleInfo(book.TitleInfo);
			AddToSection(section2.Blocks, section);
			AddToSection(section2.Blocks, GetMainBody(book.MainBody));
			// Starts at 1, so Bodies[0] stays out of this loop; the main body is taken from
			// book.MainBody above.
			for (int i = 1; i < book.Bodies.Count; i++)
			{
				this.ibody = i;
				Block block = GetMainBody(book.Bodies[i]);
				if (block != null)
				{
					AddToSection(section2.Blocks, block);
				}
			}
		}
		catch (System.Exception ex)
		{
			Clear();
			return ex.Message;
		}
		finally
		{
			Dispatcher.BeginInvoke(new Action(delegate
			{
				busyFlash.Visibility = Visibility.Collapsed;
			}), null);
		}
		IsParsing = true;
		reader.ViewingMode = FlowDocumentReaderViewingMode.Scroll;
		// The navigation list holds the main body's top-level sections. If there are none, the
		// first author and the book title stand in for them, and the titles of the other bodies
		// are appended after.
		SectionList = new ObservableCollection<object>(book.MainBody.Sections);
		if (!SectionList.Any() && book.TitleInfo != null)
		{
			SectionList.Add(FirstAuthorToString(book.TitleInfo?.BookAuthors));
			SectionList.Add(book.TitleInfo?.BookTitle?.Text);
		}
		for (int j = 1; j < book.Bodies.Count; j++)
		{
			BodyItem bodyItem = book.Bodies[j];
			if (bodyItem?.Title != null)
			{
				SectionList.Add(bodyItem.Title);
			}
		}
		Dispatcher.BeginInvoke(new Action(delegate
		{
			focus();
		}), null);
		// The value is cast to FlowDocumentReaderViewingMode (Page = 0, TwoPage = 1, Scroll = 2),
		// with Scroll as the default; a stored 5, for example, falls back to 0, which is Page.
		int @int = readerInfo.config.GetInt("fb2\\viewmode", 2);
		if (@int < 0 || @int > 2)
		{
			@int = 0;
		}
		reader.ViewingMode = (FlowDocumentReaderViewingMode)@int;
		Flow.Blocks.Add(section2);
		IsParsing = false;
		return null;
	}

	/// <summary>
	/// Lays out a body as follows: an optional image as a full-width Figure, 75% of the page high
	/// and centred on a new page; then the title on a new page; then the epigraphs; then the
	/// sections, also starting on a new page. Missing parts are skipped.
	/// </summary>
	private System.Windows.Documents.Block GetMainBody(BodyItem bi)
	{
		System.Windows.Documents.Section section = new System.Windows.Documents.Section();
		System.Windows.Documents.Block block = GetImageBlock(bi.ImageName);
		if (block != null)
		{
			Figure child = new Figure(block)
			{
				Width = new FigureLength(1.0, FigureUnitType.Page),
				Height = new FigureLength(0.75, FigureUnitType.Page),
				HorizontalAnchor = FigureHorizontalAnchor.PageCenter,
				VerticalAnchor = FigureVerticalAnchor.PageCenter
			};
			Paragraph item = new Paragraph(child)
			{
				BreakPageBefore = true
			};
			AddToSection(section.Blocks, item);
		}
		System.Windows.Documents.Section section2 = (mainTitle = GetTitle(bi.Title));
		if (section2 != null)
		{
			// The built title Section is stored back on the model item so that other code can
			// locate it.
			bi.Title.VisualOwner = section2;
			section2.BreakPageBefore = true;
			AddToSection(section.Blocks, section2);
			AddToParagraph(section.Blocks);
		}
		section2 = (mainTitle = GetEpigraphs(bi.Epigraphs));
		if (section2 != null)
		{
			AddToSection(section.Blocks, section2);
			AddToParagraph(section.Blocks);
		}
		// The sections are converted to the shared text-item interface so that the general
		// dispatcher can render them.
		section2 = StyledParagraphItemList(bi.Sections.ToList<IFb2TextItem>());
		if (section2 != null)
		{
			section2.BreakPageBefore = true;
			AddToSection(section.Blocks, section2);
		}
		return section;
	}

	/// <summary>
	/// Suspends history tracking and then reports page 0.
	/// </summary>
	public void readerSuspend()
	{
		readerInfo.history?.Suspend();
		pageNumberChanged(0);
	}

	public void readerResume()
	{
		readerInfo.history?.Resume();
	}

	/// <summary>
	/// Returns whether the block was added, so callers can style a result only when it exists.
	/// </summary>
	private bool AddToSection(BlockCollection bc, System.Windows.Documents.Block bl)
	{
		if (bl == null)
		{
			return false;
		}
		bc.Add(bl);
		return true;
	}

	/// <summary>
	/// An empty Paragraph serves as a one-line vertical spacer, optionally tinted with the given
	/// brush.
	/// </summary>
	private void AddToParagraph(BlockCollection bc, Brush brush = null)
	{
		AddToSection(bc, new Paragraph
		{
			Background = brush
		});
	}

	/// <summary>
	/// The first object registered under an ID wins; later duplicates are ignored but still return
	/// true. An empty ID or a null object returns false.
	/// </summary>
	private bool RegisterID(string id, object obj)
	{
		if (string.IsNullOrEmpty(id))
		{
			return false;
		}
		if (obj == null)
		{
			return false;
		}
		if (!IDs.ContainsKey(id))
		{
			IDs.Add(id, obj);
		}
		return true;
	}

	/// <summary>
	/// Returns null only for a null or empty list; otherwise it returns a Section, even if no item
	/// produced a block. Item types that are not listed are skipped. SubTitleItem is tested before
	/// ParagraphItem, so a subtitle never reaches the plain-paragraph branch.
	/// </summary>
	private System.Windows.Documents.Section StyledParagraphItemList(List<IFb2TextItem> list)
	{
		if (list == null || list.Count == 0)
		{
			return null;
		}
		System.Windows.Documents.Section section = new System.Windows.Documents.Section();
		BlockCollection blocks = section.Blocks;
		foreach (IFb2TextItem item in list)
		{
			Debug.Assert(item != null);
			ProgressBarCounter++;
			if (item is SubTitleItem)
			{
				// A subtitle is built without an indent, centred, two points larger than the flow
				// font, and framed by spacers; if it yields no paragraph, no spacers are added
				// either.
				IsPseudoPoint = true;
				Paragraph paragraph = ParagraphItem(item as ParagraphItem);
				IsPseudoPoint = false;
				if (paragraph != null)
				{
					AddToParagraph(blocks);
					paragraph.TextAlignment = TextAlignment.Center;
					paragraph.FontSize = FlowFontSize + 2.0;
					blocks.Add(paragraph);
					AddToParagraph(blocks);
				}
			}
			else if (item is ParagraphItem)
			{
				Paragraph paragraphBlock = ParagraphItem(item as ParagraphItem);
				AddToSection(blocks, paragraphBlock);
			}
			else if (item is StanzaItem)
			{
				Section stanza = StanzaItem(item as StanzaItem, list.Last() == item);
				AddToSection(blocks, stanza);
			}
			else if (item is SectionItem)
			{
				AddToSection(blocks, SectionItem(item as SectionItem));
			}
			else if (item is EmptyLineItem)
			{
				AddToParagraph(blocks);
			}
			else if (item is ImageItem)
			{
				AddToParagraph(blocks);
				AddToSection(blocks, GetImageBlock(item as ImageItem));
				AddToParagraph(blocks);
			}
			else if (item is PoemItem)
			{
				AddToSection(blocks, PoemItem(item as PoemItem));
			}
			else if (item is CiteItem)
			{
				AddToParagraph(blocks);
				AddToSection(blocks, CiteItem(item as CiteItem));
				AddToParagraph(blocks);
			}
			else if (item is TableItem)
			{
				AddToParagraph(blocks);
				AddToSection(blocks, TableItem(item as TableItem));
				AddToParagraph(blocks);
			}
		}
		return section;
	}

	/// <summary>
	/// Builds one row group in which each cell becomes a single Paragraph; an empty cell still gets
	/// one so that the TableCell has content. Alignments other than Left, Center and Right keep the
	/// default. Any exception stops the filling, and the rows built so far are returned.
	/// </summary>
	private System.Windows.Documents.Block TableItem(TableItem item)
	{
		if (item == null)
		{
			return null;
		}
		Table table = new Table();
		TableRowGroup rowGroup = new TableRowGroup();
		table.RowGroups.Add(rowGroup);
		IsPseudoPoint = true;
		try
		{
			foreach (TableRowItem row in item.Rows)
			{
				TableRow tableRow = new TableRow();
				foreach (ICellElement cell in row.Cells)
				{
					Paragraph paragraph = ParagraphItem(cell as BaseCellElement);
					if (paragraph == null)
					{
						paragraph = new Paragraph();
					}
					TableCell tableCell = new TableCell(paragraph);
					switch (cell.Align)
					{
					case TableAlignmentsEnum.Left:
						paragraph.TextAlignment = TextAlignment.Left;
						break;
					case TableAlignmentsEnum.Center:
						paragraph.TextAlignment = TextAlignment.Center;
						break;
					case TableAlignmentsEnum.Right:
						paragraph.TextAlignment = TextAlignment.Right;
						break;
					}
					// A missing span counts as 1.
					tableCell.ColumnSpan = cell.ColSpan ?? 1;
					tableCell.RowSpan = cell.RowSpan ?? 1;
					if (cell is TableHeadingItem)
					{
						tableCell.Style = FindResource("tableHeaderStyle") as Style;
					}
					// A cell with no inlines gets a light gray border.
					if (paragraph.Inlines.Count == 0)
					{
						tableCell.BorderBrush = Brushes.LightGray;
					}
					tableRow.Cells.Add(tableCell);
				}
				rowGroup.Rows.Add(tableRow);
			}
		}
		catch (System.Exception)
		{
		}
		IsPseudoPoint = false;
		return table;
	}

	/// <summary>
	/// Places all cover images inline in one paragraph, then the book title on a new page, three
	/// points larger and centred, and then the annotation, with spacers after the title and after
	/// the annotation.
	/// </summary>
	private System.Windows.Documents.Section GetTitleInfo(ItemTitleInfo ti)
	{
		if (ti == null)
		{
			return null;
		}
		System.Windows.Documents.Section section = new System.Windows.Documents.Section();
		if (ti.Cover != null && ti.Cover.HasImages())
		{
			Paragraph paragraph = new Paragraph();
			foreach (InlineImageItem coverpageImage in ti.Cover.CoverpageImages)
			{
				System.Windows.Documents.Inline item = GetInlineImage(coverpageImage);
				paragraph.Inlines.Add(item);
			}
			section.Blocks.Add(paragraph);
		}
		Section title = new Section(new Paragraph(new Run(ti?.BookTitle?.Text)))
		{
			FontSize = FlowFontSize + 3.0,
			TextAlignment = TextAlignment.Center,
			BreakPageBefore = true
		};
		AddToSection(section.Blocks, title);
		AddToParagraph(section.Blocks);
		Section annotation = StyledParagraphItemList(ti?.Annotation?.Content);
		AddToSection(section.Blocks, annotation);
		AddToParagraph(section.Blocks);
		return section;
	}

	/// <summary>
	/// PrepareNote passes useBreaks false so that the tooltip preview has no spacers around the
	/// title. The section is registered under its ID so that links can scroll to it.
	/// </summary>
	private Section SectionItem(SectionItem si, bool useBreaks = true)
	{
		if (si == null)
		{
			return null;
		}
		System.Windows.Documents.Section section = new System.Windows.Documents.Section();
		System.Windows.Documents.Section title = GetTitle(si.Title);
		if (title != null)
		{
			if (useBreaks)
			{
				AddToParagraph(section.Blocks);
			}
			AddToSection(section.Blocks, title);
			si.Title.VisualOwner = title;
			if (useBreaks)
			{
				AddToParagraph(section.Blocks);
			}
		}
		if (AddToSection(section.Blocks, GetEpigraphs(si.Epigraphs)))
		{
			AddToParagraph(section.Blocks);
		}
		AddToSection(section.Blocks, StyledParagraphItemList(si.Content));
		// Only titled sections get a new page, and only while ibody is 0.
		if (si.Title != null && ibody == 0)
		{
			section.BreakPageBefore = true;
		}
		RegisterID(si.ID, section);
		return section;
	}

	/// <summary>
	/// Each epigraph's text and authors are right-aligned, with the authors in bold. The block gets
	/// a 3-unit light gray border on its right side and 8 units of padding before that border. The
	/// ID is registered on the text section.
	/// </summary>
	private Section GetEpigraphs(List<EpigraphItem> el)
	{
		if (el == null || el.Count == 0)
		{
			return null;
		}
		System.Windows.Documents.Section section = new System.Windows.Documents.Section();
		foreach (EpigraphItem item in el)
		{
			System.Windows.Documents.Section section2 = StyledParagraphItemList(item.EpigraphData);
			if (AddToSection(section.Blocks, section2))
			{
				section2.TextAlignment = TextAlignment.Right;
			}
			System.Windows.Documents.Section section3 = StyledParagraphItemList(item.TextAuthors);
			if (AddToSection(section.Blocks, section3))
			{
				section3.TextAlignment = TextAlignment.Right;
				section3.FontWeight = FontWeights.Bold;
			}
			RegisterID(item.ID, section2);
			// IndexOf finds the first equal item, so reference equality is assumed for the spacing
			// between epigraphs. Every epigraph after the first that has text gets one line of top margin.
			if (el.IndexOf(item) > 0 && section2 != null)
			{
				section2.Margin = new Thickness(0.0, Flow.FontSize, 0.0, 0.0);
			}
		}
		section.Padding = new Thickness(0.0, 0.0, 8.0, 0.0);
		section.BorderThickness = new Thickness(0.0, 0.0, 3.0, 0.0);
		section.BorderBrush = Brushes.LightGray;
		return section;
	}

	/// <summary>
	/// Requires non-empty TitleData, so StyledParagraphItemList cannot return null here. The title
	/// is centred and four points larger than the flow font, with no indent.
	/// </summary>
	private System.Windows.Documents.Section GetTitle(TitleItem ti)
	{
		if (ti == null || ti.TitleData == null || ti.TitleData.Count == 0)
		{
			return null;
		}
		IsPseudoPoint = true;
		System.Windows.Documents.Section section = StyledParagraphItemList(ti.TitleData);
		IsPseudoPoint = false;
		section.TextAlignment = TextAlignment.Center;
		section.FontSize = FlowFontSize + 4.0;
		return section;
	}

	/// <summary>
	/// Returns null for missing or empty data. When not in pseudo mode and the first element is
	/// plain text, the paragraph starts with three spaces in monospaced Courier New, which gives a
	/// fixed indent width.
	/// </summary>
	private Paragraph ParagraphItem(ParagraphItem pi)
	{
		if (pi == null || pi.ParagraphData == null || pi.ParagraphData.Count == 0)
		{
			return null;
		}
		Paragraph paragraph = new Paragraph
		{
			IsHyphenationEnabled = true
		};
		if (!IsPseudoPoint && pi.ParagraphData[0] is SimpleText)
		{
			paragraph.Inlines.Add(new Run("   ")
			{
				FontFamily = new FontFamily("Courier New")
			});
		}
		foreach (StyleType style in pi.ParagraphData)
		{
			Debug.Assert(style != null);
			System.Windows.Documents.Inline inline = ElementItem(style);
			if (inline != null)
			{
				// An image that opens a paragraph gets a 4-unit right margin to separate it from
				// the text that follows.
				if (pi.ParagraphData.First() == style && inline is InlineUIContainer inlineUIContainer && inlineUIContainer.Child is FrameworkElement frameworkElement)
				{
					frameworkElement.Margin = new Thickness(0.0, 0.0, 4.0, 0.0);
				}
				paragraph.Inlines.Add(inline);
			}
		}
		RegisterID(pi.ID, paragraph);
		return paragraph;
	}

	/// <summary>
	/// Text that is only whitespace adds no Run, but the style is still applied to the span.
	/// Children are appended after the element's own text and are converted recursively through
	/// ElementItem.
	/// </summary>
	private System.Windows.Documents.Span SimpleTextItem(SimpleText st)
	{
		System.Windows.Documents.Span span = new System.Windows.Documents.Span();
		ApplyTextStyle(span, st.Style);
		if (!string.IsNullOrEmpty(st.Text) && !string.IsNullOrWhiteSpace(st.Text))
		{
			Run item = new Run(st.Text);
			span.Inlines.Add(item);
		}
		foreach (StyleType child in st.Children)
		{
			System.Windows.Documents.Inline inline = ElementItem(child);
			if (inline != null)
			{
				span.Inlines.Add(inline);
			}
		}
		return span;
	}

	/// <summary>
	/// Only inline images, plain text and internal links yield an inline; any other element gives
	/// null. A link with a blank href becomes a plain styled span.
	/// </summary>
	private System.Windows.Documents.Inline ElementItem(StyleType item)
	{
		System.Windows.Documents.Inline result = null;
		Debug.Assert(item != null);
		if (item is InlineImageItem)
		{
			result = GetInlineImage(item as InlineImageItem);
			return result;
		}
		if (item is SimpleText)
		{
			return SimpleTextItem(item as SimpleText);
		}
		if (item is InternalLinkItem)
		{
			InternalLinkItem internalLinkItem = item as InternalLinkItem;
			System.Windows.Documents.Span inlines = SimpleTextItem(internalLinkItem.LinkText);
			if (string.IsNullOrWhiteSpace(internalLinkItem.HRef))
			{
				return inlines;
			}
			Hyperlink hyperlink = new Hyperlink(inlines);
			hyperlink.Background = schemeBkg;
			hyperlink.Foreground = schemeFrg;
			hyperlink.Tag = internalLinkItem;
			hyperlink.Click += Link_Item;
			// The tooltip starts as the raw href; PrepareNote replaces it with the note preview
			// when it opens.
			hyperlink.ToolTip = internalLinkItem.HRef;
			hyperlink.ToolTipOpening += PrepareNote;
			hyperlink.ToolTipClosing += UnlockNote;
			ToolTipService.SetInitialShowDelay(hyperlink, 0);
			// A delay of 0 shows the tooltip at once, and 1,000,000 ms (about 16.7 minutes) keeps
			// it open while the user reads the note.
			ToolTipService.SetShowDuration(hyperlink, 1000000);
			hyperlink.Focusable = true;
			hyperlink.Cursor = Cursors.Hand;
			return hyperlink;
		}
		return result;
	}

	/// <summary>
	/// Clears the shared note viewer when a tooltip closes, so the next preview starts empty.
	/// </summary>
	private void UnlockNote(object sender, ToolTipEventArgs e)
	{
		noteViewer.Blocks.Clear();
	}

	/// <summary>
	/// Removes every '#' from the href (for example, "#n1" becomes "n1") and searches the bodies
	/// from index 1 depth-first. The first match is rendered without breaks into noteViewer, and
	/// its Tag keeps the block for Link_Item. The tooltip then becomes noteScrollViewer, and the
	/// link is marked as a note.
	/// </summary>
	private void PrepareNote(object sender, ToolTipEventArgs e)
	{
		InternalLinkItem internalLinkItem = (sender as Hyperlink).Tag as InternalLinkItem;
		string href = ((internalLinkItem != null) ? internalLinkItem.HRef?.Replace("#", "") : null);
		for (int i = 1; i < Fb.Bodies.Count; i++)
		{
			BodyItem bodyItem = Fb.Bodies[i];
			SectionItem sectionItem = null;
			foreach (SectionItem section in bodyItem.Sections)
			{
				SearchSectionItemById(section, href, ref sectionItem);
			}
			if (sectionItem != null)
			{
				System.Windows.Documents.Section section2 = SectionItem(sectionItem, useBreaks: false);
				noteViewer.Blocks.Clear();
				noteViewer.Blocks.Add(section2);
				noteViewer.Tag = section2;
				(sender as Hyperlink).ToolTip = noteScrollViewer;
				internalLinkItem.IsNote = true;
				(sender as Hyperlink).ClearValue(FrameworkElement.CursorProperty);
				return;
			}
			(sender as Hyperlink).Cursor = Cursors.Hand;
		}
	}

	/// <summary>
	/// Depth-first search that stops descending once res is set, so the first match in document
	/// order wins; the comparison is an ordinal, case-sensitive string match.
	/// </summary>
	private static void SearchSectionItemById(SectionItem s, string href, ref SectionItem res)
	{
		if (res != null)
		{
			return;
		}
		if (string.Equals(s.ID, href))
		{
			res = s;
			return;
		}
		foreach (SectionItem subSection in s.SubSections)
		{
			SearchSectionItemById(subSection, href, ref res);
		}
	}

	/// <summary>
	/// A note link opens the previewed block in a modal NoteWindow. Any other link first tries the
	/// registered IDs to scroll within the book. Failing that, it opens the href as an external
	/// URI. Focus errors are ignored.
	/// </summary>
	private void Link_Item(object sender, RoutedEventArgs e)
	{
		Hyperlink link = sender as Hyperlink;
		InternalLinkItem internalLinkItem = link?.Tag as InternalLinkItem;
		try
		{
			(Flow.Parent as FlowDocumentReader).Focus();
		}
		catch
		{
		}
		if (internalLinkItem.IsNote)
		{
			System.Windows.Documents.Block block = noteViewer?.Tag as System.Windows.Documents.Block;
			if (block != null)
			{
				NoteWindow noteWindow = new NoteWindow
				{
					Owner = AppUtilities.FindVisualParent<Window>(this)
				};
				noteWindow.noteBox.FontFamily = Flow.FontFamily;
				RichTextBox noteBox = noteWindow.noteBox;
				// The note font follows the reader zoom; a 12-point box at 150% zoom becomes 18
				// points.
				noteBox.FontSize = noteBox.FontSize * (reader.Zoom / 100.0);
				noteWindow.NoteBlock = block;
				noteWindow.ShowDialog();
				return;
			}
		}
		else
		{
			string text = internalLinkItem?.HRef?.Replace("#", "");
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			if (IDs.TryGetValue(text, out var value))
			{
				if (value is FrameworkContentElement item)
				{
					item.BringIntoView();
				}
				Navigate(link);
				return;
			}
			// The href is trimmed only here, after the ID lookup, so internal IDs must match
			// exactly.
			text = text.Trim();
			if (TryGetExternalUri(text, out Uri uri))
			{
				Process.Start(uri.AbsoluteUri);
			}
		}
	}

	private static bool TryGetExternalUri(string text, out Uri uri)
	{
		if (text.StartsWith("www"))
		{
			text = "http://" + text;
		}
		if (Uri.TryCreate(text, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto || uri.Scheme == Uri.UriSchemeFtp))
		{
			return true;
		}
		uri = null;
		return false;
	}

	/// <summary>
	/// Plain paragraphs only, with no dispatching; used for author lines.
	/// </summary>
	private System.Windows.Documents.Section ParagraphItemList(List<ParagraphItem> list)
	{
		if (list == null || list.Count == 0)
		{
			return null;
		}
		System.Windows.Documents.Section section = new System.Windows.Documents.Section();
		foreach (ParagraphItem item in list)
		{
			AddToSection(section.Blocks, ParagraphItem(item));
		}
		return section;
	}

	/// <summary>
	/// The poem is indented by three times the font size (for example, 16 becomes 48 units). Its
	/// epigraphs are indented by one more font size, and its authors are right-aligned after the
	/// content.
	/// </summary>
	private System.Windows.Documents.Section PoemItem(PoemItem poem)
	{
		if (poem == null)
		{
			return null;
		}
		System.Windows.Documents.Section section = new System.Windows.Documents.Section();
		System.Windows.Documents.Section title = GetTitle(poem.Title);
		if (title != null)
		{
			AddToParagraph(section.Blocks);
			AddToSection(section.Blocks, title);
		}
		System.Windows.Documents.Section epigraphs = GetEpigraphs(poem.Epigraphs);
		if (AddToSection(section.Blocks, epigraphs))
		{
			AddToParagraph(section.Blocks);
			epigraphs.Margin = new Thickness(FlowFontSize, 0.0, 0.0, 0.0);
		}
		AddToParagraph(section.Blocks);
		System.Windows.Documents.Section content = StyledParagraphItemList(poem.Content);
		AddToSection(section.Blocks, content);
		System.Windows.Documents.Section authors = ParagraphItemList(poem.Authors.ToList<ParagraphItem>());
		if (AddToSection(section.Blocks, authors))
		{
			AddToParagraph(section.Blocks);
			authors.TextAlignment = TextAlignment.Right;
		}
		section.Margin = new Thickness(FlowFontSize * 3.0, 0.0, 0.0, 0.0);
		RegisterID(poem.ID, section);
		return section;
	}

	/// <summary>
	/// All lines go into one paragraph, separated by LineBreaks, so verse gets no indent run. Items
	/// that are neither text nor links are shown through ToString.
	/// </summary>
	private System.Windows.Documents.Section StanzaItem(StanzaItem stanza, bool isLast)
	{
		if (stanza == null)
		{
			return null;
		}
		System.Windows.Documents.Section section = new System.Windows.Documents.Section();
		Paragraph subTitle = ParagraphItem(stanza.SubTitle);
		if (AddToSection(section.Blocks, subTitle))
		{
			subTitle.TextAlignment = TextAlignment.Center;
		}
		Paragraph paragraph = new Paragraph();
		foreach (VPoemParagraph line in stanza.Lines)
		{
			foreach (StyleType item in line.ParagraphData)
			{
				Debug.Assert(item != null);
				System.Windows.Documents.Inline inline = null;
				if (item is SimpleText)
				{
					inline = SimpleTextItem(item as SimpleText);
				}
				if (item is InternalLinkItem)
				{
					inline = ElementItem(item);
				}
				if (inline == null)
				{
					inline = new Run(item.ToString());
				}
				paragraph.Inlines.Add(inline);
			}
			paragraph.Inlines.Add(new LineBreak());
		}
		section.Blocks.Add(paragraph);
		return section;
	}

	/// <summary>
	/// The quote gets a 3-unit light gray left border and padding of the font size plus 3 on the
	/// left and the font size on the right; its authors are right-aligned.
	/// </summary>
	private System.Windows.Documents.Section CiteItem(CiteItem cite)
	{
		if (cite == null)
		{
			return null;
		}
		System.Windows.Documents.Section section = new System.Windows.Documents.Section();
		AddToSection(section.Blocks, StyledParagraphItemList(cite.CiteData));
		System.Windows.Documents.Section section2 = ParagraphItemList(cite.TextAuthors);
		if (AddToSection(section.Blocks, section2))
		{
			section2.TextAlignment = TextAlignment.Right;
		}
		section.BorderThickness = new Thickness(3.0, 0.0, 0.0, 0.0);
		section.BorderBrush = Brushes.LightGray;
		section.Padding = new Thickness(FlowFontSize + 3.0, 0.0, FlowFontSize, 0.0);
		RegisterID(cite.ID, section);
		return section;
	}

	private System.Windows.Documents.Block GetImageBlock(ImageItem ii)
	{
		if (ii == null)
		{
			return null;
		}
		BlockUIContainer blockUIContainer = new BlockUIContainer(GetImage(ii.Ref));
		RegisterID(ii.ID, blockUIContainer);
		return blockUIContainer;
	}

	private System.Windows.Documents.Inline GetInlineImage(InlineImageItem iin)
	{
		if (iin == null)
		{
			return null;
		}
		return new InlineUIContainer(GetImage(iin.Ref));
	}

	/// <summary>
	/// If the lookup or decoding throws, a bare Image with no source is returned and is not stored
	/// in ImagesDict. OnLoad caching reads the whole stream during EndInit.
	/// </summary>
	private UIElement GetImage(string href)
	{
		Image image = new Image();
		BitmapImage bitmapImage = new BitmapImage();
		try
		{
			BinaryItem binaryItem = Fb.Images[href];
			bitmapImage.BeginInit();
			bitmapImage.CreateOptions = BitmapCreateOptions.None;
			bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
			bitmapImage.UriSource = null;
			bitmapImage.StreamSource = new MemoryStream(binaryItem.BinaryData);
			bitmapImage.EndInit();
			image.Source = bitmapImage;
			image.Stretch = Stretch.None;
		}
		catch
		{
			return image;
		}
		Viewbox viewbox = new Viewbox();
		viewbox.ToolTip = "Дважды щелкнуть";
		viewbox.MouseLeftButtonDown += imageDoubleClick;
		// The maximum size is capped at the bitmap's natural size, so the Viewbox can shrink the
		// image but never enlarge it.
		viewbox.MaxWidth = bitmapImage.Width;
		viewbox.MaxHeight = bitmapImage.Height;
		Border border = new Border();
		border.Background = Brushes.White;
		border.Child = image;
		viewbox.Child = border;
		// Keyed by href, so a later use of the same image replaces the stored Viewbox.
		ImagesDict[href] = viewbox;
		return viewbox;
	}

	/// <summary>
	/// Any style not listed returns without changes. Code text is enlarged by 1/12 (12 becomes 13),
	/// and subscript and superscript are shrunk by 1/6 (12 becomes 10).
	/// </summary>
	private void ApplyTextStyle(System.Windows.Documents.Inline element, TextStyles style)
	{
		switch (style)
		{
		default:
			return;
		case TextStyles.Strong:
			element.FontWeight = FontWeights.Bold;
			break;
		case TextStyles.Emphasis:
			element.FontStyle = FontStyles.Italic;
			break;
		case TextStyles.Code:
			element.FontFamily = new FontFamily("Courier New");
			element.FontSize = FlowFontSize + FlowFontSize / 12.0;
			break;
		case TextStyles.Sub:
			element.BaselineAlignment = BaselineAlignment.Subscript;
			element.FontSize = FlowFontSize - FlowFontSize / 6.0;
			break;
		case TextStyles.Sup:
			element.BaselineAlignment = BaselineAlignment.Superscript;
			element.FontSize = FlowFontSize - FlowFontSize / 6.0;
			break;
		case TextStyles.Strikethrough:
			element.TextDecorations = TextDecorations.Strikethrough;
			break;
		case TextStyles.Normal:
			break;
		}
	}

	public FlowFb2()
	{
	}

	/// <summary>
	/// CRLF becomes a space, lone CR and LF are removed, and the result is trimmed; "a\r\nb\nc"
	/// becomes "a bc".
	/// </summary>
	internal static string NormalizeWhitespace(string s)
	{
		if (s == null)
		{
			return null;
		}
		s = s.Replace("\r\n", " ").Replace("\r", "").Replace("\n", "")
			.Trim();
		return s;
	}
}
