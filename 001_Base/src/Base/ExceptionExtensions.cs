/*
 * Extension methods that each give an exception's Message alone, without its type, stack trace or
 * inner exceptions.
 */
using System;

namespace Base
{
    /// <summary>The texts that errors are reported with.</summary>
    public static class ExceptionExtensions
    {
        public static string GetMessage(this Exception e) => e.Message;
        public static string ErrorMessage(this Exception e) => e.Message;
        public static string PrintError(this Exception e) => e.Message;
        public static string MyToString(this Exception e) => e.Message;
        public static string Msg(this Exception e) => e.Message;
    }
}
