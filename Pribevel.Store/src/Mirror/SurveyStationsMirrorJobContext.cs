/*
 * Holds a workspace name, local workspace id and category as settable values.
 */
using System;

namespace Pribevel.Store.Mirror
{
    public class SurveyStationsMirrorJobContext
    {
        public string WorkspaceName { get; set; }
        public Guid LocalWorkspaceId { get; set; }

        public string Category { get; set; }
    }
}
