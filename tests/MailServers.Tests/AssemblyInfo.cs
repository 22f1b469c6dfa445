using Xunit;

// The robot setting is process-wide, so tests that change it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
