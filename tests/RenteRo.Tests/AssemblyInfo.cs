using Xunit;

// Each test runs a server and a phone as processes; one at a time keeps their timing steady.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
