using System;
using System.Globalization;
using System.Threading;

namespace BelviLix.Tests
{
    /// <summary> Runs a step on a thread whose culture writes decimals with a comma, as on a German machine. </summary>
    internal static class CommaCulture
    {
        public static void Run(Action step)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                step();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
