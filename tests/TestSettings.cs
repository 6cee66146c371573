using Xunit;

// The tests share one MariaDB server, one IPC listener per process and the server's settings file:
// run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
