/*
 * Routes logging calls from anywhere in the app to one ILogService registered through
 * SetLogService. Until a service is registered every call does nothing, because each one forwards
 * through a null-conditional. Overloads without a tag log under the fixed tag "InspectR".
 */
using Gallelio.InspectR.Services.Abstract;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Gallelio.InspectR.Utility
{
    public static class Log
    {
        /// <summary>
        /// Holds one service for the whole process; SetLogService replaces it for all later calls,
        /// and passing null turns logging off again.
        /// </summary>
        private static ILogService Logger = null;
        internal static void SetLogService(ILogService logService) => Logger = logService;

        private static string DefaultLogTag => "InspectR";

        /// <summary>
        /// Conditional("DEBUG") makes the compiler drop calls to this method, arguments included,
        /// from builds without the DEBUG symbol, so Verbose and Debug messages, and any work to
        /// build them, do not occur in release builds.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Verbose(string tag, string message) => Logger?.Verbose(tag, message);
        [Conditional("DEBUG")]
        public static void Debug(string tag, string message) => Logger?.Debug(tag, message);
        public static void Info(string tag, string message) => Logger?.Info(tag, message);
        public static void Warning(string tag, string message) => Logger?.Warn(tag, message);
        public static void Error(string tag, string message) => Logger?.Error(tag, message);
        public static void Activity(string tag, string message) => Logger?.Activity(tag, message);

        [Conditional("DEBUG")]
        public static void Verbose(string message) => Logger?.Verbose(DefaultLogTag, message);

        [Conditional("DEBUG")]
        public static void Debug(string message) => Logger?.Debug(DefaultLogTag, message);
        public static void Info(string message) => Logger?.Info(DefaultLogTag, message);
        public static void Warning(string message) => Logger?.Warn(DefaultLogTag, message);
        public static void Error(string message) => Logger?.Error(DefaultLogTag, message);
        public static void Activity(string message) => Logger?.Activity(DefaultLogTag, message);


        [Conditional("DEBUG")]
        public static void Trace(string message, [CallerMemberName] string source = null)
        {
            var traceSegments = (new StackTrace()).ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
