using Xunit;

// The engine stand-in has global state (time, scenes, PlayerPrefs): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
