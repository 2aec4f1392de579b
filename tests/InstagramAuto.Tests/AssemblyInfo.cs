using Xunit;

// Tests set process-wide environment variables (stand-in files), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
