// The tests share process state (singletons, the current directory) and one display, whose windows the
// end-to-end tests answer with xdotool: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
