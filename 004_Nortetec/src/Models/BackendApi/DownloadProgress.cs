/*
 * Snapshot of a download: the items processed out of the overall count, the current status and a
 * date. All four are set by the constructor and can be changed afterwards.
 */
using Nortetec.Enums;
using System;

namespace Nortetec.Models.BackendApi
{
    public class DownloadProgress
    {
        // ATTRIBUTES
        public int processed { get; set; }
        public int overall { get; set; }
        public DownloadStatus status { get; set; }
        public DateTime lastDate { get; set; }

        // CONSTRUCTOR
        public DownloadProgress(int processed, int overall, DownloadStatus status, DateTime lastDate)
        {
            this.processed = processed;
            this.overall = overall;
            this.status = status;
            this.lastDate = lastDate;
        }
    }
}
