/*
 * Runs each script file named in args against one runtime, context and global object, so globals
 * one file defines stay visible to the next. The Error handler prints script errors to stderr.
 * Each failure is caught as SpiderMonkeyException, which marks the run failed but lets later files
 * still run.
 */
using System;
using System.IO;
using SpiderMonkey;

namespace Example
{
    /// <summary>
    /// Runs each JavaScript file named on the command line; script gets print(...), which writes
    /// its arguments to stdout. Exits with 1 when a script failed.
    /// </summary>
    public static class Program
    {
        static void Print(params object[] arguments)
        {
            // The arguments arrive already converted, so print('hello', 1 + 1) writes "hello 2".
            Console.WriteLine(string.Join(" ", arguments));
        }

        public static int Main(string[] args)
        {
            bool failed = false;
            using (var runtime = new JSRuntime(8 * 1024 * 1024))
            {
                using (var context = JSContext.Create(runtime, JSClass.GlobalClass))
                {
                    context.Error += (sender, e) =>
                        Console.Error.WriteLine("{0}:{1}: {2}", e.Report.FileName, e.Report.LineNumber, e.Message);
                    var print = context.DefineFunction(context.GlobalObject, "print", new Action<object[]>(Print), 0);

                    foreach (var file in args)
                    {
                        try
                        {
                            JSVal result;
                            context.EvaluateUnicodeScript(context.GlobalObject, File.ReadAllText(file), file, 1, out result);
                        }
                        catch (SpiderMonkeyException)
                        {
                            failed = true;
                        }
                    }
                    // Keeps the returned function reachable until every file has run.
                    GC.KeepAlive(print);
                }
            }
            // Called only after both the context and the runtime are disposed.
            JSRuntime.Shutdown();
            return failed ? 1 : 0;
        }
    }
}
