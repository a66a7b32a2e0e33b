/*
 * Builds XML requests, posts them over HTTP to the address in HttpPost, and turns each XML reply
 * into a status string plus Error entries. Roster holds the group ID, PIN, roster action and a
 * tree of members and their phones. ProcessGroupRoster serializes that whole tree, while the three
 * Retrieve methods send only ID, PIN and a method name, then copy named children of
 * Response/Result into ref parameters. All four go through Functions.ProcessWebRequest, which
 * posts, loads the reply and passes it to ProcessWebResponse. Errors from every call are appended
 * to the roster's one Errors collection, which nothing here clears.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Text;
using System.Net;
using System.Security.Cryptography;
 
namespace FenleBex
{
	#region Functions
	/// <summary>
	/// Stateless helpers shared by every Roster request; the caller passes in the error collection
	/// to fill.
	/// </summary>
	public class Functions
	{
		/// <summary>
		/// Posts requestXML as a UTF-8 body and parses the whole reply as XML. It hands the
		/// serialized reply back through responseXML and returns the status found by
		/// ProcessWebResponse, which appends reply errors to _errors. A reply that is not
		/// well-formed XML makes LoadXml throw before any status is read.
		/// </summary>
		public static string ProcessWebRequest(string requestXML, string _httpPost, ErrorColl _errors, ref string responseXML)
		{
			// Build Web Request Object Model
			WebRequest webRequest = WebRequest.Create(_httpPost);
			webRequest.Method = "POST";
			// Timeout is in milliseconds, so 1000000 allows about 1000 seconds, roughly 16.7
			// minutes.
			webRequest.Timeout = 1000000;
			webRequest.ContentType = "application/octet-stream";
			// ContentLength counts the UTF-8 bytes, which differ from the characters for non-ASCII
			// text in names.
			byte[] requestBytes = Encoding.UTF8.GetBytes(requestXML);
			webRequest.ContentLength = requestBytes.Length;
			// The body must be written in full and the stream closed before GetResponse, because
			// ContentLength was declared up front.
			Stream postStream = webRequest.GetRequestStream();
			postStream.Write(requestBytes, 0, requestBytes.Length);
			postStream.Close();
  
			// Build Web Response Object Model
			WebResponse webResponse = webRequest.GetResponse();
			StreamReader sr = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8);
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external DTDs or entities named in the reply are not fetched while
			// it loads.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(sr.ReadToEnd());
			sr.Close();
			webResponse.Close();
			// responseXML receives the parsed document serialized again, and the Retrieve methods
			// parse that text once more for their fields.
			responseXML = xmlDoc.OuterXml;
			string status = ProcessWebResponse(responseXML, _errors);
  
			xmlDoc = null;
			sr = null;
			return status;
		}
  
		/// <summary>
		/// Reads the status attribute of the first Result element and appends one Error per Error
		/// element. For example, a reply with two Error elements adds two entries after whatever
		/// _errors already holds. An Error lacking errorCode or message leaves that property null.
		/// </summary>
		public static string ProcessWebResponse(string responseXML, ErrorColl _errors)
		{
			string status = "";
  
			//Load Response XML
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(responseXML);
       
			// Get Response XML Document Element
			XmlElement rootElem = xmlDoc.DocumentElement;
  
			// Find Result Node
			XmlElement XmlElem = (XmlElement)rootElem.SelectSingleNode("//Response/Result");
			// SelectSingleNode returns null when no Response/Result element exists; the status is
			// then empty.
			if (XmlElem != null && XmlElem.HasAttribute("status"))
			{
				status = XmlElem.GetAttribute("status");
			}
  
			// Loop through Errors to notify User of any Problems
			XmlNodeList Errors = rootElem.SelectNodes("//Error");
			foreach (XmlElement Error in Errors)
			{
				FenleBex.Error _err = new Error();
				if (Error.HasAttribute("errorCode"))
				{
					_err.ErrorCode = Error.GetAttribute("errorCode");
				}
				if (Error.HasAttribute("message"))
				{
					_err.Description = Error.GetAttribute("message");
				}
				_errors.Add(_err);
			}
  
			xmlDoc = null;
			return status;
		}
	}
	#endregion
	#region Roster
	/// <summary>
	/// Holds one group's credentials, target address and member tree between calls. Each request
	/// method builds its XML from these fields at call time, so they must be set before calling.
	/// </summary>
	public class Roster : IRoster
	{
		/// <summary>
		/// Sent by name through ToString, so the request carries "Clear" or "Update", not 1 or 2.
		/// </summary>
		public enum enumRosterAction
		{
			Clear = 1,
			Update = 2,
		}
		
		private enumRosterAction _rosterAction;
		private string _groupID;
		private string _PIN;
		private string _httpPost;
		/// <summary>
		/// Created once per Roster and exposed without setters, so callers fill and read these same
		/// instances.
		/// </summary>
		private MemberColl _memberColl= new MemberColl();
		private ErrorColl _errorColl = new ErrorColl();
  
		public Roster()
		{
			// A new roster sends action "Update" unless Action is changed.
			_rosterAction = enumRosterAction.Update;
		}
  
		public string GroupID
		{
			get {return _groupID;}
			set {_groupID = value;}
		}
  
		public string PIN
		{
			get {return _PIN;}
			set {_PIN = value;}
		}
  
		public string HttpPost
		{
			get {return _httpPost;}
			set {_httpPost = value;}
		}
  
		public enumRosterAction Action
		{
			get {return _rosterAction;}
			set {_rosterAction = value;}
		}
  
		public MemberColl Members
		{
			get {return _memberColl;}
		}
  
		public ErrorColl Errors
		{
			get {return _errorColl;}
		}
  
		/// <summary>
		/// Serializes the group and every member and phone into one request, then posts it and
		/// returns the reply status. For example: &lt;Groups&gt;&lt;Group ID="g"
		/// PIN="p"&gt;&lt;Roster action="Update"&gt;&lt;Member
		/// action="Add"&gt;&lt;FullName&gt;Ann&lt;/FullName&gt;&lt;Phone&gt;&lt;PhoneNumber&gt;123&lt;/PhoneNumber&gt;&lt;/Phone&gt;&lt;/Member&gt;&lt;/Roster&gt;&lt;/Group&gt;&lt;/Groups&gt;.
		/// </summary>
		public string ProcessGroupRoster()
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode Grouprootnode = xmlDoc.CreateNode(XmlNodeType.Element,"Groups","");
			xmlDoc.AppendChild(Grouprootnode);

			XmlElement Group = xmlDoc.CreateElement("Group","");
			Group.SetAttribute("ID","",_groupID);
			Group.SetAttribute("PIN","",_PIN);
			Grouprootnode.AppendChild(Group);

			XmlElement Roster = xmlDoc.CreateElement("Roster","");
			Roster.SetAttribute("action","",_rosterAction.ToString());
			Group.AppendChild(Roster);

			foreach (Member member in _memberColl)
			{
				XmlElement Member = xmlDoc.CreateElement("Member","");
				if (member.ExternalID!=null && member.ExternalID.Length!=0) {Member.SetAttribute("externalID","",member.ExternalID);}
				// Member action is also sent by name: Add, Replace or Delete.
				Member.SetAttribute("action","",member.Action.ToString());
				// Children are appended in document order, so FullName always precedes every Phone
				// of this member.
				Roster.AppendChild(Member);
      
				// FullName, like ExternalID, is left out when null or empty.
				if (member.FullName!=null && member.FullName.Length!=0)
				{
					XmlElement FullName = xmlDoc.CreateElement("FullName","");
					FullName.InnerText=member.FullName;
					Member.AppendChild(FullName);
				}
      
				foreach (Phone phone in member.Phones)
				{
					XmlElement Phone = xmlDoc.CreateElement("Phone","");
					if (phone.ExternalID!=null && phone.ExternalID.Length!=0) {Phone.SetAttribute("externalID","",phone.ExternalID);}
					// Inside each Phone the children follow in the order Type, PhoneNumber,
					// Extension.
					Member.AppendChild(Phone);

					// Type is left out the same way; PhoneNumber is always emitted, even when empty.
					if (phone.Type!=null && phone.Type.Length!=0)
					{
						XmlElement Type = xmlDoc.CreateElement("Type","");
						Type.InnerText=phone.Type;
						Phone.AppendChild(Type);
					}
          
					XmlElement PhoneNumber = xmlDoc.CreateElement("PhoneNumber","");
					PhoneNumber.InnerText=phone.PhoneNumber;
					Phone.AppendChild(PhoneNumber);

					// Extension is omitted when null or empty, so a plain number yields a Phone
					// holding only PhoneNumber and, if given, Type.
					if (phone.Extension!=null && phone.Extension.Length!=0)
					{
						XmlElement Extension = xmlDoc.CreateElement("Extension","");
						Extension.InnerText=phone.Extension;
						Phone.AppendChild(Extension);
					}
				}
			}
        
			string requestXML=xmlDoc.OuterXml;
			string responseXML="";
			// Reply errors land in this roster's Errors; responseXML is not read further here.
			string status = Functions.ProcessWebRequest(requestXML, _httpPost, Errors, ref responseXML);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			return status;
		}
  
		/// <summary>
		/// Sends method="RetrieveGroupInfo" with only ID and PIN. Each ref parameter is overwritten
		/// only when its element exists under Result, so values passed in remain as defaults when
		/// an element is missing.
		/// </summary>
		public string RetrieveGroupInfo(ref string groupName,ref string groupType,ref string maxSubGroups,ref string maxPhoneNumbers)
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode rootnode = xmlDoc.CreateNode(XmlNodeType.Element,"Groups","");
			xmlDoc.AppendChild(rootnode);

			XmlElement Group = xmlDoc.CreateElement("Group","");
			Group.SetAttribute("method","","RetrieveGroupInfo");
			Group.SetAttribute("ID","",_groupID);
			Group.SetAttribute("PIN","",_PIN);
			rootnode.AppendChild(Group);
  
			string requestXML=xmlDoc.OuterXml;
			string responseXML="";
			string status = Functions.ProcessWebRequest(requestXML, _httpPost, Errors, ref responseXML);
  
			// Load Response XML
			XmlDocument responseDoc= new XmlDocument();
			responseDoc.XmlResolver = null;
			// The serialized reply from ProcessWebRequest is parsed again here to read the result
			// fields.
			responseDoc.LoadXml(responseXML);
       
			// Get Response XML Document Element
			XmlElement rootElem = responseDoc.DocumentElement;

			// Load Response Nodes
			XmlElement XmlElem = (XmlElement)rootElem.SelectSingleNode("//Response/Result");
      
			// Get GroupName
			XmlNode GroupNameNode = XmlElem.SelectSingleNode("GroupName");
			if (GroupNameNode != null)
			{
				groupName = GroupNameNode.InnerText;
			}		
      
			// Get GroupType
			XmlNode GroupTypeNode = XmlElem.SelectSingleNode("GroupType");
			if (GroupTypeNode != null)
			{
				groupType = GroupTypeNode.InnerText;
			}		
  
			// Get MaxSubGroups
			XmlNode MaxSubGroupsNode = XmlElem.SelectSingleNode("MaxSubGroups");
			if (MaxSubGroupsNode != null)
			{
				// Values come back as text; MaxSubGroups and MaxPhoneNumbers are not converted to
				// numbers here.
				maxSubGroups = MaxSubGroupsNode.InnerText; 
			}		
  
			// Get MaxPhoneNumbers
			XmlNode MaxPhoneNumbersNode = XmlElem.SelectSingleNode("MaxPhoneNumbers");
			if (MaxPhoneNumbersNode != null)
			{
				maxPhoneNumbers = MaxPhoneNumbersNode.InnerText; 
			}		
  
			GC.Collect();
			GC.WaitForPendingFinalizers();
			return status;
		}
  
		/// <summary>
		/// Same request shape as RetrieveGroupInfo but with method="RetrieveSalesRep". salesRepKey
		/// and salesRep keep their incoming values when the matching child of Result is absent.
		/// </summary>
		public string RetrieveSalesRep(ref string salesRepKey, ref string salesRep)
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode rootnode = xmlDoc.CreateNode(XmlNodeType.Element,"Groups","");
			xmlDoc.AppendChild(rootnode);

			XmlElement Group = xmlDoc.CreateElement("Group","");
			Group.SetAttribute("method","","RetrieveSalesRep");
			Group.SetAttribute("ID","",_groupID);
			Group.SetAttribute("PIN","",_PIN);
			rootnode.AppendChild(Group);
  
			string requestXML=xmlDoc.OuterXml;
			string responseXML="";
			string status = Functions.ProcessWebRequest(requestXML, _httpPost, Errors, ref responseXML);
  
			// Load Response XML
			XmlDocument responseDoc= new XmlDocument();
			responseDoc.XmlResolver = null;
			responseDoc.LoadXml(responseXML);

			// Get Response XML Document Element
			XmlElement rootElem = responseDoc.DocumentElement;

			// Load Response Nodes
			XmlElement XmlElem = (XmlElement)rootElem.SelectSingleNode("//Response/Result");
      
			// Get SalesRepKey
			XmlNode SalesRepKeyNode = XmlElem.SelectSingleNode("SalesRepKey");
			if (SalesRepKeyNode != null)
			{
				salesRepKey = SalesRepKeyNode.InnerText;
			}		
      
			// Get SalesRep
			XmlNode SalesRepNode = XmlElem.SelectSingleNode("SalesRep");
			if (SalesRepNode != null)
			{
				salesRep = SalesRepNode.InnerText;
			}		
  
			GC.Collect();
			GC.WaitForPendingFinalizers();
			return status;
		}
  
		/// <summary>
		/// Same request shape with method="RetrieveSponsor". sponsorKey and sponsor are overwritten
		/// only when SponsorKey or Sponsor exists under Result.
		/// </summary>
		public string RetrieveSponsor(ref string sponsorKey, ref string sponsor)
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode rootnode = xmlDoc.CreateNode(XmlNodeType.Element,"Groups","");
			xmlDoc.AppendChild(rootnode);
			XmlElement Group = xmlDoc.CreateElement("Group","");
			Group.SetAttribute("method","","RetrieveSponsor");
			Group.SetAttribute("ID","",_groupID);
			Group.SetAttribute("PIN","",_PIN);
			rootnode.AppendChild(Group);
  
			string requestXML=xmlDoc.OuterXml;
			string responseXML="";
			string status = Functions.ProcessWebRequest(requestXML, _httpPost, Errors, ref responseXML);
  
			// Load Response XML
			XmlDocument responseDoc= new XmlDocument();
			responseDoc.XmlResolver = null;
			responseDoc.LoadXml(responseXML);
			
			// Get Response XML Document Element
			XmlElement rootElem = responseDoc.DocumentElement;
			
			// Load Response Nodes
			XmlElement XmlElem = (XmlElement)rootElem.SelectSingleNode("//Response/Result");
			
			// Get SponsorKey
			XmlNode SponsorKeyNode = XmlElem.SelectSingleNode("SponsorKey");
			if (SponsorKeyNode != null)
			{
				sponsorKey = SponsorKeyNode.InnerText;
			}		
			
			// Get Sponsor
			XmlNode SponsorNode = XmlElem.SelectSingleNode("Sponsor");
			if (SponsorNode != null)
			{
				sponsor = SponsorNode.InnerText;
			}		
			
			GC.Collect();
			GC.WaitForPendingFinalizers();
			return status;
		}
	}
	#endregion
	#region Member
	/// <summary>
	/// One roster entry whose action defaults to Add and is written as the Member element's action
	/// attribute.
	/// </summary>
	public class Member : IMember
	{
		/// <summary>
		/// The names Add, Replace and Delete appear in the request, not 1, 2 or 3.
		/// </summary>
		public enum enumMemberAction
		{
			Add = 1,
			Replace = 2,
			Delete = 3,
		}
		
		private string _externalID;
		private enumMemberAction _action;
		private string _fullName;
		/// <summary>
		/// Each member starts with its own empty phone collection. The Phones setter can swap in
		/// another collection, which IMember does not expose.
		/// </summary>
		private PhoneColl _phoneColl= new PhoneColl();
  
		public Member()
		{
			Action=enumMemberAction.Add;
		}
  
		public string ExternalID
		{
			get {return _externalID;}
			set {_externalID = value;}
		}
  
		public enumMemberAction Action
		{
			get {return _action;}
			set {_action = value;}
		}
  
		public string FullName
		{
			get {return _fullName;}
			set {_fullName = value;}
		}
  
		public PhoneColl Phones
		{
			get {return _phoneColl;}
			set {_phoneColl = value;}
		}
	}
  
	/// <summary>
	/// Typed member list over CollectionBase. The indexer casts stored items back to Member and
	/// throws ArgumentOutOfRangeException for an index outside 0 to Count-1.
	/// </summary>
	public class MemberColl : CollectionBase
	{	
		public Member this[int index]
		{
			get { return (Member) List[index]; }
		}
  
		public void Add(Member _member)
		{
			List.Add(_member);
		}
  
		/// <summary>
		/// Linear search by ExternalID using ordinal, case-sensitive equality; it returns the first
		/// match's position or -1. index starts at -1 and is incremented before each test, so
		/// members "a", "b" give IndexOf("b") = 1. Passing null matches the first member whose
		/// ExternalID is null.
		/// </summary>
		public int IndexOf(string value)
		{
			int index = -1;
			foreach (Member member in List)
			{
				index++;
				if (member.ExternalID == value) return index;
			}
			return -1;
		}
	}
	#endregion
	#region Phone
	/// <summary>
	/// Plain holder for one phone; all four values start null, and ProcessGroupRoster decides which
	/// become XML elements.
	/// </summary>
	public class Phone : IPhone
	{
		private string _externalID;
		private string _type;
		private string _phoneNbr;
		private string _extension;
  
		public Phone()
		{
		}
  
		public string ExternalID
		{
			get {return _externalID;}
			set {_externalID = value;}
		}
  
		public string Type
		{
			get {return _type;}
			set {_type = value;}
		}
  
		public string PhoneNumber
		{
			get {return _phoneNbr;}
			set {_phoneNbr = value;}
		}
  
		public string Extension
		{
			get {return _extension;}
			set {_extension = value;}
		}    
	}
  
	/// <summary>
	/// Same typed-list pattern as MemberColl, searched by Phone.ExternalID.
	/// </summary>
	public class PhoneColl : CollectionBase
	{	
		public Phone this[int index]
		{
			get { return (Phone) List[index]; }
		}
  
		public void Add(Phone _phone)
		{
			List.Add(_phone);
		}
  
		/// <summary>
		/// Returns the first phone with an equal ExternalID, or -1. For example, any value on an
		/// empty collection gives -1.
		/// </summary>
		public int IndexOf(string value)
		{
			int index = -1;
			foreach (Phone phone in List)
			{
				index++;
				if (phone.ExternalID == value) return index;
			}
			return -1;
		}
	}
	#endregion
	#region Error
	/// <summary>
	/// One error reported by a reply, filled by ProcessWebResponse from the errorCode and message
	/// attributes.
	/// </summary>
	public class Error : IError
	{
		private string _errorCode;
		/// <summary>
		/// Backs Description.
		/// </summary>
		private string _error;
  
		public Error()
		{
		}
  
		public string ErrorCode
		{
			get {return _errorCode;}
			set {_errorCode = value;}
		}
  
		public string Description
		{
			get {return _error;}
			set {_error = value;}
		}
	}
  
	/// <summary>
	/// Every request a Roster makes appends to it, and entries accumulate in reply order until the
	/// caller clears them.
	/// </summary>
	public class ErrorColl : CollectionBase
	{	
		public Error this[int index]
		{
			get { return (Error) List[index]; }
		}
  
		public void Add(Error _error)
		{
			List.Add(_error);
		}
	}
	#endregion
}
