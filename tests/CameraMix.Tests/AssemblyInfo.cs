using Xunit;

// The program keeps its settings and its main window in static members, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
