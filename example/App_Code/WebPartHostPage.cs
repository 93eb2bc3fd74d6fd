// The host's part of the example: SharePoint would create the web part on the page, restore its
// stored properties and, in edit mode, show its tool pane. Here the query string plays the stored
// web part properties (postbacks keep it), and ToolPaneView=2 shows the tool pane.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Telerik.Sharepoint;

public class WebPartHostPage : Page
{
    private TelerikSPRadGridWebPart webPart;

    private IEnumerable<PropertyDescriptor> StoredProperties => TypeDescriptor.GetProperties(webPart).Cast<PropertyDescriptor>()
        .Where(p => p.Attributes[typeof(WebPartStorageAttribute)] != null);

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        webPart = new TelerikSPRadGridWebPart { ID = "GridWebPart" };
        foreach (PropertyDescriptor property in StoredProperties)
        {
            string value = Request.QueryString[property.Name];
            if (value != null)
            {
                property.SetValue(webPart, property.Converter.ConvertFromInvariantString(value));
            }
        }
        FindControl("WebPartZone").Controls.Add(webPart);
        if (Request.QueryString["ToolPaneView"] == "2")
        {
            ToolPane toolPane = new ToolPane { ID = "ToolPane", SelectedWebPart = webPart };
            FindControl("ToolPaneZone").Controls.Add(toolPane);
            // After an Apply, SharePoint saves the web part's properties and shows the page again.
            ((Button)toolPane.FindControl("ApplyButton")).Click += (sender, args) => Response.Redirect(Request.Path + "?ToolPaneView=2" + string.Concat(
                StoredProperties.Select(p => "&" + p.Name + "=" + HttpUtility.UrlEncode(p.Converter.ConvertToInvariantString(p.GetValue(webPart))))));
        }
    }
}
