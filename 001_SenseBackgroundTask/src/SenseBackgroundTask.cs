/*
 * Entry points for background triggers, with one class per trigger, each run by the system through
 * IBackgroundTask.Run. Every Run takes a deferral first and completes it last, which keeps the
 * task counted as running while its work is in progress. The step task hands off to
 * SenseTaskHandler.HandleStepTrigger, which checks settings and the step counter, while every
 * other task only raises a toast through SenseTaskHandler.SendToast naming its trigger, the
 * activity ones adding a local timestamp.
 */
using System;
using Windows.ApplicationModel.Background;

namespace SenseBackgroundTask
{
    public sealed class StepTriggerTask : IBackgroundTask
    {
        /// <summary>
        /// Run must return void to satisfy IBackgroundTask, so it is async void; the deferral taken
        /// before the await is what stops the system from treating the task as finished when Run
        /// returns at its first await.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();

            await new SenseTaskHandler().HandleStepTrigger();
            
            // Completing the deferral only after the handler's task finishes signals that the
            // settings update, the step reading and the toasts are all done.
            deferral.Complete();
        }
    }

    public sealed class BikingTriggerTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            // The work here is synchronous, so the deferral simply brackets the single toast call.
            var deferral = taskInstance.GetDeferral();            

            // The timestamp is local time written as day/month/year followed by 24-hour time down
            // to milliseconds.
            SenseTaskHandler.SendToast("Biking trigger at " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"));
            
            deferral.Complete();
        }
    }

    public sealed class InVehicleTriggerTask: IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();
           

            SenseTaskHandler.SendToast("In-vehicle trigger at " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"));
            
            deferral.Complete();
        }
    }

    public sealed class WalkingTriggerTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();
          

            SenseTaskHandler.SendToast("Walking trigger at " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"));
            
            deferral.Complete();
        }
    }

    public sealed class RunningTriggerTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();            

            SenseTaskHandler.SendToast("Running trigger at " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"));
            
            deferral.Complete();
        }
    }

    public sealed class IdleTriggerTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();
           

            SenseTaskHandler.SendToast("Idle trigger at " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"));
            
            deferral.Complete();
        }
    }

    public sealed class StationaryTriggerTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();
            

            SenseTaskHandler.SendToast("Stationary trigger at " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"));
           
            deferral.Complete();
        }
    }

    public sealed class MovingTriggerTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();
          

            SenseTaskHandler.SendToast("Moving trigger at " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"));
            
            deferral.Complete();
        }
    }

    public sealed class OtherTriggerTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();
            

            SenseTaskHandler.SendToast("Other trigger at " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"));
            
            deferral.Complete();
        }
    }

    public sealed class SenseApiStateChangedTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();

            // Unlike the activity tasks, the two Sense state tasks send a fixed message with no
            // timestamp.
            SenseTaskHandler.SendToast("SenseApiStateChanged trigger");
            
            deferral.Complete();
        }
    }

    public sealed class MotionDataClearedTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var deferral = taskInstance.GetDeferral();


            SenseTaskHandler.SendToast("MotionDataCleared trigger");
            
            deferral.Complete();
        }
    }
}
