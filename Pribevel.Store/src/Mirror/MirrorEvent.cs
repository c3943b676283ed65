/*
 * Pairs a mirror job with one status it reported, both fixed at construction.
 */
using Pribevel.Sync;

namespace Pribevel.Store.Mirror
{
    public class MirrorEvent
    {
        public IMirrorJob Job { get; }
        public IMirrorJobStatus Status { get; }

        public MirrorEvent(IMirrorJob job, IMirrorJobStatus status)
        {
            Job = job;
            Status = status;
        }
    }
}
