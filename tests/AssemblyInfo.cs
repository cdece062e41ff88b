using Xunit;

// The analyzer stand-in and the application model are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
