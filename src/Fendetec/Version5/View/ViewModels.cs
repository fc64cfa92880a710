using System.Collections.Generic;

namespace Fendetec.Version5.View
{
    /// <summary>
    /// A column of a view, as the grid shows it; the grid also sends its columns back in this form
    /// (datatableParam.columns).
    /// </summary>
    public class ViewHeader
    {
        public string orderid { get; set; }
        public string data { get; set; }
        public string title { get; set; }
        public string type { get; set; }
        public string width { get; set; }
        public string order { get; set; }
        public bool orderable { get; set; }
        public VisibleSetting visibility { get; set; }
        public ViewOrder vieworder { get; set; }
        public ThumbDeatils thumbDetail { get; set; }
    }

    public class VisibleSetting
    {
        public bool gridVisibility { get; set; }
        public bool listVisibility { get; set; }
        public bool tileVisibility { get; set; }
    }

    public class ViewOrder
    {
        public int listOrder { get; set; }
        public int tileOrder { get; set; }
    }

    public class ThumbDeatils
    {
        public string thumbField { get; set; }
        public string defaultFormData { get; set; }
        public string defaultFormElement { get; set; }
        public string collectionAttributeId { get; set; }
        public int thumbOption { get; set; }
    }

    /// <summary>
    /// A grid's request for one page of a view: the view, its input values (viewCondition), the
    /// search values (searchCondition, keyed by parameter id), the sort and the DataTables paging.
    /// </summary>
    public class ViewRequest
    {
        public string viewId { get; set; }
        public List<KeyValuePair<string, string>> viewCondition { get; set; }
        public List<KeyValuePair<string, string>> searchCondition { get; set; }
        public ViewSort sortCondition { get; set; }
        public DatatableParam datatableParam { get; set; }

        public ViewRequest()
        {
            datatableParam = new DatatableParam();
        }
    }

    public class ViewSort
    {
        public string column { get; set; }
        public string dir { get; set; }
    }

    public class DatatableParam
    {
        public int draw { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public List<ViewHeader> columns { get; set; }

        public DatatableParam()
        {
            columns = new List<ViewHeader>();
        }
    }

    /// <summary>
    /// One page of a view in the form DataTables reads.
    /// </summary>
    public class ViewDataset
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public string viewId { get; set; }
        public List<object> data { get; set; }
    }

    public class BasicViewDetails
    {
        public string viewId { get; set; }
        public string viewName { get; set; }
        public string viewCount { get; set; }
    }

    public class Applications
    {
        public string applicationId { get; set; }
        public string applicationName { get; set; }
        public string tenantId { get; set; }
    }

    /// <summary>
    /// One step of a request's workflow history with the files recorded in it.
    /// </summary>
    public class WfHistoryData
    {
        public string activityName { get; set; }
        public string transitionName { get; set; }
        public string participantName { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public List<WfFileHistoy> fileList { get; set; }
    }

    public class WfFileHistoy
    {
        public string fileName { get; set; }
        public string fileVersionNo { get; set; }
        public string fileType { get; set; }
        public string actionName { get; set; }
        public string uploadedDate { get; set; }
        public string uploadedBy { get; set; }
    }
}
