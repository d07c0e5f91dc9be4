/*
 * Holds one static ConcurrentQueue of QueueModel records, each a numeric Type plus text, shared
 * process-wide.
 */
using System;
using System.Collections.Concurrent;

namespace CalvaRia
{
    public class QueTips
    {

        public static ConcurrentQueue<QueueModel> Tips = new ConcurrentQueue<QueueModel>();
    }

    public class QueueModel
    {
        public int Type { get; set; }
        public string Msg { get; set; }
    }
}
