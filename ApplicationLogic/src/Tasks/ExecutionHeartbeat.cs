using System.Diagnostics;
using System.Threading;

namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// Signs of life of an execution, read from other threads (the MCP server tells a client whether
    /// a long run is still moving): which node runs, for how long, how many steps are left, when the
    /// run last made progress and when the UI thread last answered.
    /// </summary>
    public static class ExecutionHeartbeat
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static readonly object Gate = new object();

        private static long _uiBeat;
        private static long _runBeat;
        private static long _stepStarted;
        private static int _running;
        private static int _stepsRemaining;
        private static string _currentNodeId;

        /// <summary>The LocalID of the node being executed, or null.</summary>
        public static string CurrentNodeId
        {
            get { lock (Gate) { return _running > 0 ? _currentNodeId : null; } }
        }

        public static bool IsExecuting => Volatile.Read(ref _running) > 0;

        public static int StepsRemaining
        {
            get { lock (Gate) { return _running > 0 ? _stepsRemaining : 0; } }
        }

        /// <summary>Milliseconds since the UI thread last beat (see <see cref="BeatUi"/>).</summary>
        public static long UiIdleMs => Clock.ElapsedMilliseconds - Interlocked.Read(ref _uiBeat);

        /// <summary>Milliseconds since the run last made progress; 0 while nothing runs.</summary>
        public static long RunIdleMs => IsExecuting ? Clock.ElapsedMilliseconds - Interlocked.Read(ref _runBeat) : 0;

        /// <summary>Milliseconds the current step has been running; 0 while nothing runs.</summary>
        public static long CurrentStepRunningMs
        {
            get { lock (Gate) { return _running > 0 && _currentNodeId != null ? Clock.ElapsedMilliseconds - _stepStarted : 0; } }
        }

        /// <summary>Called by the UI thread on a timer, so a blocked UI shows as idle time.</summary>
        public static void BeatUi()
        {
            Interlocked.Exchange(ref _uiBeat, Clock.ElapsedMilliseconds);
        }

        /// <summary>Any progress of the run (a step message, a step start or end).</summary>
        public static void Beat()
        {
            Interlocked.Exchange(ref _runBeat, Clock.ElapsedMilliseconds);
        }

        public static void BeginRun(int steps)
        {
            lock (Gate)
            {
                _running++;
                _stepsRemaining = steps < 0 ? 0 : steps;
                _currentNodeId = null;
            }
            Beat();
        }

        public static void StepStarted(string nodeId)
        {
            lock (Gate)
            {
                _currentNodeId = nodeId;
                _stepStarted = Clock.ElapsedMilliseconds;
            }
            Beat();
        }

        public static void StepEnded()
        {
            lock (Gate)
            {
                _currentNodeId = null;
                if (_stepsRemaining > 0)
                {
                    _stepsRemaining--;
                }
            }
            Beat();
        }

        public static void EndRun()
        {
            lock (Gate)
            {
                if (_running > 0)
                {
                    _running--;
                }
                if (_running == 0)
                {
                    _currentNodeId = null;
                    _stepsRemaining = 0;
                }
            }
        }
    }
}
