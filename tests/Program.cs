/*
 * Runs the NUnit tests of this assembly in their own process on an STA thread. With no argument it
 * runs every test; otherwise the first argument is used as a regular expression over test names.
 * It then walks the result tree, prints each failure with its stack trace, and prints the totals.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using NUnit.Framework.Api;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;

namespace WealthLabPro.Tests
{
    /// <summary>Runs the tests of this assembly, prints each failure and the count, exits 1 on a failure.</summary>
    internal static class Program
    {
        /// <summary>
        /// The tests build Windows Forms and use the clipboard, which need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            NUnitTestAssemblyRunner runner = new NUnitTestAssemblyRunner(new DefaultTestAssemblyBuilder());
            Dictionary<string, object> settings = new Dictionary<string, object>();
            runner.Load(Assembly.GetExecutingAssembly(), settings);
            // The re attribute set to 1 makes the filter text match as a regular expression.
            ITestFilter filter = args.Length == 0 ? TestFilter.Empty
                : TestFilter.FromXml("<filter><test re=\"1\">" + args[0] + "</test></filter>");
            ITestResult result = runner.Run(null, filter);
            int passed = 0, failed = 0;
            Count(result, ref passed, ref failed);
            Console.WriteLine("{0} passed, {1} failed", passed, failed);
            return failed == 0 ? 0 : 1;
        }

        /// <summary>
        /// Counts only leaf results; suites recurse into their children and are not counted
        /// themselves. Any leaf whose status is not Passed counts as failed, skipped and
        /// inconclusive ones included.
        /// </summary>
        private static void Count(ITestResult result, ref int passed, ref int failed)
        {
            if (result.HasChildren)
            {
                foreach (ITestResult child in result.Children)
                    Count(child, ref passed, ref failed);
                return;
            }
            if (result.ResultState.Status == TestStatus.Passed)
                passed++;
            else
            {
                failed++;
                Console.WriteLine("FAILED {0}: {1}\n{2}", result.FullName, result.Message, result.StackTrace);
            }
        }
    }
}
