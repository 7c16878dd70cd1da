using System;
using System.Collections.Generic;

namespace DCPTemplateViewer
{
    /// <summary>
    /// The record(s) the viewer was opened for: the selected ids of a grid or the one record of a
    /// form, with their entity type code and name. Not the CRM SDK's EntityReference.
    /// </summary>
    public class EntityReference
    {
        List<String> ids;

        int typeCode;

        String typeName;

        public EntityReference(List<String> inIds, int inTypeCode, String inTypeName)
        {
            ids = inIds;
            typeCode = inTypeCode;
            typeName = inTypeName;
        }

        public String TypeName
        {
            get { return typeName; }
        }
    }
}
