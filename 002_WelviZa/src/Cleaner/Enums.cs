namespace WelviZa.Cleaner
{
    public enum genreStatus { sync, unknown }

    /// <summary>The state of a delete or export run; a new run is idle.</summary>
    public enum ProcessStatus { idle, run, stopped, completed }
}
