using Xunit;

// Tasks set the culture and the working directory process-wide: no parallel runs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
