/*
 * Checks the example program end to end by running it in a child process under mono. RunExample
 * writes the script to a uniquely named temporary file. It captures the exit code, stdout and
 * stderr, and deletes the file afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SpiderMonkey.Tests
{
    public class ExampleTests
    {
        /// <summary>
        /// Runs the built example under Mono on one script; the engine stand-in is found through
        /// the inherited LD_LIBRARY_PATH.
        /// </summary>
        private static int RunExample(string script, out string output, out string errors)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".js");
            File.WriteAllText(path, script);
            try
            {
                var start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\"", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe"), path))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(start))
                {
                    // Stderr is drained asynchronously while stdout is read, so neither pipe can
                    // fill and block the child.
                    var errorText = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // Replacing the random temporary path with "script.js" keeps the expected
                    // error text stable.
                    errors = errorText.Result.Replace(path, "script.js");
                    return process.ExitCode;
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ExampleRunsScriptsAndReportsTheirErrors()
        {
            string output, errors;
            Assert.Equal(0, RunExample("print('hello', 1 + 1);\nprint([1, 2].join('-'));", out output, out errors));
            Assert.Equal("hello 2\n1-2\n", output);
            Assert.Equal("", errors);

            Assert.Equal(1, RunExample("print('before');\nmissing();\nprint('after');", out output, out errors));
            Assert.Equal("before\n", output);
            Assert.Equal("script.js:2: ReferenceError: missing is not defined\n", errors);
        }
    }
}
