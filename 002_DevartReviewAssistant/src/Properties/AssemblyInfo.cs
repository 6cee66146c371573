/*
 * The tests (tests/ViewModelTests.cs) call the view models' internal rules directly.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ReviewAssistant.Tests")]
