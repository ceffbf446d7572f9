namespace FileOptions
{
    /// <summary>How an exported book's file is named, stored as one integer.</summary>
    public enum FileState { BookId, FileName, Time, Zipped }
}
