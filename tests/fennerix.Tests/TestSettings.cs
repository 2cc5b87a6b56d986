using Xunit;

// DispatchQueue.Main, the language and the stand-ins' state are process-wide: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
