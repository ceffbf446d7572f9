using System;

namespace Base;

/// <summary>The texts that errors are reported with.</summary>
public static class ExceptionExtensions
{
    public static string GetMessage(this Exception e) => e.Message;
}
