/*
 * Adds two SqlCommand extension methods that write the name of each method on the current call
 * stack to the console, one per line, innermost frame first, and then run the command's
 * ExecuteReader, with or without a CommandBehavior.
 */
using System;
using System.Diagnostics;

#pragma warning disable 1591

/// <summary>
///     Extension methods that write the calling stack to the console before executing a reader
/// </summary>
public static class Extension
{

    public static System.Data.SqlClient.SqlDataReader ExecuteReaderLog(
       this System.Data.SqlClient.SqlCommand pCommand)
    {
        // The trace is taken inside this method, so the first name printed is ExecuteReaderLog
        // itself, followed by its callers.
        System.Diagnostics.StackTrace stackTrace = new StackTrace();
        StackFrame[] frames = stackTrace.GetFrames();
        foreach (System.Diagnostics.StackFrame frame in frames)
        {
            Console.WriteLine(frame.GetMethod().Name);
        }
        return pCommand.ExecuteReader();
    }

    public static System.Data.SqlClient.SqlDataReader ExecuteReaderLog(
       this System.Data.SqlClient.SqlCommand pCommand,
       System.Data.CommandBehavior behavior)
    {
        System.Diagnostics.StackTrace stackTrace = new StackTrace();
        StackFrame[] frames = stackTrace.GetFrames();
        foreach (System.Diagnostics.StackFrame frame in frames)
        {
            Console.WriteLine(frame.GetMethod().Name);
        }
        // The command runs only after every frame name has been written, with behavior passed
        // through unchanged.
        return pCommand.ExecuteReader(behavior);
    }

}
