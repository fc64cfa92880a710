/*
 * Plain data holders for report results: axis series with an average, per-status package counts,
 * id/text items and column metadata, with ArtworkReject pairing an item list with one status
 * summary.
 */
namespace Fendetec.Version5.Reports
{
    public class ReportData
    {
        public string[] xAxis { get; set; }
        public int[] yAxis { get; set; }
        public int averageCount { get; set; }
    }

    public class StatusReportData
    {
        public string statusName { get; set; }
        public string statusId { get; set; }
        public int packageCount { get; set; }
        /// <summary>
        /// Stored as a whole number, so any fractional percentage is cut to an integer before it
        /// lands here.
        /// </summary>
        public int packagePercentage { get; set; }
    }

    public class DataItem
    {
        public string oid { get; set; }
        public string text { get; set; }
    }

    public class MetadataCollection
    {
        public string attributeId { get; set; }
        public string attributeName { get; set; }
        public string elementId { get; set; }
        public string columnName { get; set; }
        public string tableName { get; set; }
        public bool isRepeat { get; set; }
    }

    public class ArtworkReject
    {
        public System.Collections.Generic.List<DataItem> itemList;
        public StatusReportData reportDetails;

        /// <summary>
        /// Starts both fields as empty instances so callers can add items or set details without a
        /// null check, though the public fields can still be reassigned to null.
        /// </summary>
        public ArtworkReject()
        {
            itemList = new System.Collections.Generic.List<DataItem>();
            reportDetails = new StatusReportData();
        }
    }
}
