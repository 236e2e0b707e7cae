/*
 * Extends Context with per-run translation settings: debugger-wait and cancellation-testing flags,
 * a cancellation source, the translator channel (pipe by default) and a per-instance time tracker.
 */
using System;
using System.Threading;
using Autodesk.GeometryUtilities.ConversionAPI;
using Autodesk.DesignTranslator;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal { 
   internal class FullContext : Context
   {
      /// <summary>
      /// Recomputed on each read as half the smaller free thread count, capped at 100, for example
      /// 32 and 1000 available give 16.
      /// </summary>
      public static int NumThreads
      {
         get
         {
            System.Threading.ThreadPool.GetAvailableThreads(out int workerThreads, out int completionPortThreads);
#pragma warning disable CA1416
            var threads_half = System.Math.Min(workerThreads, completionPortThreads) / 2;
#pragma warning restore CA1416
            return System.Math.Min(100, threads_half);
         }
      }

      internal Boolean TranslatorWaitForAttachedDebugger { get; set; } = false;
      public Boolean TranslationCancellationTesting { get; set; } = false;

      public CancellationTokenSource CancellationTokenSource { get; set; }

      public TranslatorComEnum TranslatorComMethod { get; set; } = TranslatorComEnum.WithPipe;
      public enum TranslatorComEnum {
         WithFile,
         WithPipe
      }

      public TimeTracker TimeTracker { get; private set; } = new TimeTracker();
   }
}
