/*
 * Holds the trigger name, task name and entry point given to its constructor, as three settable
 * strings.
 */
namespace SenseTestApplication.Utils
{
    public class TriggerDetails
    {
        public string TriggerName { get; set; }
        public string TaskName { get; set; }
        public string EntryPoint { get; set; }
        public TriggerDetails(string trigger, string taskName, string entryPoint)
        {
            this.TriggerName = trigger;
            this.TaskName = taskName;
            this.EntryPoint = entryPoint;
        }
    }

}
