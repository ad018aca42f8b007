using Xunit;

// The dispatcher, the log collectors and the phone stand-in are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
