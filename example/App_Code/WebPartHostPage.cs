// The host's part of the example: SharePoint would create the web part on the page, restore its
// stored properties and, in edit mode, show its tool pane. Here the query string plays the stored
// web part properties (postbacks keep it), and ToolPaneView=2 shows the tool pane.
using System;
using System.ComponentModel;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages;
using Telerik.Sharepoint;

public class WebPartHostPage : Page
{
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        TelerikSPRadGridWebPart webPart = new TelerikSPRadGridWebPart { ID = "GridWebPart" };
        foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(webPart))
        {
            string value = Request.QueryString[property.Name];
            if (value != null && property.Attributes[typeof(WebPartStorageAttribute)] != null)
            {
                property.SetValue(webPart, property.Converter.ConvertFromInvariantString(value));
            }
        }
        FindControl("WebPartZone").Controls.Add(webPart);
        if (Request.QueryString["ToolPaneView"] == "2")
        {
            FindControl("ToolPaneZone").Controls.Add(new ToolPane { ID = "ToolPane", SelectedWebPart = webPart });
        }
    }
}
