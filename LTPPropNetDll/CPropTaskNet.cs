/*
 * Wraps a native task object that holds the current experiment phase and whether it is running,
 * stopped or finished. Instance getters and setters pass the pointer to Module1 and convert
 * between the managed enums and the native ones by casting. The static helpers use no instance
 * state: they classify a phase or map between an HFS or LTP phase and its index. Dispose(true)
 * hands cleanup to BasicDispose.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropTaskNet : System.IDisposable
    {
        // Member variables
        unsafe private CPropTask* m_pPropTask;

        // Public enums
        public enum enTask
        {
          /// <summary>
          /// Casts to and from CPropTask.Task keep the numeric value, so these members must stay in
          /// this order: Initial is 0, BASELINE 3, HFS2 7, FINISHED 12 and NIL 14.
          /// </summary>
          Initial,
          TESTMODE,
          START,
          BASELINE,
          HFS1,
          LTP1,
          DRUGPHASE,
          HFS2,
          LTP2,
          WASHOUT,
          HFS3,
          LTP3,
          FINISHED,
          REPORTSHEET,
          NIL,
        };
        
        public enum enTaskState
        {
          /// <summary>
          /// Also cast by number: tsUnknown is 0 and ExperimentFinished is 3. Reordering changes
          /// what the native side receives.
          /// </summary>
          tsUnknown,
          Running,
          ExperimentStopped,
          ExperimentFinished
        };

        // Additional routines to access member variables
        unsafe public void SetCurrentTask(enTask t)
        {
            Module1.SetCurrentTask(m_pPropTask, (CPropTask.Task)t);
        }
        unsafe public enTask GetCurrentTask()
        {
            // Any native number converts, so a value with no named member comes back as an unnamed
            // enTask instead of throwing.
            return (enTask)Module1.GetCurrentTask(m_pPropTask);
        }
        unsafe public void SetCurrentTaskState(enTaskState t)
        {
            Module1.SetCurrentTaskState(m_pPropTask, (CPropTask.EnTaskState)t);
        }
        unsafe public enTaskState GetCurrentTaskState()
        {
            return (enTaskState)Module1.GetCurrentTaskState(m_pPropTask);
        }

        // Additional routines 
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsHFSTask(enTask task)
        {
            return Module1.IsHFSTask((CPropTask.Task)task);
        }
        public static int GetHFSTaskIndex(enTask task)
        {
            // Pairs with GetHFSTask, which turns an index back into an enTask through the same
            // numeric cast. GetLTPTaskIndex and GetLTPTask work the same way for LTP phases.
            return Module1.GetHFSTaskIndex((CPropTask.Task)task);
        }
        public static enTask GetHFSTask(int Index)
        {
            return (enTask)Module1.GetHFSTask(Index);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsExperimentRecordingTask(enTask t)
        {
            return Module1.IsExperimentRecordingTask((CPropTask.Task)t);
        }
        public static int GetLTPTaskIndex(enTask task)
        {
            return Module1.GetLTPTaskIndex((CPropTask.Task)task);
        }
        public static enTask GetLTPTask(int Index)
        {
            return (enTask)Module1.GetLTPTask(Index);
        }
        // Constructors and Destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool aisDisposing)
        {
            // With false, nothing is released. Only Dispose() reaches BasicDispose.
            if (aisDisposing)
                this.BasicDispose();
        }
        public void Dispose()
        {
            this.Dispose(true);
            // Stops the runtime from running a finalizer for this object once it has been
            // disposed.
            GC.SuppressFinalize(this);
        }
    }
}
