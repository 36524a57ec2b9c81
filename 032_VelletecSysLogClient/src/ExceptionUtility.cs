/*
 * Flattens an exception into text: its stack trace and message, then up to four inner exceptions,
 * each shown as an "Inner exception" line followed by its stack trace and message. A null
 * exception gives an empty string.
 */
using System;
using System.Text;

namespace Velletec.SysLog.Client;

internal static class ExceptionUtility
{
    public static string ToContent(Exception exception)
    {
        if (exception == null) return string.Empty;

        StringBuilder strBuilder = new(exception.StackTrace);

        strBuilder.AppendLine();
        strBuilder.Append(exception.Message);

        Exception innerException = exception.InnerException;
        const int maxExceptions = 4;
        // The counter caps the chain at four inner exceptions. With six nested inner exceptions,
        // only the first four are written and the rest are dropped.
        for (var i = 0; innerException != null && i < maxExceptions; innerException = innerException.InnerException, i++)
        {
            strBuilder.AppendLine();
            strBuilder.Append("Inner exception");
            strBuilder.AppendLine();
            strBuilder.Append(innerException.StackTrace);
            strBuilder.AppendLine();
            strBuilder.Append(innerException.Message);
        }

        return strBuilder.ToString();
    }
}
