using Xunit;

// ZprojectorControl is static and every test shares one projector stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
