/*
 * Holds two fixed read-only GUIDs, shared as identifiers across the program.
 */
using System;

static class ProviderIds
{
    public static readonly Guid ReviewToolGuid = new Guid("b636f21d-8d8b-4ad0-804d-ac08830f2b1a");
    public static readonly Guid ReviewItemGuid = new Guid("b69f969a-b15d-481d-8100-80cfcd7670b8");
}
