/*
 * Forwards each log call, unchanged, to every ILogService given to the constructor, in the order
 * they were given.
 */
using System.Collections.Generic;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Services.Logging
{
    public class MultiLogService : ILogService
    {
        /// <summary>
        /// Filled once in the constructor and never changed afterwards; if no loggers are passed,
        /// every method does nothing.
        /// </summary>
        private readonly List<ILogService> delegatedLoggers = new List<ILogService>();

        public MultiLogService(params ILogService[] delegatedLoggers)
        {
            this.delegatedLoggers.AddRange(delegatedLoggers);
        }

        public void Verbose(string tag, string message)
        {
            // Loggers run one after another on the caller's thread. An exception from one ends the
            // loop, so the loggers after it miss that message.
            foreach (var logger in this.delegatedLoggers)
                logger.Verbose(tag, message);
        }

        public void Debug(string tag, string message)
        {
            foreach (var logger in this.delegatedLoggers)
                logger.Debug(tag, message);
        }

        public void Info(string tag, string message)
        {
            foreach (var logger in this.delegatedLoggers)
                logger.Info(tag, message);
        }

        public void Warn(string tag, string message)
        {
            foreach (var logger in this.delegatedLoggers)
                logger.Warn(tag, message);
        }

        public void Error(string tag, string message)
        {
            foreach (var logger in this.delegatedLoggers)
                logger.Error(tag, message);
        }

        public void Activity(string tag, string message)
        {
            foreach (var logger in this.delegatedLoggers)
                logger.Activity(tag, message);
        }
    }
}
