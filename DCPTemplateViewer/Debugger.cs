using System;
using System.Windows;
using System.Xml.Linq;

namespace DCPTemplateViewer
{
    /// <summary>
    /// Shows the viewer's errors to the user: exceptions caught in its classes, and error answers
    /// of the CRM data service that the host-page scripts pass back. Not BrimeZa's Debugger.
    /// </summary>
    public static class Debugger
    {
        private const String dataServicesMetadata = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        public static void ShowErrorMessage(Exception e, String className, String methodName)
        {
            MessageBox.Show(className + "." + methodName + ": " + e.Message);
        }

        /// <summary>
        /// Shows the message of an answer whose root is a data service "error"; any other answer,
        /// e.g. a result with no entries, shows nothing.
        /// </summary>
        public static void CheckXmlError(XDocument xd, String className, String methodName)
        {
            if (xd.Root != null && xd.Root.Name == XName.Get("error", dataServicesMetadata))
            {
                XElement message = xd.Root.Element(XName.Get("message", dataServicesMetadata));

                MessageBox.Show(className + "." + methodName + ": " + (message != null ? message.Value : xd.Root.Value));
            }
        }
    }
}
