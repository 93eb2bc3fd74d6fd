using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Telerik.Web.UI;
using System.Linq;

namespace Telerik.Sharepoint
{
    /// <summary>
    /// Contains Helper Methods that provide information and manipulate the SPList
    /// </summary>
    public static class SPListHelperMethods
    {                
        /// <summary>
        /// Checks if the field is a computed one that contains LinkTitleNoMenu, respectively title link fields.
        /// In this case, if the field contains any of the above foreign fields, the SPField holds a link to the item.
        /// </summary>
        /// <returns>True if Field is computed and contains LinkTitleNoMenu/_EditMenuTableEnd/_EditMenuTableStart, false otherwise</returns>
        public static bool ContainsLinkReferences(SPField field)
        {
            int referencesCount = 0;
            // A computed field counts as a link only when it refers to LinkTitleNoMenu or the edit
            // menu markers.
            if (field is SPFieldComputed && field.FieldReferences != null)
            {
                referencesCount =
                    field.FieldReferences.Count(
                        r => r == "LinkTitleNoMenu" || r == "_EditMenuTableStart" || r == "_EditMenuTableEnd");
            }

            return referencesCount > 0;
        }

        /// <summary>
        /// Converts SPFieldTypes to Microsoft.NET Data Types
        /// </summary>
        /// <param name="spFieldType">SPField.Type</param>
        /// <returns>Corresponding .Net type for the SharePoint SPFieldType</returns>
        public static Type MapSPFieldTypeToDotNetType(SPFieldType spFieldType)
        {
            Type typeOfReturn;
            switch (spFieldType)
            {
                // Flag-like field types are mapped to Boolean; any type not listed here falls back
                // to string.
                case SPFieldType.Boolean:
                case SPFieldType.Attachments:
                case SPFieldType.Recurrence:
                case SPFieldType.CrossProjectLink:
                case SPFieldType.AllDayEvent:
                    typeOfReturn = typeof(Boolean);
                    break;
                case SPFieldType.Number:
                case SPFieldType.Currency:
                    typeOfReturn = typeof(Double);
                    break;
                case SPFieldType.Integer:
                case SPFieldType.Counter:
                case SPFieldType.ModStat:
                case SPFieldType.WorkflowStatus:
                case SPFieldType.Geolocation:
                    typeOfReturn = typeof(Int32);
                    break;
                case SPFieldType.Guid:
                    typeOfReturn = typeof(Guid);
                    break;
                case SPFieldType.DateTime:
                    typeOfReturn = typeof(DateTime);
                    break;
                default:
                    typeOfReturn = typeof(string);
                    break;
            }
            return typeOfReturn;
        }

