/*
 * Builds one book row from positional string values, keeping the id, size, title, languages, file
 * type, deletion mark, path and an integer time. Time renders TimeInt as text for display but
 * sorts by TimeInt. CompareTo orders entries by BookId, and the catalog's sort relies on it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Windows;
using Catalog;
using Converters;
using FParser.Model;

namespace Books;

//Книги
internal class BookEntry : IComparable
{
    /// <summary>
    /// Set by the catalog when the record is processed, so each entry can reach the catalog that
    /// holds it.
    /// </summary>
    internal BookCatalog2? Owner;

    /// <summary>
    /// Reads only indexes 0, 1, 2, 3, 5, 7, 8, 11 and 15, so it needs at least 16 values.
    /// values[11] must be non-empty. fileSize stays 0 when values[1] is not a valid long.
    /// </summary>
    public BookEntry(List<string> values)
    {
        bookId = DateConverter.ParseInt(values[0]);
        if (long.TryParse(values[1], out long res)) fileSize = res;
        title = values[3];
        lang = values[5];
        srcLang = values[7];
        fileType = values[8].Trim();
        deleted = values[11][0];
        filePath = values[15];

        // When values[2] is shorter than 10 characters or the conversion throws, the exception is
        // swallowed and timeInt stays 0.
        try
        {
            timeInt = DateConverter.ToInt32(values[2].Substring(0, 10));
        }
        catch
        {
            // ignored
        }
    }

    private readonly int bookId;
    [DisplayStyle(Align = HorizontalAlignment.Right)]
    public int BookId => bookId;

    private readonly string title;
    [DisplayStyle(Width = 200)]
    public string Title => title;

    private readonly long fileSize;
    [DisplayStyle(Align = HorizontalAlignment.Right, IsFormatInt = true)]
    public long FileSize => fileSize;


    [DisplayStyle(Align = HorizontalAlignment.Center, SortPath = "TimeInt")]
    public string Time => DateConverter.IntToDate(TimeInt);


    private readonly int timeInt;
    [DisplayStyle(IsHidden = true)]
    public int TimeInt => timeInt;


    private readonly string lang;
    [DisplayStyle(Align = HorizontalAlignment.Center)]
    public string Lang => lang;


    private readonly string srcLang;
    [DisplayStyle(Align = HorizontalAlignment.Center)]
    public string SrcLang => srcLang;

    
    private readonly string fileType;
    [DisplayStyle(Align = HorizontalAlignment.Center)]
    public string FileType => fileType;


    private readonly char deleted;
    [DisplayStyle(Align = HorizontalAlignment.Center)]
    public char Deleted => deleted;

    
    private readonly string filePath;

    /// <summary>
    /// filePath has no display property, so it is reachable only through this method.
    /// </summary>
    public string GetFilePath() { return filePath; }

    /// <summary>
    /// The sign follows the BookId difference; for example, 5 against 8 gives -3. Any obj that is
    /// not a BookEntry makes the cast null and throws.
    /// </summary>
    public int CompareTo(object? obj) { return BookId - (obj as BookEntry)!.BookId; }
}
