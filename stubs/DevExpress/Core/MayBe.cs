// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 CustomTableView: editContent.Do(...)).
namespace DevExpress.Mvvm.Native
{
    using System;

    /// <summary>Null-safe helpers.</summary>
    public static class MayBe
    {
        /// <summary>Runs <paramref name="action"/> on <paramref name="input"/> unless it is null.</summary>
        public static TI Do<TI>(this TI input, Action<TI> action) where TI : class
        {
            if (input == null)
                return null;
            action(input);
            return input;
        }
    }
}
