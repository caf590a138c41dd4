// The programs and the logger share log4net's default repository, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
