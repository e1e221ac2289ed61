using System;

namespace Welbeza
{
    /// <summary>
    /// The store of an object's XML field files, as XMLManager implements it (its "IXMLRepository Members" region).
    /// Each method returns null on success and the OMError otherwise.
    /// </summary>
    public interface IXMLRepository
    {
        OMError Save(string TypeName, ulong ObjectID, string FieldName, string FileData);
        OMError Load(string TypeName, ulong ObjectID, string FieldName, out string FileData);
        OMError DeleteXML(string TypeName, ulong ObjectID, string FieldName);
        OMError DeleteXML(string TypeName, string[] ArrObjectID, string FieldName);
        OMError DeleteXML(string TypeName, ulong ObjectID);
        OMError DeleteXML(string TypeName);
        OMError CopyXSD(string TypeName, string FieldName, string SourceXSDPath);
        OMError RetrieveXSDPath(string TypeName, string FieldName, out string XSDFilePath);
        OMError DeleteXSD(string TypeName, string FieldName);
        OMError DeleteXSD(string TypeName, string[] ArrFieldName);
    }
}
