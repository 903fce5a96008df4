using Xunit;

// The framework's CLog and the converter's CLog are static and write shared files: run the tests one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
