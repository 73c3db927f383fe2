using System;
using rensaRen;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>
    /// rensaRen.ErrorsLogger gathering exceptions into its log (static state).
    /// </summary>
    [Collection("GlobalState")]
    public class RensaRenErrorsLoggerTests
    {
        [Fact]
        public void GathersExceptionWithInnerExceptionsIntoLog()
        {
            ErrorsLogger.AddExceptionToLog(new InvalidOperationException("Outer failure", new ArgumentException("Inner failure")));

            var log = ErrorsLogger.GetLog();
            Assert.Contains("Outer failure", log);
            Assert.Contains("== Inner Exception ==", log);
            Assert.Contains("Inner failure", log);
        }
    }
}
