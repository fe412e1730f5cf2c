// Mono loads an assembly that two test classes first need at the same moment only once: the other
// thread's load fails, and the failure sticks for the run. The test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