        /// <summary>
        /// Gets the SPList by given WebpartPageUrl
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>The SPList from the Page the Grid is located on</returns>
        public static SPList GetListFromWebPartUrl(HttpContext context)
        {
            SPList list = null;
            // Any failure to resolve the list from the page URL yields null, since this page does
            // not have to be a list page.
            try
            {
                list = SPControl.GetContextWeb(context).GetListFromWebPartPageUrl(HttpContext.Current.Request.Url.AbsoluteUri);
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Gets the SPView for the SPList by Default if the SPList is in the current Page context.
        /// </summary>
        /// <param name="list">The SPList that the SPView will be taken from.</param>
        /// <param name="context">Context</param>
        /// <returns>The default view of the SPList or null.</returns>
        public static SPView GetSPViewForCurrentPageList(SPList list, HttpContext context)
        {
            SPView result = null;
            if (list != null)
            {
                SPList l = SPListHelperMethods.GetListFromWebPartUrl(context);
                if (l != null)
                {
                    // The view from the context is used only when the page belongs to this same
                    // list; otherwise the caller falls back to the default view.
                    result = l.ID == list.ID ? SPContext.Current.ViewContext.View : null;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the SPView for the SPList by Default
        /// </summary>
        /// <param name="list">The SPList that the SPView will be taken from.</param>
        /// <param name="context">Context</param>
        /// <returns>The default view of the SPList</returns>
        public static SPView GetSPViewForList(SPList list, HttpContext context)
        {
            SPView result = null;
            if (list != null)
            {
                result = SPListHelperMethods.GetSPViewForCurrentPageList(list, context);
                if (result == null) // The SPList is not the default page SPList
                {
                    // Get the default SPView
                    if (list.DefaultView != null)
                    {
                        result = list.DefaultView;
                    }
                    else
                    {
                        // When no default view exists, the first view is used; a list with no
                        // views returns null.
                        if (list.Views.Count > 0)
                        {
                            result = list.Views[0];
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the SPFieldUser.GetFieldValue(string) method to get user information from the current SPListItems fieldValue.
        /// </summary>
        /// <param name="fieldValue">The field value.</param>
        /// <param name="field">The field holding the SPUser.</param>
        public static string GetUserInfo(string fieldValue, SPField field)
        {
            string inf = string.Empty;

            SPFieldUser currUserField = field as SPFieldUser;
            if (currUserField != null)
            {
                SPFieldUserValue currUserFieldValue = currUserField.GetFieldValue(fieldValue) as SPFieldUserValue;
                if (currUserFieldValue != null)
                {
                    inf = currUserFieldValue.LookupValue;
                }
            }

            return inf;
        }

        /// <summary>
        /// Determines whether the specified SPField should be displayed or not.
        /// </summary>
        /// <param name="field">The SPField.</param>
        /// <returns>
        /// 	<c>true</c> if the specified SPField should be displayed; otherwise, <c>false</c>.
        /// </returns>
        public static bool ShouldDisplayField(SPField field)
        {
            bool display = true;
            // Hidden fields are never shown. A computed field is shown only when it links to the
            // item and its first referenced field can be resolved and is not hidden.
            if (field == null || field.Hidden)
            {
            	display = false;
            }
            else if (field is SPFieldComputed) // Special Case is _EditMenuTableStart
            {
                if (!SPListHelperMethods.ContainsLinkReferences(field))
                {
                    display = false;
                }
                else
                {
                    display = SPListHelperMethods.ShouldDisplayReferredField(field);
                }
            }

            return display;
        }

        /// <summary>
        /// Determines whether the specified reference SPField should be displayed or not.
        /// </summary>
        /// <param name="field">SPField.</param>
        /// <returns>
        /// 	<c>true</c> if the specified SPField should be displayed; otherwise, <c>false</c>.
        /// </returns>
        private static bool ShouldDisplayReferredField(SPField field)
        {
            // The lookup throws when the reference is missing or the list is not available, and in
            // that case the field is hidden.
            try
            {
                //Try to get the reference field:
                SPField referenceField = field.ParentList.Fields.GetFieldByInternalName(field.FieldReferences[0]);
                if (referenceField == null || referenceField.Hidden)
                {
                    return false;
                }
            }
            catch
            {
                //If reference field was not found => don't display field:
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the SPDataSourceViewResultItem value. If the field internalname is a SPFieldUser,
        /// the user info will be parsed by the method.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="resultItem">The result item.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>The value of the field</returns>
        public static object GetSPDataSourceViewResultItemValue<T>(T resultItem, string fieldName)
        {
            object result = null;
			SPDataSourceViewResultItem concreteResultItem = resultItem as SPDataSourceViewResultItem;
			if (concreteResultItem != null)
            {
                result = GetRowSPFieldValue(concreteResultItem, fieldName);
                SPField field = concreteResultItem.ResultItem.Fields.GetFieldByInternalName(fieldName);
                // The raw user value is turned into the user's display name through LookupValue; a
                // value that does not parse gives an empty string.
                if (field is SPFieldUser && result != null)
                {
                    result = GetUserInfo(result.ToString(), field);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the value of the current row for the SPField with the specified field name.
        /// </summary>
        /// <param name="item">The SPDataSourceViewResultItem.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>The specified SPField value</returns>
        public static object GetRowSPFieldValue(SPDataSourceViewResultItem item, string fieldName)
        {
            object result = null;
			if (item != null)
            {
                SPField field = item.ResultItem.Fields.GetFieldByInternalName(fieldName);
                if (field != null)
                {
                    // A calculated field is read through SPFieldCalculatedValue; reading it
                    // through the indexer would not return the calculated result.
                    if (field is SPFieldCalculated) //The calculated field value is not calculated without this.
                    {
                        SPFieldCalculatedValue fcv = new SPFieldCalculatedValue(field, item.ResultItem);
                        result = fcv.GetValue();
                    }
                    else
                    {
                        // The item is indexed by the field's Title, not its internal name, so the
                        // value is found through the display name.
                        result = item.ResultItem[field.Title];
                    }
                }
            }
            return result;
        }
    }
}
