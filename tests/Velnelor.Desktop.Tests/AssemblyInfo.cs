// The tests share the static container and the stand-in's shared application, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
