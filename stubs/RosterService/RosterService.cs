// Stand-in for the group roster service: answers the library's XML requests over HTTP from the
// groups in groups.xml, keeping their rosters in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs
{
	public class RosterService
	{
		// The elements of a group that each look-up method answers with.
		private static readonly Dictionary<string, string[]> _methods = new Dictionary<string, string[]>
		{
			{"RetrieveGroupInfo", new string[] {"GroupName", "GroupType", "MaxSubGroups", "MaxPhoneNumbers"}},
			{"RetrieveSalesRep", new string[] {"SalesRepKey", "SalesRep"}},
			{"RetrieveSponsor", new string[] {"SponsorKey", "Sponsor"}},
		};

		private readonly HttpListener _listener = new HttpListener();
		public readonly XmlDocument Groups = new XmlDocument();

		public RosterService(string groupsFile)
		{
			Groups.Load(groupsFile);
		}

		public static void Main(string[] args)
		{
			string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
			RosterService service = new RosterService(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "groups.xml"));
			service.Start(prefix);
			Console.WriteLine("Listening on " + prefix);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start(string prefix)
		{
			_listener.Prefixes.Add(prefix);
			_listener.Start();
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context = _listener.GetContext();
				string requestXML = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				byte[] answer = Encoding.UTF8.GetBytes(Answer(requestXML));
				context.Response.ContentType = "text/xml";
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}

		private string Answer(string requestXML)
		{
			XmlDocument request = new XmlDocument();
			request.XmlResolver = null;
			request.LoadXml(requestXML);
			XmlElement asked = (XmlElement)request.SelectSingleNode("/Groups/Group");

			XmlDocument response = new XmlDocument();
			XmlElement result = response.CreateElement("Result");
			response.AppendChild(response.CreateElement("Response")).AppendChild(result);

			string groupID = asked.GetAttribute("ID");
			XmlElement group = null;
			foreach (XmlElement candidate in Groups.DocumentElement.SelectNodes("Group"))
			{
				if (candidate.GetAttribute("ID") == groupID) group = candidate;
			}

			string[] fields;
			if (group == null)
			{
				AddError(response, "101", "Unknown group ID '" + groupID + "'");
			}
			else if (group.GetAttribute("PIN") != asked.GetAttribute("PIN"))
			{
				AddError(response, "102", "Wrong PIN for group '" + groupID + "'");
			}
			else if (!asked.HasAttribute("method"))
			{
				ApplyRoster(group, (XmlElement)asked.SelectSingleNode("Roster"), response);
			}
			else if (_methods.TryGetValue(asked.GetAttribute("method"), out fields))
			{
				foreach (string field in fields)
				{
					XmlNode value = group.SelectSingleNode(field);
					if (value != null) result.AppendChild(response.ImportNode(value, true));
				}
			}
			else
			{
				AddError(response, "103", "Unknown method '" + asked.GetAttribute("method") + "'");
			}

			result.SetAttribute("status", response.SelectSingleNode("//Error") == null ? "Success" : "Failure");
			return response.OuterXml;
		}

		private void ApplyRoster(XmlElement group, XmlElement sent, XmlDocument response)
		{
			XmlElement roster = (XmlElement)group.SelectSingleNode("Roster");
			if (sent.GetAttribute("action") == "Clear") roster.RemoveAll();

			foreach (XmlElement member in sent.SelectNodes("Member"))
			{
				string externalID = member.GetAttribute("externalID");
				string action = member.GetAttribute("action");
				XmlElement found = null;
				foreach (XmlElement stored in roster.SelectNodes("Member"))
				{
					if (externalID.Length != 0 && stored.GetAttribute("externalID") == externalID) found = stored;
				}
				XmlElement copy = (XmlElement)Groups.ImportNode(member, true);
				copy.RemoveAttribute("action");

				if (action == "Add" && found == null) roster.AppendChild(copy);
				else if (action == "Replace" && found != null) roster.ReplaceChild(copy, found);
				else if (action == "Delete" && found != null) roster.RemoveChild(found);
				else if (action == "Add") AddError(response, "201", "Member '" + externalID + "' is already on the roster");
				else if (action == "Replace" || action == "Delete") AddError(response, "202", "No member '" + externalID + "' on the roster to " + action);
				else AddError(response, "203", "Unknown member action '" + action + "'");
			}

			Console.WriteLine("Roster of group " + group.GetAttribute("ID") + ":");
			foreach (XmlElement stored in roster.SelectNodes("Member"))
			{
				Console.WriteLine("  " + stored.OuterXml);
			}
		}

		private static void AddError(XmlDocument response, string errorCode, string message)
		{
			XmlElement error = response.CreateElement("Error");
			error.SetAttribute("errorCode", errorCode);
			error.SetAttribute("message", message);
			response.DocumentElement.AppendChild(error);
		}
	}
}
