using Xunit;

// The tests share process-wide state (environment variables, the WinForms message loop, the
// client's static environment), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
