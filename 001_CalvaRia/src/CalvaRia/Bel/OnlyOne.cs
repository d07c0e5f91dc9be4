/*
 * Keeps one instance, created on the first read of Intence, that holds two dictionaries keyed by a
 * group string: one maps to FenZuTask and one to DPSJob. AddTask and AddDPSTask store a task under
 * its key and replace any earlier entry for that key. They return false without storing anything
 * when the task is null or empty.
 */
using CalvaRia.Model;
using System.Collections.Generic;

namespace CalvaRia.Bel
{
    public class OnlyOne
    {
        private static OnlyOne onlyOne;
        public static OnlyOne Intence
        {
            get
            {
                if (onlyOne == null)
                    onlyOne = new OnlyOne();
                return onlyOne;
            }
        }

        private OnlyOne()
        {
            JPSFactory = new Dictionary<string, FenZuTask>();
            DPSFactory = new Dictionary<string, DPSJob>();
        }

        public Dictionary<string, FenZuTask> JPSFactory { get; set; }
        public Dictionary<string, DPSJob> DPSFactory { get; set; }

        public bool AddTask(string fenzu, FenZuTask task)
        {
            // A task with MxCount of zero is refused just like null, so this method adds only
            // non-empty tasks; the public setter can still replace the whole dictionary.
            if (task == null || task.MxCount == 0)
            {
                return false;
            }
            if (JPSFactory.ContainsKey(fenzu))
            {
                JPSFactory[fenzu] = task;
            }
            else
            {
                JPSFactory.Add(fenzu, task);
            }
            return true;
        }
        public bool AddDPSTask(string fenzu, DPSJob task)
        {
            if (task == null || task.Jobs.Count == 0)
            {
                return false;
            }
            if (DPSFactory.ContainsKey(fenzu))
            {
                DPSFactory[fenzu] = task;
            }
            else
            {
                DPSFactory.Add(fenzu, task);
            }
            return true;
        }
    }
}
