using Xunit;

// Several jobs keep process-wide state (log4net, the catalog and configuration stand-ins).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
