/*
 * Declares the internal enums and the public interface shared by the grid web part code, plus the
 * SkinType enum whose member names the web part turns into skin strings. The interface describes a
 * component that reads an XML view schema into grid group-by, sort and aggregate settings. It also
 * exposes the resulting collections, whether groups start expanded, and an item count.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages ;
using Telerik.Web.UI;
using System.IO;
using System.Data.SqlClient;
using System.Xml;
using System.Security.Cryptography;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.Caching;

namespace Telerik.Sharepoint
{
    internal enum UrlType
    {
        NewForm,
        EditForm,
        ComputedField,
        UserDispForm
    }

    /*
	 * See http://msdn2.microsoft.com/en-us/library/aa979575.aspx for the schema
	 * of the SPField Type attribute.
	 */
    internal enum FieldType
    {
        /// <summary>
        /// Invalid is the first member, so it has the value zero and is what an unassigned
        /// FieldType holds.
        /// </summary>
        Invalid,
        Integer,
        Text,
        Note,
        DateTime,
        Counter,
        Choice,
        Lookup,
        Boolean,
        Number,
        Currency,
        URL,
        Computed,
        Threading,
        Guid,
        MultiChoice,
        GridChoice,
        Calculated,
        File,
        Attachments,
        User,
        Recurrence,
        CrossProjectLink,
        ModStat,
        Error,
        ContentTypeId,
        PageSeparator,
        ThreadIndex,
        WorkflowStatus,
        AllDayEvent,
        WorkflowEventType,
        MaxItems,
    }

#pragma warning disable 1591

    /// <summary>
    /// Defines the GridView for rendering different aggregate fields
    /// </summary>
    public interface IGridSPViewParser
    {
        GridGroupByExpressionCollection ExtractGroupByExpressions(XmlDocument viewSchema);
        GridSortExpressionCollection ExtractSortExpressions(XmlDocument viewSchema);
        Dictionary<string, GridAggregateFunction> ExtractAggregateInfo(XmlDocument viewSchema);

        GridGroupByExpressionCollection GroupByExpressions { get; set;}
        GridSortExpressionCollection SortExpressions { get; set;}

        bool GroupsDefaultExpanded { get;}
        int ItemsCount { get; }
    }
#pragma warning restore 1591


    /// <summary>
    /// The web part passes Skin through Enum.GetName, so renaming or reordering names here changes
    /// the skin string handed to the grid and loading panel.
    /// </summary>
    public enum SkinType
    {
        Simple,
        Default,
        Forest,
        Hay,
        Windows7,
        Telerik,
        Sitefinity,
        Web20,
        Outlook,
        Office2007,
        Vista,
        WebBlue,
        Sunset,
        Black
    }
}
