/*
 * Counts activity records related to one CRM record for three navigation entries, each read from
 * the per-request NavigationItemsXml. For each entry present, AddEntity runs every matching child
 * fetch with objId in place of [GUID] and appends the trimmed answers to a builder inherited from
 * EntityDecorator. FillList then parses that text into an id list, repeated ids are dropped, and
 * the list's count is written into the shared EntityAssociaterList. The active list is built first
 * because the history section removes active ids before counting. NavigationItemsXml must be set
 * for the request before AddEntity runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace DocumentsCorePackServer.LineItemCount
{
    public class ActivityEntityDecorator : EntityDecorator
    {
        /// <summary>
        /// Input of CheckCompare: each de-duplication loop sets it to the id being counted just
        /// before calling FindAll, so this field and the predicate must be used together and in
        /// that order.
        /// </summary>
        private string comparisonGUID = string.Empty;
        /// <summary>
        /// The base constructor keeps the wrapped associator and takes over its
        /// EntityAssociaterList, the dictionary this class writes its counts into.
        /// </summary>
        public ActivityEntityDecorator(EntityAssociator decoratedAssociater)
            : base(decoratedAssociater)
        {
        }

        /// <summary>
        /// type selects which child fetches run, and objId replaces [GUID] in each. Counts go to
        /// the entry named after xmlNodeParent, or to navActivities when xmlNodeParent is null;
        /// that entry must already exist in EntityAssociaterList, or the lookup throws and the
        /// outer catch ends the call.
        /// </summary>
        public override void AddEntity(string name, string fetchXML, string objId, string type, XmlNode xmlNodeParent)
        {
            // One catch covers all three sections, so an exception in an earlier section, such as
            // malformed fetch text or a missing dictionary key, skips every later section while
            // counts already written stay.
            try
            {
                // prepare tools for parsing
                XmlDocument xmlFetch = new XmlDocument();
                List<string> guids = new List<string>();

                // activity handled in totally different way
                XmlNode xmlNodeParentActivity = AbstractEntityAssociater.NavigationItemsXml.SelectSingleNode("/navItems/navActivities");
                int i = 0;
                // An empty array means no type filter; a child with a type attribute sets it, and
                // it is reset after each child.
                string[] arrTypes = new string[] { };
                //////////////////////////
                // 1. handle active activities here
                if (xmlNodeParentActivity != null)
                {
                    string resultActive = String.Empty;
                    // for each inner child fetch xml will be asked against crm
                    foreach (XmlNode xmlNodeActivity in xmlNodeParentActivity)
                    {
                        // Only a child named inner that carries a type attribute gets a filter;
                        // the value is split on semicolons, so type="account;contact" lets the
                        // fetch run for either type.
                        if (xmlNodeActivity.Name == "inner" && xmlNodeActivity.Attributes["type"] != null)
                        {
                            arrTypes = xmlNodeActivity.Attributes["type"].Value.Split(';');
                        }
                        // Runs the child's fetch when type is in the filter or when the child has
                        // no filter at all. An empty type attribute splits into one empty string,
                        // so that child then runs only when type is also empty.
                        if (Array.IndexOf(arrTypes, type) > -1 || arrTypes.Length < 1)
                        {
                            // load from config
                            string strXmlNodeActivity = xmlNodeActivity.FirstChild.InnerText;
                            // The child's first node holds the fetch as text; the same XmlDocument
                            // is reloaded for each child and throws on malformed text.
                            xmlFetch.LoadXml(strXmlNodeActivity);

                            // now ask crm for the result
                            resultActive = Controller.Instance.ManagedConnection.CrmCommunicator.Fetch(xmlFetch.InnerXml.Replace("[GUID]", objId));

                            // if result is valid
                            if (!string.IsNullOrEmpty(resultActive))
                            {
                                // clean the non needed stuff from xml for able to handle it easier
                                if (resultActive != "<resultset morerecords=\"0\" />")
                                {
                                    // Keeps everything from the first '>' on and puts a bare
                                    // <resultset in front, so a root tag with attributes is
                                    // normalized: <resultset morerecords="1"><result>… becomes
                                    // <resultset><result>…, the exact tag FillList strips when
                                    // merging answers. The empty answer compared just above is
                                    // skipped.
                                    resultActive = "<resultset" + resultActive.Remove(0, resultActive.IndexOf(">"));

                                    // in here the parsing process takes place, each result will be
                                    // added to the respective global List

                                    try
                                    {
                                        // Only appends the text; parsing waits until every child
                                        // has run, so FillList can merge all answers at once. An
                                        // exception here is dropped and the next child still runs.
                                        AddToActivityList(resultActive);
                                    }
                                    catch { }
                                }
                                // Logs the fetch with the id filled in and its trimmed answer;
                                // nothing is logged when the answer is empty.
                                if (Controller.Debug)
                                {
                                    StringBuilder msg = new StringBuilder();
                                    msg.Append("fetch-xml: ");
                                    msg.Append(xmlFetch.InnerXml.Replace("[GUID]", objId));
                                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                                    msg = new StringBuilder();
                                    msg.Append("fetch-xml-result: ");
                                    msg.Append(resultActive);
                                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                                }
                            }
                        }
                        i++;
                        // Reset so a filter read from this child does not carry over to the next
                        // one, which may have no type attribute.
                        arrTypes = new string[] { };
                    }

                    // Parses everything gathered in SbActiveGUIDs into ActiveGUIDs. Both are
                    // fields of this instance, so they also keep whatever earlier calls on the
                    // same object added.
                    FillList(this.ActiveGUIDs, this.SbActiveGUIDs.ToString());

                    #region dup code
                    // Every id that occurs more than once is removed until one copy is left.
                    // Example: a, a, a, b becomes a, b.
                    List<string> removers = new List<string>();
                    foreach (string guid in this.ActiveGUIDs)
                    {
                        // Sets the id that CheckCompare matches before FindAll counts its copies.
                        this.comparisonGUID = guid;
                        // removers gets each repeated id once; the list being scanned is not
                        // changed inside this loop, because foreach would throw if it were.
                        if (this.ActiveGUIDs.FindAll(this.CheckCompare).Count > 1 &&
                            !removers.Contains(guid))
                        {
                            removers.Add(guid);
                        }
                    }
                    foreach (string remover in removers)
                    {
                        // List.Remove deletes the first copy each time, so the copy that survives
                        // is the last one.
                        while (this.ActiveGUIDs.IndexOf(remover) != this.ActiveGUIDs.LastIndexOf(remover))
                        {
                            this.ActiveGUIDs.Remove(remover);
                        }
                    }
                    //////////////////////////
                    //ActivityEntityDecorator
                    if (xmlNodeParent != null)
                    {
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].AddEntity("innerActive0", 0);
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].Entities["innerActive0"] = this.ActiveGUIDs.Count;

                    }
                    else
                    {
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList["navActivities"].AddEntity("innerActive0", 0);
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList["navActivities"].Entities["innerActive0"] = this.ActiveGUIDs.Count;
                    }
                    #endregion
                }

                //////////////////////////
                // 2. handle activity history
                xmlNodeParentActivity = AbstractEntityAssociater.NavigationItemsXml.SelectSingleNode("/navItems/navActivityHistory");
                // Reused in this section to count the distinct active ids removed from history.
                i = 0;
                // Cleared so no filter from the first section applies to the first history child.
                arrTypes = new string[] { };
                if (xmlNodeParentActivity != null)
                {
                    string resultHistory = String.Empty;
                    // for each inner child fetch xml will be asked against crm
                    foreach (XmlNode xmlNodeActivity in xmlNodeParentActivity)
                    {
                        if (xmlNodeActivity.Name == "inner" && xmlNodeActivity.Attributes["type"] != null)
                        {
                            arrTypes = xmlNodeActivity.Attributes["type"].Value.Split(';');
                        }
                        if (Array.IndexOf(arrTypes, type) > -1 || arrTypes.Length < 1)
                        {
                            // load from config
                            string strXmlNodeActivity = xmlNodeActivity.FirstChild.InnerText;
                            xmlFetch.LoadXml(strXmlNodeActivity);

                            // now ask crm for the result
                            resultHistory = Controller.Instance.ManagedConnection.CrmCommunicator.Fetch(xmlFetch.InnerXml.Replace("[GUID]", objId));

                            // if result is valid
                            if (!string.IsNullOrEmpty(resultHistory))
                            {
                                // clean the non needed stuff from xml for able to handle it easier
                                if (resultHistory != "<resultset morerecords=\"0\" />")
                                {
                                    resultHistory = "<resultset" + resultHistory.Remove(0, resultHistory.IndexOf(">"));

                                    // in here the parsing process takes place, each result will be
                                    // added to the respective global List

                                    try
                                    {
                                        // History answers go to their own builder, so active and
                                        // history results never mix before FillList.
                                        AddToHistoryList(resultHistory);
                                    }
                                    catch { }
                                }
                                if (Controller.Debug)
                                {
                                    StringBuilder msg = new StringBuilder();
                                    msg.Append("fetch-xml: ");
                                    msg.Append(xmlFetch.InnerXml.Replace("[GUID]", objId));
                                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                                    msg = new StringBuilder();
                                    msg.Append("fetch-xml-result: ");
                                    msg.Append(resultHistory);
                                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                                }
                            }
                        }
                        i++;
                        arrTypes = new string[] { };
                    }

                    // filling the history list
                    FillList(this.HistoryGUIDs, this.SbHistoryGUIDs.ToString());

                    // removing the guids that are in the active process list
                    i = 0;
                    // Removes each active id from the history list, every copy; i counts the ids
                    // removed.
                    foreach (string guid in this.ActiveGUIDs)
                    {
                        // ActiveGUIDs comes from the first section; when navActivities is absent
                        // it holds only what earlier calls on this object left. Example: history
                        // x, x, y with active x makes RemoveAll return 2, so x adds one to i and y
                        // stays.
                        if (this.HistoryGUIDs.RemoveAll(g => g == guid) > 0)
                        {
                            i++;
                        }
                    }
                    
                    #region dup code
                    //////////////////////////
                    //ActivityEntityDecorator
                    if (xmlNodeParent != null)
                    {

                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].AddEntity("innerActiveHistory0", 0);
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].Entities["innerActiveHistory0"]
                            =
                            ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].Entities["innerActiveHistory0"] + i;

                    }
                    else
                    {
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList["navActivities"].AddEntity("innerActiveHistory0", 0);
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList["navActivities"].Entities["innerActiveHistory0"]
                            =
                            ((EntityAssociator)decoratedAssociator).EntityAssociaterList["navActivities"].Entities["innerActiveHistory0"] + i;
                    }

                    // remove more than once existing guids from same list
                    List<string> removers = new List<string>();
                    // Same de-duplication as for the active list, run after the active ids are
                    // gone.
                    foreach (string guid in this.HistoryGUIDs)
                    {
                        this.comparisonGUID = guid;
                        if (this.HistoryGUIDs.FindAll(this.CheckCompare).Count > 1 &&
                            !removers.Contains(guid))
                        {
                            removers.Add(guid);
                        }
                    }
                    foreach (string remover in removers)
                    {
                        while (this.HistoryGUIDs.IndexOf(remover) != this.HistoryGUIDs.LastIndexOf(remover))
                        {
                            this.HistoryGUIDs.Remove(remover);
                        }
                    }

                    // The count written last wins and replaces the sum built with i above.
                    // Example: history a, b, b, c with active c leaves a, b, b, then a, b, so
                    // innerActiveHistory0 becomes 2.
                    if (xmlNodeParent != null)
                    {
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].Entities["innerActiveHistory0"] = this.HistoryGUIDs.Count;
                    }
                    else
                    {
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList["navActivities"].Entities["innerActiveHistory0"] = this.HistoryGUIDs.Count;
                    }
                    #endregion
                }


                //////////////////////////
                // 3. handle preview for activity email alvoria_emailsignaturelink
                xmlNodeParentActivity = AbstractEntityAssociater.NavigationItemsXml.SelectSingleNode("/navItems/alvoria_emailsignaturelink");
                i = 0;
                // Cleared so no filter from the history section applies to the first email preview
                // child.
                arrTypes = new string[] { };
                if (xmlNodeParentActivity != null)
                {
                    // The email preview answers reuse this local name but go to SbHistoryGUIDsEM.
                    string resultHistory = String.Empty;
                    // for each inner child fetch xml will be asked against crm
                    foreach (XmlNode xmlNodeActivity in xmlNodeParentActivity)
                    {
                        if (xmlNodeActivity.Name == "inner" && xmlNodeActivity.Attributes["type"] != null)
                        {
                            arrTypes = xmlNodeActivity.Attributes["type"].Value.Split(';');
                        }
                        if (Array.IndexOf(arrTypes, type) > -1 || arrTypes.Length < 1)
                        {
                            // load from config
                            string strXmlNodeActivity = xmlNodeActivity.FirstChild.InnerText;
                            xmlFetch.LoadXml(strXmlNodeActivity);

                            // now ask crm for the result
                            resultHistory = Controller.Instance.ManagedConnection.CrmCommunicator.Fetch(xmlFetch.InnerXml.Replace("[GUID]", objId));

                            // if result is valid
                            if (!string.IsNullOrEmpty(resultHistory))
                            {
                                // clean the non needed stuff from xml for able to handle it easier
                                if (resultHistory != "<resultset morerecords=\"0\" />")
                                {
                                    resultHistory = "<resultset" + resultHistory.Remove(0, resultHistory.IndexOf(">"));

                                    // in here the parsing process takes place, each result will be
                                    // added to the respective global List

                                    try
                                    {
                                        AddToHistoryEMList(resultHistory);
                                    }
                                    catch { }
                                }
                                if (Controller.Debug)
                                {
                                    StringBuilder msg = new StringBuilder();
                                    msg.Append("fetch-xml: ");
                                    msg.Append(xmlFetch.InnerXml.Replace("[GUID]", objId));
                                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                                    msg = new StringBuilder();
                                    msg.Append("fetch-xml-result: ");
                                    msg.Append(resultHistory);
                                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(msg.ToString());
                                }
                            }
                        }
                        i++;
                        arrTypes = new string[] { };
                    }

                    // filling the history list
                    FillList(this.HistoryGUIDsEM, this.SbHistoryGUIDsEM.ToString());

                    #region dup code
                    //////////////////////////
                    //ActivityEntityDecorator
                    // remove more than once existing guids from same list
                    List<string> removers = new List<string>();
                    // The email preview list is de-duplicated, but unlike the history list it
                    // keeps ids that are also active.
                    foreach (string guid in this.HistoryGUIDsEM)
                    {
                        this.comparisonGUID = guid;
                        if (this.HistoryGUIDsEM.FindAll(this.CheckCompare).Count > 1 &&
                            !removers.Contains(guid))
                        {
                            removers.Add(guid);
                        }
                    }
                    foreach (string remover in removers)
                    {
                        while (this.HistoryGUIDsEM.IndexOf(remover) != this.HistoryGUIDsEM.LastIndexOf(remover))
                        {
                            this.HistoryGUIDsEM.Remove(remover);
                        }
                    }

                    // Stored under innerActiveHistoryEM0 as the number of distinct email preview
                    // ids.
                    if (xmlNodeParent != null)
                    {
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].AddEntity("innerActiveHistoryEM0", 0);
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList[xmlNodeParent.Name].Entities["innerActiveHistoryEM0"] = this.HistoryGUIDsEM.Count;
                    }
                    else
                    {
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList["navActivities"].AddEntity("innerActiveHistoryEM0", 0);
                        ((EntityAssociator)decoratedAssociator).EntityAssociaterList["navActivities"].Entities["innerActiveHistoryEM0"] = this.HistoryGUIDsEM.Count;
                    }
                    #endregion
                }

                // Each list is logged only when its navigation node is present for the request.
                if (Controller.Debug)
                {
                    if (AbstractEntityAssociater.NavigationItemsXml.SelectSingleNode("/navItems/navActivities") != null)
                    {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("active-activity id's");
                        foreach (string guid in this.ActiveGUIDs)
                        {
                            ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(guid);
                        }
                    }
                    if (AbstractEntityAssociater.NavigationItemsXml.SelectSingleNode("/navItems/navActivityHistory") != null)
                    {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("history-activity id's");
                        foreach (string guid in this.HistoryGUIDs)
                        {
                            ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(guid);
                        }
                    }
                    if (AbstractEntityAssociater.NavigationItemsXml.SelectSingleNode("/navItems/alvoria_emailsignaturelink") != null)
                    {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("history-activity id's (email preview)");
                        foreach (string guid in this.HistoryGUIDsEM)
                        {
                            ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(guid);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Without debug the exception is dropped and the caller gets no sign of it; with
                // debug the message, an empty line and the stack trace are logged.
                if (Controller.Debug)
                {
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(e.Message);
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(string.Empty);
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Predicate for List.FindAll, true when item equals comparisonGUID; string == is ordinal,
        /// so ids that differ only in letter case count as different.
        /// </summary>
        private bool CheckCompare(string item)
        {
            if (item == this.comparisonGUID)
            {
                return true;
            }
            return false;
        }

    }
}
