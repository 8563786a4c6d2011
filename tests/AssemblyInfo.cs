using Xunit;

// The screens share the process's Android context (its display and soft keyboard).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
