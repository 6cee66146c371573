/*
 * Checks whether an assembly's public key token equals either of two 8-byte tokens, comparing byte
 * by byte. If neither matches, it logs an error entry on a separate thread and returns false;
 * otherwise it returns true.
 */
namespace Devart.ReviewAssistant.Server
{
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;

    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Resources;

    /// <summary>
    /// Проверки вызывающей сборки
    /// </summary>
    internal static class CallingAssemblyChecks
    {
        internal static bool IsValidCallingAssembly(Assembly assembly, object context)
        {
            byte[] token;
            bool matchesFirst;
            int i;
            int j;
            byte[] secondToken = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] firstToken = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // For an assembly without a strong name this token is empty, so both length checks
            // below fail and the method returns false.
            token = assembly.GetName().GetPublicKeyToken();
            matchesFirst = false;
            bool matchesSecond = false;
            // Comparing lengths first keeps the loop from indexing past the end of the shorter
            // array.
            matchesFirst = token.Length == firstToken.Length;
            if (matchesFirst)
            {
                i = 0;
                while (i < token.Length)
                {
                    if (token[i] != firstToken[i])
                    {
                        matchesFirst = false;
                        break;
                    }
                    i++;
                }
            }
            matchesSecond = token.Length == secondToken.Length;
            if (matchesSecond)
            {
                j = 0;
                while (j < token.Length)
                {
                    if (token[j] != secondToken[j])
                    {
                        matchesSecond = false;
                        break;
                    }
                    j++;
                }
            }
            // A match with either token is enough to pass.
            if (!(matchesSecond || matchesFirst))
            {
                // IsBackground false means the process cannot exit before the log write finishes,
                // while this method returns without waiting for it.
                new Thread(() => EventLogger.WriteEntry(Resource.IncorrectAssemblyReference, EventLogEntryType.Error)) { IsBackground = false }.Start();
                return false;
            }
            return true;
        }
    }
}
