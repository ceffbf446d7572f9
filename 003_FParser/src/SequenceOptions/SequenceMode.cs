namespace SequenceOptions
{
    /// <summary>Which series of a book count: all of them, or the first only.</summary>
    public enum SequenceMode { All, First }
}
