/*
 * Walks an exception and its InnerException chain and returns the first one assignable to
 * TException. Returns null if none matches or exception is null.
 */
using System;

namespace Devart.Common
{
    public static class ExceptionHelper
    {
        public static TException FindException<TException>(Exception exception) where TException : Exception {
            for (Exception ex = exception; ex != null; ex = ex.InnerException) {
                if (ex is TException) {
                    return ex as TException;
                }
            }
            return null;
        }
    }
}
