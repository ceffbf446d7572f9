using Xunit;

// The parts keep process-wide state (settings, genre and series tables), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
