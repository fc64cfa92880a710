/*
 * Plain data classes, mostly strings and lists, that describe applications, their views, view
 * parameters, selected form views and control and language lists. They carry no logic beyond
 * constructors. Most constructors set strings to empty and create empty lists, so callers can add
 * items without a null check. Nested classes tie child records to a parent's list: views to
 * applications, parameters to views.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using Newtonsoft.Json;

namespace Fendetec.Version5.ContentType
{
    /// <summary>
    /// No constructor here, so all four identifiers stay null until assigned.
    /// </summary>
    public class ParentElements
    {
        public string applicationId { get; set; }
        public string contentTypeId { get; set; }
        public string formVersionId { get; set; }
        public string formId { get; set; }
    }

    public class DatasetMasterDetails
    {
        /// <summary>
        /// Both lists start empty; each application's views are in its own viewList, while
        /// selectedItems holds picked views separately.
        /// </summary>
        public List<ApplicationViewList> applMasterList { get; set; }
        public List<FormViewDetails> selectedItems { get; set; }
        public DatasetMasterDetails()
        {
            applMasterList = new List<ApplicationViewList>();
            selectedItems = new List<FormViewDetails>();
        }
    }

    public class ApplicationViewList
    {
        public string appicationId { get; set; }
        public string applicationVersionId { get; set; }
        public string appicationName { get; set; }
        public List<ViewDetails> viewList { get; set; }
        public ApplicationViewList()
        {
            appicationId = string.Empty;
            appicationName = string.Empty;
            applicationVersionId = string.Empty;
            viewList = new List<ViewDetails>();
        }

        /// <summary>
        /// Nested, so code outside the class names it ApplicationViewList.ViewDetails.
        /// </summary>
        public class ViewDetails
        {
            public string viewId { get; set; }
            public string viewName { get; set; }
            public ViewDetails()
            {
                viewId = string.Empty;
                viewName = string.Empty;
            }
        }
    }

    public class ViewParamDetails
    {
        public string viewId { get; set; }
        public string viewName { get; set; }
        public List<ParamDetails> paramList { get; set; }
        public ViewParamDetails()
        {
            viewId = string.Empty;
            viewName = string.Empty;
            paramList = new List<ParamDetails>();
        }

        /// <summary>
        /// Nested, so code outside the class names it ViewParamDetails.ParamDetails.
        /// </summary>
        public class ParamDetails
        {
            public string paramId { get; set; }
            public string paramName { get; set; }
            public ParamDetails()
            {
                paramId = string.Empty;
                paramName = string.Empty;
            }
        }
    }


    public class DatasetDetails
    {
        public string applicationId { get; set; }
        /// <summary>
        /// Uses the same FormViewDetails type as DatasetMasterDetails.selectedItems, with a single
        /// applicationId in place of the application list.
        /// </summary>
        public List<FormViewDetails> selectedItems { get; set; }
        public DatasetDetails()
        {
            applicationId = string.Empty;
            selectedItems = new List<FormViewDetails>();
        }
    }

    public class FormViewDetails
    {
        public string viewId { get; set; }
        public string applicationVersionId { get; set; }
        public string applicationName { get; set; }
        public string viewName { get; set; }
        public int loadStatus { get; set; }
        /// <summary>
        /// applicationName is not set here, so it starts null while the other strings start empty;
        /// loadStatus starts at 0.
        /// </summary>
        public FormViewDetails()
        {
            viewId = string.Empty;
            viewName = string.Empty;
            applicationVersionId = string.Empty;
            loadStatus = 0;
        }
    }

    public class ControlMasterDetails
    {
        public List<ControlTypeDetails> controlList { get; set; }
        public List<Fendetec.Version5.User.LanguageDetail> langList { get; set; }
        public List<ViewParamDetails> viewParamList { get; set; }
        public ControlMasterDetails()
        {
            controlList = new List<ControlTypeDetails>();
            // User.LanguageDetail resolves to Fendetec.Version5.User.LanguageDetail because the
            // enclosing namespace is Fendetec.Version5.
            langList = new List<User.LanguageDetail>();
            viewParamList = new List<ViewParamDetails>();
        }
    }
}
