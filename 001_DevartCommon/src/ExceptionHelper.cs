using System;

namespace Devart.Common
{
    public static class ExceptionHelper
    {
        public static TException FindException<TException>(Exception exception) where TException : Exception {
            for (Exception ex = exception; ex.InnerException != null; ex = ex.InnerException) {
                if (ex.InnerException is TException) {
                    return ex.InnerException as TException;
                }
            }
            return null;
        }
    }
}
