using Xunit;

// The view models are singletons and the stand-ins keep state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
