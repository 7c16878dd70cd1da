/*
 * Works out which entity records, organization, server address and user language the viewer uses.
 * The entity and language go into static fields; the rest go into instance properties.
 * Constructing an instance runs BuildConnection at once. On a localhost Silverlight host it fills
 * in fixed development values. Otherwise it reads parameters from the page URL fragment through
 * GetUrlParameter and calls JavaScript functions on the hosting page, and the isGrid parameter
 * decides whether record ids come from the URL or from page functions. Any exception goes to
 * Debugger.ShowErrorMessage, and properties not yet assigned keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;

namespace DCPTemplateViewer
{
    public class Connection
    {
        /// <summary>
        /// Static, so every instance and other classes such as SettingsEntity read the same value;
        /// each BuildConnection run overwrites it.
        /// </summary>
        public static EntityReference CurrentEntity;
        /// <summary>
        /// SettingsEntity compares this with "1033" to decide whether translations are loaded at
        /// all.
        /// </summary>
        public static String CurrentUserLanguageId;

        public Connection()
        {
            BuildConnection();
        }

        String orgName;

        public String OrgName
        {
            get { return orgName; }
            private set { orgName = value; }
        }

        String serverUrl;

        public String ServerUrl
        {
            get { return serverUrl; }
            private set { serverUrl = value; }
        }

        bool isDev;

        public bool IsDev
        {
            get { return isDev; }
            private set { isDev = value; }
        }

        public bool Debug
        {
            get { return debug; }
            private set { debug = value; }
        }
        bool debug;

        bool onServer;

        /// <summary>
        /// Set to true only in the non-localhost branch of BuildConnection; unlike most properties
        /// here its setter is public.
        /// </summary>
        public bool OnServer
        {
            get { return onServer; }
            set { onServer = value; }
        }
        bool isOnGrid;

        public bool IsOnGrid
        {
            get { return isOnGrid; }
            set { isOnGrid = value; }
        }

        public struct EntityCode
        {
            public int typeCode;
            public String typeName;
        }

        //For Debugging Settings

        void BuildConnection()
        {
            try
            {
                // The host of the XAP source URI is lowercased, so any casing of localhost selects
                // the development values.
                if (Application.Current.Host.Source.Host.ToLower() == "localhost")
                {
                    List<String> idList = new List<string>();
                    idList.Add("1053914B-5672-41FD-8D3F-C9CE67358F99");
                    idList.Add("2053914B-5672-41FD-8D3F-C9CE67358F99");
                    idList.Add("3053914B-5672-41FD-8D3F-C9CE67358F99");
                    idList.Add("4053914B-5672-41FD-8D3F-C9CE67358F99");

                    int typeCode = 1;
                    string typeName = "account";

                    CurrentEntity = new EntityReference(idList, typeCode, typeName);
                    CurrentUserLanguageId = "1033";

                    OrgName = "sampleorg";
                    ServerUrl = "http://crmserver.example:5555/exampleorg";

                    IsDev = true;
                    Debug = true;
                    IsOnGrid = false;
                }
                else
                {
                    OnServer = true;

                    string url = HtmlPage.Document.DocumentUri.ToString();

                    // If parsing fails, GetUrlParameter returns null, and the next TryGetValue
                    // then throws, which ends in the catch below.
                    IDictionary<string, string> urlParameterDic = GetUrlParameter(url);

                    string idVal = null;
                    // Only the presence of the key matters: any value, even an empty one, turns
                    // debugging on.
                    urlParameterDic.TryGetValue("debug", out idVal);

                    if (idVal != null)
                        Debug = true;
                    else
                        Debug = false;

                    idVal = null;
                    // isGrid is mandatory. Convert.ToBoolean accepts "true" or "false" in any
                    // casing and throws a FormatException on other text, which also ends in the
                    // catch.
                    urlParameterDic.TryGetValue("isGrid", out idVal);
                    if (idVal != null)
                        IsOnGrid = Convert.ToBoolean(idVal);
                    else
                        throw new Exception("isGird-Paramter fehlt in Url");

                    // The global context is fetched before the branch and used afterwards for the
                    // organization name and user language.
                    ScriptObject gc = (ScriptObject)HtmlPage.Window.Invoke("GetGlobalContext");

                    if (IsOnGrid) //Entitylist
                    {
                        // Ids are read as id0 up to id(anzahl-1); when anzahl is absent the loop
                        // runs zero times and the entity gets an empty id list. A missing index is
                        // skipped rather than ending the loop, so anzahl=3 with only id0 and id2
                        // yields two ids.
                        int anzahl = 0;
                        idVal = null;
                        urlParameterDic.TryGetValue("anzahl", out idVal);
                        if (idVal != null)
                            anzahl = Convert.ToInt32(idVal);

                        List<String> idList = new List<string>();

                        for (int i = 0; i < anzahl; i++)
                        {
                            idVal = null;
                            urlParameterDic.TryGetValue("id" + i, out idVal);
                            if (idVal != null)
                                idList.Add(idVal);
                        }

                        // typeName and typeCode fall back to an empty string and 0 when their
                        // parameters are missing.
                        String typeName = String.Empty;
                        idVal = null;
                        urlParameterDic.TryGetValue("typeName", out idVal);
                        if (idVal != null)
                            typeName = idVal;

                        int typeCode = 0;
                        idVal = null;
                        urlParameterDic.TryGetValue("typeCode", out idVal);
                        if (idVal != null)
                            typeCode = Convert.ToInt32(idVal);

                        CurrentEntity = new EntityReference(idList, typeCode, typeName);
                    }
                    else //Entityform
                    {
                        // On a form, the single record id, type code and type name come from page
                        // functions, giving a one-element id list.
                        String recordId = (String)HtmlPage.Window.Invoke("getRecordId");
                        int typeCode = Convert.ToInt32(HtmlPage.Window.Invoke("getEntityTypeCode"));
                        String typeName = (String)HtmlPage.Window.Invoke("getEntityTypeName");

                        CurrentEntity = new EntityReference( new List<String>() { recordId }, 
                                                                typeCode, typeName);
                    }

                    String errorString = String.Empty;

                    OrgName = (String)gc.Invoke("getOrgUniqueName");
                    CurrentUserLanguageId = Convert.ToString(gc.Invoke("getUserLcid"));
                    // The base address is built from the XAP source as scheme, "://" and host.
                    // Uri.Port reports the scheme default (80 for http) when no port is written,
                    // so the port is normally appended.
                    ServerUrl = Application.Current.Host.Source.Scheme + "://" + Application.Current.Host.Source.Host;

                    if (Application.Current.Host.Source.Port != 0)
                        ServerUrl += (":" + Application.Current.Host.Source.Port);

                    // The organization name is appended only when it appears as a whole path
                    // segment between slashes in the source URI, so a host-only deployment gets no
                    // organization suffix.
                    if (Application.Current.Host.Source.AbsoluteUri.ToString().IndexOf("/" + OrgName + "/") >= 0)
                        ServerUrl += ("/" + OrgName);

                    errorString += "ServerUrl: " + ServerUrl;
                    errorString += System.Environment.NewLine;

                    errorString += "Orgname: " + OrgName;
                    errorString += System.Environment.NewLine;

                    errorString += "EntityType: " + CurrentEntity.TypeName;
                }
            }
            catch (Exception e)
            {
                // A failure anywhere above stops the remaining assignments, leaving null strings
                // and false flags for whatever was not yet set.
                Debugger.ShowErrorMessage(e, "Connection", "BuildConnection");
            }
        }

        /// <summary>
        /// Parses everything after the first '#' as key=value pairs that are themselves separated
        /// by '#' rather than '&amp;'. For example, "...#isGrid=false#debug=1" gives isGrid→"false"
        /// and debug→"1". Without a '#' the result is empty, and values are not URL-decoded.
        /// </summary>
        IDictionary<string, string> GetUrlParameter(string uri)
        {
            try
            {
                IDictionary<string, string> parameterDic = new Dictionary<string, string>();
                int i = uri.IndexOf("#");

                if (i >= 0)
                {
                    uri = uri.Substring(i + 1);
                    int q = 0;

                    while (true)
                    {
                        String key = String.Empty;
                        String value = String.Empty;

                        // Each pass takes the text up to the next '=' as the key; the value runs
                        // to the next '#', or to the end for the last pair, which ends the loop.
                        int j = uri.IndexOf("=");

                        key = uri.Substring(0, j);
                        uri = uri.Substring(j + 1);

                        int k = uri.IndexOf("#");
                        if (k >= 0)
                        {
                            value = uri.Substring(0, k);
                            uri = uri.Substring(k + 1);
                            // Dictionary.Add throws on a repeated key, so a duplicate parameter
                            // leads to the catch and a null result.
                            parameterDic.Add(key, value);
                        }
                        else
                        {
                            value = uri;
                            parameterDic.Add(key, value);
                            break;
                        }
                        q++;
                    }
                }
                return parameterDic;
            }
            catch (Exception e)
            {
                Debugger.ShowErrorMessage(e, "Connection", "GetUrlParameter");
                return null;
            }
        }
    }
}
