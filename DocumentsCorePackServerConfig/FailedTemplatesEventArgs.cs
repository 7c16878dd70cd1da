/*
 * Event data that hands handlers a string-to-string dictionary of failed templates. It keeps the
 * dictionary it was given rather than copying it.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Microsoft.Xrm.Sdk;
using Telerik.WinControls;
using Telerik.WinControls.UI;

public class FailedTemplatesEventArgs : System.EventArgs
{
    private Dictionary<string, string> failedTemplates;

    public FailedTemplatesEventArgs(Dictionary<string, string> failedTemplates)
    {
        this.failedTemplates = failedTemplates;
    }

    public Dictionary<string, string> FailedTemplates
    {
        get { return failedTemplates; }
    }
}
