/*
 * Salto exchanges XML requests with a remote server over raw TCP and is gated by a license check
 * that runs once, in the constructor. Each public operation first tests that license flag. It then
 * builds an int:request document with RAW_XML_REQUEST, frames it with prepareHTTPSend, sends it
 * through RAW_TCP_REQD_RECEIVEB, and parses the reply with SOAP_Response_Document or CheckRetCode.
 * GetPersons pages through all users by calling GetUsersList recursively. Permission changes fetch
 * one user record with GetExtUserDetail, edit that XmlDocument in place, and post its prs element
 * back with ImportUserDetailPut. Failures come back as false, null or empty results, with the text
 * in the res string rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml;

using VarioITBase;

namespace SE_Visit.SALTO
{
    /// <summary>
    /// Summary for Salto
    /// </summary>
    public class Salto : ISalto
    {
        /// <summary>
        /// Target of every TCP request. An empty host or a port of 0 makes RAW_TCP_REQD_RECEIVEB
        /// fail before any socket is opened.
        /// </summary>
        private string m_Host;
        /// <summary>
        /// Holds the value of LicBase.GetSysID taken at construction, which Login passes to the
        /// license check.
        /// </summary>
        private string m_LicState;
        private int m_Port;
        /// <summary>
        /// Fixed by Login in the constructor and never re-evaluated. RevokePermissions,
        /// UpdatePermissions, GetPersons, GetVersion and IsLicensed test it first; GetSystemKey
        /// does not.
        /// </summary>
        private bool m_IsLicensed;
        private readonly Lic m_Lic;

        /// <summary>
        /// Initializes a new instance of the <see cref="Salto"/> class.
        /// </summary>
        /// <param name="activationCode">The activation code.</param>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        public Salto(string activationCode, string host, int port)
        {
            m_Host = host;
            m_Port = port;
            m_Lic = new Lic();
            // The system id must be read before Login runs, because Login passes m_LicState to
            // AllowStart.
            m_LicState = LicBase.GetSysID();
            m_IsLicensed = Login(activationCode);
        }

        private bool Login(string code)
        {
            int ret = 0;
            // AllowStart reports through ret. Only the values 1 and 2 count as licensed; any other
            // value leaves the instance unlicensed.
            m_Lic.AllowStart("ANT", "SALTO_VISITOR", m_LicState, code, ref ret);
            return ((ret == 1) || (ret == 2));
        }

        /// <summary>
        /// Reads one page of persons into the shared dictionary, continues with the next page by
        /// calling itself, and returns false with res set on any transport, parse or XML-shape
        /// failure. An empty filter requests the first page. Otherwise the filter is sent as
        /// flt_extuser_id.
        /// </summary>
        private bool GetUsersList(string filter, ref Dictionary<string, SaltoPerson> persons, ref string res)
        {
            try
            {
                string lastExtUserId = string.Empty;
                List<KeyValuePair<string, string>> prm = new List<KeyValuePair<string, string>>();
                if (filter != string.Empty)
                    prm.Add(new KeyValuePair<string, string>("flt_extuser_id", filter));
                prm.Add(new KeyValuePair<string, string>("cpersons", "1"));

                string resultXML = RAW_XML_REQUEST("salto_users", prm, string.Empty);
                if (resultXML != string.Empty)
                {
                    string RAWRes = string.Empty;
                    string resError = string.Empty;
                    // Transport and parse details collected in resError are not copied into res. A
                    // failed request or reply ends with the generic "HTTP-Error" set below.
                    RAWRes = RAW_TCP_REQD_RECEIVEB(resultXML, ref resError);
                    XmlDocument xResp = this.SOAP_Response_Document(RAWRes, ref resError);
                    if (xResp != null)
                    {
                        foreach (XmlNode itemUser in xResp.GetElementsByTagName("prs"))
                        {
                            if (itemUser.HasChildNodes)
                            {
                                // An id already present is skipped, which keeps Dictionary.Add
                                // from throwing on a person returned twice, for example at a page
                                // boundary.
                                if (!persons.ContainsKey(itemUser.SelectSingleNode("pcodpers").InnerText))
                                {
                                    // Every child read here must exist. A missing one makes
                                    // SelectSingleNode return null, and the resulting exception
                                    // becomes a "GetUsersList failed" message. IsBanned is true
                                    // only when phomeo is exactly "1".
                                    SaltoPerson person = new SaltoPerson
                                    {
                                        ExtUserId = itemUser.SelectSingleNode("pcodpers").InnerText,
                                        FirstName = itemUser.SelectSingleNode("pnompres").InnerText,
                                        LastName = itemUser.SelectSingleNode("pnompers").InnerText,
                                        Title = itemUser.SelectSingleNode("precdiveinfo").InnerText,
                                        Gpf1 = itemUser.SelectSingleNode("pgpf1pers").InnerText,
                                        Gpf2 = itemUser.SelectSingleNode("pgpf2pers").InnerText,
                                        Gpf3 = itemUser.SelectSingleNode("pgpf3pers").InnerText,
                                        Gpf4 = itemUser.SelectSingleNode("pgpf4pers").InnerText,
                                        Gpf5 = itemUser.SelectSingleNode("pgpf5pers").InnerText,
                                        RomCode = GetRomCodePrs(itemUser),
                                        IsBanned = (itemUser.SelectSingleNode("phomeo").InnerText == "1")
                                    };
                                    persons.Add(person.ExtUserId, person);
                                }
                                // Updated for duplicates too, so after the loop it holds the id of
                                // the last prs element in document order, which becomes the filter
                                // for the next page.
                                lastExtUserId = itemUser.SelectSingleNode("pcodpers").InnerText;
                            }
                        }

                        XmlNodeList nodePlus = xResp.GetElementsByTagName("nomof");
                        // Paging continues while nomof/ploseq is anything other than "1". A reply
                        // without a nomof element ends paging after this page.
                        if ((nodePlus != null) && (nodePlus.Count > 0) && (nodePlus[0].SelectSingleNode("ploseq").InnerText != "1"))
                            if (!GetUsersList(lastExtUserId, ref persons, ref res))
                                return false;
                        return true;
                    }
                }
                // Reached when the reply could not be parsed into an XmlDocument.
                res = "HTTP-Error";
                return false;
            }
            catch (Exception ex)
            {
                res = "GetUsersList failed: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the pfieldref text only when pfieldui parses as the integer 1. For example "1"
        /// or "01" return pfieldref, while "0", non-numeric text or a missing pfieldui give an
        /// empty string.
        /// </summary>
        private string GetRomCodePrs(XmlNode node)
        {
            XmlNode subNode = node.SelectSingleNode("pfieldui");
            if (subNode != null)
            {
                int ui;
                if (int.TryParse(subNode.InnerText, out ui))
                {
                    if (ui == 1)
                    {
                        subNode = node.SelectSingleNode("pfieldref");
                        if (subNode != null)
                            return subNode.InnerText;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Revokes the permissions.
        /// </summary>
        /// <param name="extUserId">The ext user id.</param>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        public bool RevokePermissions(string extUserId, out string res)
        {
            res = string.Empty;
            if (!m_IsLicensed)
            {
                res = "NotLicensed";
                return false;
            }
            // With a null permission list, ImportPersonsRights clears the zones, tgroups and locks
            // lists and adds nothing back. Start and end are both today, so the record's start and
            // end dates are set to today. LastName is null, so the stored names stay untouched.
            return ImportPersonsRights(new SaltoUser() { ExtUserId = extUserId }, null, true, DateTime.Today, DateTime.Today, ref res);
        }

        /// <summary>
        /// Updates the permissions.
        /// </summary>
        /// <param name="saltoUser">The salto user.</param>
        /// <param name="extPermissionIds"></param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        public bool UpdatePermissions(SaltoUser saltoUser, ICollection<AccessPermission> extPermissionIds, DateTime startTime, DateTime endTime, out string res)
        {
            res = string.Empty;
            if (!m_IsLicensed)
            {
                res = "NotLicensed";
                return false;
            }
            // Both public callers pass true for bVisitor, so ptgstate is always written as "1" on
            // these paths.
            return ImportPersonsRights(saltoUser, extPermissionIds, true, startTime, endTime, ref res);
        }

        /// <summary>
        /// Rewrites one user's permission lists and validity dates inside the record fetched from
        /// the server, then sends the whole record back. res carries the error text when it returns
        /// false.
        /// </summary>
        private bool ImportPersonsRights(SaltoUser saltoUser, ICollection<AccessPermission> extPermissionIds, bool bVisitor, DateTime startTime, DateTime endTime, ref string res)
        {
            // SaltoUser is a struct, so only a null or empty id can be rejected here. This happens
            // before any network call.
            if (string.IsNullOrEmpty(saltoUser.ExtUserId))
            {
                res = "No ID given.";
                return false;
            }
            try
            {
                XmlDocument xUser = GetExtUserDetail(saltoUser.ExtUserId, ref res);
                if (xUser == null)
                    return false;

                XmlNode tag;
                {
                    string insTag;
                    string fldId;
                    string perm;
                    bool bNeedsUpdate = false;

                    // This value is written to ptgstate on every permission entry, both reused and
                    // newly built.
                    string stateType = "FUL_ACC_TOFOLLOW";
                    if (bVisitor)
                        stateType = "1";
                    foreach (XmlNode userData in xUser.GetElementsByTagName("prs"))
                    {
                        if (userData.HasChildNodes)
                        {
                            // Names are replaced only when LastName is non-empty. In that case
                            // FirstName is copied even if it is null or empty.
                            if (!String.IsNullOrEmpty(saltoUser.LastName))
                            {
                                userData.SelectSingleNode("pnompres").InnerText = saltoUser.FirstName;
                                userData.SelectSingleNode("pnompers").InnerText = saltoUser.LastName;
                            }

                            XmlNode xmlNode = userData.SelectSingleNode("pdiverause");
                            // A positive end time sets pdiverause to "1" and pperrispa to the end
                            // date as yyyy-MM-dd. pperrispa is only touched when pdiverause
                            // exists.
                            if ((xmlNode != null) && (endTime > DateTime.MinValue))
                            {
                                xmlNode.InnerText = "1";
                                xmlNode = userData.SelectSingleNode("pperrispa");
                                if (xmlNode != null)
                                {
                                    xmlNode.InnerText = endTime.ToString("yyyy-MM-dd");
                                }
                            }
                            // The start date is written whether or not pdiverause exists.
                            if (startTime > DateTime.MinValue)
                            {
                                xmlNode = userData.SelectSingleNode("pperrippa");
                                if (xmlNode != null)
                                {
                                    xmlNode.InnerText = startTime.ToString("yyyy-MM-dd");
                                }
                            }

                            #region Rechte

                            // Clearing all three lists first means the record ends up holding
                            // exactly the permissions passed in. Any earlier entries not in the
                            // list are dropped. XmlNode.RemoveAll also removes the container's
                            // attributes.
                            tag = null;
                            insTag = "zones";
                            tag = userData.SelectSingleNode(insTag);
                            if (tag != null)
                                tag.RemoveAll();

                            insTag = "tgroups";
                            tag = userData.SelectSingleNode(insTag);
                            if (tag != null)
                                tag.RemoveAll();

                            insTag = "locks";
                            tag = userData.SelectSingleNode(insTag);
                            if (tag != null)
                                tag.RemoveAll();

                            // Set unconditionally, so every record that has a prs element with
                            // children is sent back, even when the list is empty.
                            bNeedsUpdate = true;
                            if (extPermissionIds != null)
                            {
                                foreach (AccessPermission perms in extPermissionIds)
                                {
                                    tag = null;
                                    bool bIsNodeRight = false;
                                    // Zone and MasterZone go to zones, Locker goes to tgroups, and
                                    // Group goes to locks. Any other Type, including Door, is
                                    // skipped by the continue.
                                    if ((perms.Type == "Zone") || (perms.Type == "MasterZone"))
                                    {
                                        insTag = "zones";
                                        tag = userData.SelectSingleNode(insTag);
                                        fldId = "pzoncode";
                                        perm = "zoprof";
                                    }
                                    else if (perms.Type == "Locker")
                                    {
                                        insTag = "tgroups";
                                        tag = userData.SelectSingleNode(insTag);
                                        fldId = "ptgpcode";
                                        perm = "tgrpermode";
                                    }
                                    else if (perms.Type == "Group")
                                    {
                                        insTag = "locks";
                                        tag = userData.SelectSingleNode(insTag);
                                        fldId = "plockcode";
                                        perm = "lprofilecode";
                                    }
                                    else
                                        continue;

                                    // If the record lacks the matching container element, the
                                    // permission is dropped without an error.
                                    if (tag != null)
                                    {
                                        // The lists were just cleared, so matches here can only be
                                        // entries appended earlier in this same loop. A repeated
                                        // ExtId therefore updates its first entry instead of
                                        // adding a second one.
                                        foreach (XmlNode userDoors in tag)
                                        {
                                            if (userDoors.SelectSingleNode(fldId).InnerText == perms.ExtId)
                                            {
                                                bIsNodeRight = true;

                                                userDoors.SelectSingleNode("ptgstate").InnerText = stateType;
                                                XmlNode vNode = userDoors.SelectSingleNode("perrec");
                                                // Dates on a reused entry are overwritten only in
                                                // visitor mode and only when it has a perrec child.
                                                if ((vNode != null) && bVisitor)
                                                {
                                                    vNode.SelectSingleNode("pvalfroe").InnerText = startTime.ToString("yyyy-MM-dd");
                                                    vNode.SelectSingleNode("pvalupto").InnerText = endTime.ToString("yyyy-MM-dd");
                                                }
                                                bNeedsUpdate = true;
                                            }
                                        }
                                        if (!bIsNodeRight)
                                        {
                                            // The element is created from xUser so that it can be
                                            // appended to a node of that same document.
                                            XmlElement xRight = SoapVisitorRight(saltoUser.ExtUserId, perms.ExtId, bVisitor, startTime, endTime, xUser, fldId, perm, stateType);
                                            tag.AppendChild(xRight);
                                            bNeedsUpdate = true;
                                        }
                                    }
                                }
                            }
                            else
                                bNeedsUpdate = true;

                            #endregion
                        }
                    }
                    // When the record holds no prs element, nothing is sent back.
                    if (bNeedsUpdate)
                    {
                        // The caller's result is whatever the upload returns, including its error
                        // text in res.
                        return (ImportUserDetailPut(xUser, ref res));
                    }
                }
                // Also returned as success when the reply held no prs element with children.
                return (true);
            }
            catch (Exception e)
            {
                // Any exception, such as a missing child element while editing, is reported with
                // this prefix.
                res = "ClearPersons " + e.Message;
                return (false);
            }
        }

        /// <summary>
        /// Posts the edited record back to the server. Exactly one prs element is required; zero or
        /// several return false and add nothing to res. Its inner XML is wrapped in a new prs
        /// element and sent as custom XML.
        /// </summary>
        private bool ImportUserDetailPut(XmlDocument xUser, ref string res)
        {
            string custXML = "";

            XmlNodeList nodeList;
            nodeList = xUser.GetElementsByTagName("prs");
            if (nodeList.Count == 1)
            {
                custXML = nodeList[0].InnerXml;
            }
            else
                return false;

            List<KeyValuePair<string, string>> prm = new List<KeyValuePair<string, string>>();

            // An empty list rather than null is passed, because RAW_XML_REQUEST only inserts
            // custom XML inside int:fields when prm is non-null.
            string resultXML = RAW_XML_REQUEST("import_extuser_detail_put", prm, "<prs>" + custXML + "</prs>");
            if (resultXML != string.Empty)
            {
                string RAWRes = string.Empty;
                string resError = string.Empty;
                int retcode = 0;

                RAWRes = RAW_TCP_REQD_RECEIVEB(resultXML, ref resError);
                // A reply containing int:error fails. The error code and details are appended to
                // res, which may already hold text.
                if (!CheckRetCode(RAWRes, ref resError, ref retcode))
                {
                    res = res + "Fehler: " + retcode.ToString() + " / " + resError;
                    return false;
                }
                else
                    return true;
            }
            else
                res = res + " ImportUserDetail failed - HTTP-Error";
            return false;
        }

        /// <summary>
        /// Builds a new permission entry named after perm. Its children come in this order: fldType
        /// holding the permission id, pcodpers holding the user id, and ptgstate. In visitor mode a
        /// perrec child follows, carrying pvalfroe and pvalupto as yyyy-MM-dd.
        /// </summary>
        private static XmlElement SoapVisitorRight(string extUserId, string permissionId, bool bVisitor, DateTime startTime, DateTime endTime, XmlDocument xResp, string fldType, string perm, string stateType)
        {
            XmlElement xRet = xResp.CreateElement(perm);
            XmlElement hlp;

            hlp = xResp.CreateElement(fldType);
            hlp.InnerText = permissionId;

            XmlElement hlpCode = xResp.CreateElement("pcodpers");
            hlpCode.InnerText = extUserId;
            xRet.AppendChild(hlp);
            xRet.AppendChild(hlpCode);

            XmlElement stateElement = xResp.CreateElement("ptgstate");
            stateElement.InnerText = stateType;
            xRet.AppendChild(stateElement);

            if (bVisitor)
            {
                XmlElement xperrec = xResp.CreateElement("perrec");

                XmlElement xpvalfroe = xResp.CreateElement("pvalfroe");
                xpvalfroe.InnerText = startTime.ToString("yyyy-MM-dd");
                xperrec.AppendChild(xpvalfroe);

                XmlElement xpvalupto = xResp.CreateElement("pvalupto");
                xpvalupto.InnerText = endTime.ToString("yyyy-MM-dd");
                xperrec.AppendChild(xpvalupto);

                xRet.AppendChild(xperrec);
            }
            return xRet;
        }

        /// <summary>
        /// Fetches one user record, with persons, locks, zones and the cpvalpre flag requested, and
        /// returns the parsed reply or null with res set. The reply is not checked for int:error
        /// here. If it holds several prs elements, ImportUserDetailPut later refuses to send it.
        /// </summary>
        private XmlDocument GetExtUserDetail(string extUserId, ref string res)
        {
            try
            {
                List<KeyValuePair<string, string>> prm = new List<KeyValuePair<string, string>>();
                prm.Add(new KeyValuePair<string, string>("flt_extuser_id", extUserId));
                prm.Add(new KeyValuePair<string, string>("cpersons", "1"));
                prm.Add(new KeyValuePair<string, string>("clocks", "1"));
                prm.Add(new KeyValuePair<string, string>("czones", "1"));
                prm.Add(new KeyValuePair<string, string>("cpvalpre", "1"));

                string resultXML = RAW_XML_REQUEST("salto_users", prm, string.Empty);
                if (resultXML != string.Empty)
                {
                    string RAWRes = string.Empty;
                    string resError = string.Empty;
                    RAWRes = RAW_TCP_REQD_RECEIVEB(resultXML, ref resError);
                    XmlDocument xResp = SOAP_Response_Document(RAWRes, ref resError);
                    if (xResp != null)
                        return xResp;
                    res = resError;
                }
                else
                    res = res + " HTTP-Error: " + extUserId;
            }
            catch (Exception e)
            {
                res = "GetExtUserDetail " + e.Message;
            }
            return null;
        }

        /// <summary>
        /// Gets the persons.
        /// </summary>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        public IDictionary<string, SaltoPerson> GetPersons(out string res)
        {
            // An unlicensed call returns an empty dictionary, never null.
            Dictionary<string, SaltoPerson> persons = new Dictionary<string, SaltoPerson>();
            if (!m_IsLicensed)
            {
                res = "NotLicensed";
                return persons;
            }

            string strLastres = string.Empty;
            // The boolean result is ignored. Callers see any persons read before a failure, and
            // res stays empty only when every page succeeded.
            GetUsersList(string.Empty, ref persons, ref strLastres);
            res = strLastres;
            return persons;
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        public bool GetVersion(out string res)
        {
            res = string.Empty;
            if (!m_IsLicensed)
            {
                res = "NotLicensed";
                return false;
            }

            string resultXML;
            string linkName = "vsn";

            // A null parameter list and empty custom XML produce a request without an int:fields
            // element.
            resultXML = RAW_XML_REQUEST(linkName, null, string.Empty);
            if (resultXML != string.Empty)
            {
                string RAWRes = string.Empty;
                string ret = string.Empty;
                int retcode = 0;
                XmlDocument xResp;

                RAWRes = RAW_TCP_REQD_RECEIVEB(resultXML, ref ret);
                // The raw reply is parsed twice: first to check for int:error, then again to read
                // the version.
                if (!CheckRetCode(RAWRes, ref ret, ref retcode))
                {
                    res = "Fehler: " + retcode.ToString() + " / " + ret;
                    return false;
                }
                xResp = SOAP_Response_Document(RAWRes, ref ret);
                if (xResp != null)
                {
                    // GetElementsByTagName matches this prefixed name literally. The first match's
                    // inner XML becomes the result.
                    XmlNodeList xmlNodeList = xResp.GetElementsByTagName("t410vui:vui");
                    if ((xmlNodeList != null) && (xmlNodeList.Count > 0))
                    {
                        res = xmlNodeList[0].InnerXml;
                        return true;
                    }
                }
            }
            // Also reached on transport failures; the specific message in ret is discarded.
            res = "Error in GetVersion";
            return false;
        }

        /// <summary>
        /// Determines whether this instance is licensed.
        /// </summary>
        /// <param name="res">The result or the error.</param>
        /// <returns></returns>
        public bool IsLicensed(out string res)
        {
            res = string.Empty;
            if (!m_IsLicensed)
            {
                res = "NotLicensed";
            }
            // Reports the value fixed at construction; no new license check is made.
            return m_IsLicensed;
        }

        public string GetSystemKey()
        {
            // Reads the system id fresh on each call instead of returning the value cached in
            // m_LicState.
            return LicBase.GetSysID();
        }

        /// <summary>
        /// Parses a raw reply into an XmlDocument, or returns null with an explanation in res. Text
        /// before the first '&lt;' is removed. For example, "HTTP/1.1 200 OK ... &lt;a/&gt;" is
        /// parsed from "&lt;a/&gt;".
        /// </summary>
        private XmlDocument SOAP_Response_Document(string anXmlContent, ref string res)
        {
            XmlDocument doc = new XmlDocument();
            // Without a resolver, LoadXml does not fetch external DTDs or entities named in the
            // reply.
            doc.XmlResolver = null;

            if (anXmlContent == string.Empty)
            {
                res = res + "Response data could not be loaded: Keine Inhalte";
                return null;
            }

            // delete everything before the first <
            string noSOAPHeader = anXmlContent;
            int ik = anXmlContent.IndexOf("<");
            // A reply that already starts with '<' is parsed unchanged. A reply with no '<' at all
            // (index -1) is parsed whole and fails.
            if (ik > 0)
                noSOAPHeader = anXmlContent.Remove(0, ik);

            try
            {
                doc.LoadXml(noSOAPHeader);
                return doc;
            }
            catch (Exception e)
            {
                res = "Response data could not be loaded. Perhaps unlicensed (" + anXmlContent.Substring(1, 200) + ") - " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// Builds the int:request body for subinterface linkName. For example, "vsn" with no
        /// parameters gives int:request &gt; int:global subint_code="vsn" with no fields. Parameter
        /// values are escaped, while keys, linkName and customXML are inserted as given. customXML
        /// is only placed inside int:fields when prm is non-null.
        /// </summary>
        private string RAW_XML_REQUEST(string linkName, List<KeyValuePair<string, string>> prm, string customXML)
        {
            string request = @"<int:request><int:global subint_code=""" + linkName + @""">";
            if ((prm != null) || (customXML.Length > 0))
            {
                request = request + "<int:fields>";
                if (prm != null)
                {
                    foreach (KeyValuePair<string, string> prmItem in prm)
                    {
                        // SecurityElement.Escape replaces the characters <, >, &, " and ' in the
                        // value with XML entities.
                        request = request + "<" + prmItem.Key + ">" + SecurityElement.Escape(prmItem.Value) + "</" + prmItem.Key + ">";
                    }
                    request = request + customXML + "</int:fields>";
                }
                else
                    request = request + "";
            }

            return prepareHTTPSend(request + "</int:global></int:request>");
        }

        /// <summary>
        /// Prepends the request line and a length header. The length is the character count of the
        /// request line plus body, taken before UTF-8 encoding. The request line, including its two
        /// trailing quote characters, is 30 characters, so a 100-character body gives the header
        /// "SMSALTO130MIT0000  ".
        /// </summary>
        private string prepareHTTPSend(string anUTFSOAPRequest)
        {
            string funcCall;
            string callStart = "POST /IMPORTSCOMM50 HTTP/1.1" + @"""" + @"""";

            funcCall = callStart + anUTFSOAPRequest;
            int len;
            len = funcCall.Length;
            // PadLeft(2) only changes lengths below 10. The length does not include this header
            // itself.
            funcCall = "SMSALTO" + len.ToString().PadLeft(2, '0') + "MIT0000  " + funcCall;
            return funcCall;
        }

        /// <summary>
        /// Opens a new IPv4 TCP connection per call, sends the whole request, and reads until the
        /// peer closes the connection. Returns the decoded reply, or an empty string with the
        /// reason in funcInfo.
        /// </summary>
        private string RAW_TCP_REQD_RECEIVEB(string aHTTPRequest, ref string funcInfo)
        {
            if ((m_Host == string.Empty) || (m_Port == 0))
            {
                funcInfo = "HostOrPort is empty";
                return string.Empty;
            }

            //1. Socket erstellen (socket())
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Waits at most 15 seconds for each Receive. A timeout raises a SocketException, which
            // discards any bytes already read.
            sock.ReceiveTimeout = 15000;
            sock.ReceiveBufferSize = 500 * 1000;
            sock.SendBufferSize = 500 * 1000;
            string res;
            try
            {
                // 2. Verbinden (connect())
                sock.Connect(m_Host, m_Port);

                if (sock.Connected)
                {
                    // 4. Senden (send()) & 5. Empfangen (recv())
                    try
                    {
                        byte[] mesg = Encoding.GetEncoding("UTF-8").GetBytes(aHTTPRequest);
                        sock.Send(mesg);
                        int sizeCnt = 0;

                        // The reply is collected into this fixed 500,000-byte buffer, so at most
                        // that many bytes can be kept.
                        byte[] bytes = new byte[500 * 1000];
                        // Receives until the server closes the connection, so a response split
                        // across several TCP segments is read whole.
                        int n;
                        while ((n = sock.Receive(bytes, sizeCnt, bytes.Length - sizeCnt, SocketFlags.None)) > 0)
                            sizeCnt += n;

                        //6. Beenden (close())
                        sock.Close();

                        // Only the received bytes are decoded.
                        res = Encoding.GetEncoding("UTF-8").GetString(bytes, 0, sizeCnt);
                    }
                    catch (SocketException e)
                    {
                        // Send and receive failures are reported here. res stays empty even if
                        // part of the reply had arrived.
                        funcInfo = "Socket Error Sending at " + m_Host + " on Port: " + m_Port.ToString() + " - " + e.Message;
                        res = string.Empty;
                    }
                }
                else
                {
                    funcInfo = "Socket not connected...";
                    res = string.Empty;
                }
            }
            catch (Exception)
            {
                // Connection failures, such as an unknown host or a refused port, are reported
                // without the exception text.
                funcInfo = "Socket Error Connecting...";
                res = string.Empty;
            }
            return res;
        }

        /// <summary>
        /// Returns false when the reply is empty, fails to parse, or has an int:error element among
        /// the root's children. The int:code child sets errorCode and the int:details child
        /// replaces res. A reply without int:error counts as success, whatever else it contains.
        /// </summary>
        private bool CheckRetCode(string anXmlContent, ref string res, ref int errorCode)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            if (anXmlContent == string.Empty)
            {
                res = res + "Response data could not be loaded: Keine Inhalte";
                return false;
            }

            // delete everything before the first <
            bool retCode = true;
            // The trimmed copy is kept only when '<' is at index 0 or absent. Otherwise the
            // untrimmed original is cut at the first '<'.
            string noSOAPHeader = anXmlContent.Trim();
            int ik = anXmlContent.IndexOf("<");
            if (ik > 0)
                noSOAPHeader = anXmlContent.Remove(0, ik);

            try
            {
                doc.LoadXml(noSOAPHeader);
                foreach (XmlNode itemFunction in doc.DocumentElement.ChildNodes)
                {
                    foreach (XmlNode itemLine in itemFunction)
                    {
                        if (itemFunction.Name == "int:error")
                        {
                            retCode = false;
                            if (itemLine.Name == "int:code")
                                errorCode = Convert.ToInt32(itemLine.InnerText);
                            else if (itemLine.Name == "int:details")
                                res = itemLine.InnerText;
                        }
                    }
                }
                return retCode;
            }
            catch (Exception e)
            {
                // parsing error
                res = "Response data could not be loaded" + e.Message;
                // On parse failure errorCode keeps the caller's value, which is 0 for both
                // callers.
                return false;
            }
        }
    }
}
