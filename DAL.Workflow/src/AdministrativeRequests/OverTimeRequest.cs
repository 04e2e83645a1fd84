/*
 * Entity for a stored overtime request: its link to a workflow request, three period ids with
 * their times, a comment, and a RowVersion that WorkflowContext treats as a concurrency token and
 * renews on every save.
 */
using System;

namespace Models.Workflow.AdministrativeRequests
{
    public class OverTimeRequest
    {
        public long Id { get; set; }
        public long? RequestId { get; set; }
        public int? NumberOfEmployeeTransferRequest { get; set; }
        public int? OverTimePeriodId { get; set; }
        public DateTime? OverTimePeriodDateTime { get; set; }
        public int? OutingsPeriodId { get; set; }
        public DateTime? OutingsPeriodDateTime { get; set; }
        public int? DayOffTimePeriodId { get; set; }
        public DateTime? DayOffTimePeriodDateTime { get; set; }
        public string Comment { get; set; }

        /// <summary>Concurrency token; a save is checked against it and renews it.</summary>
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// Stores the given array as RowVersion; the reference is kept as given, not copied.
        /// </summary>
        public void SetRowVersion(byte[] stamp)
        {
            RowVersion = stamp;
        }
    }
}
