/*
 * Integration tests that run Roster against an in-process RosterService on loopback. They check
 * both the returned status strings and the service's in-memory groups document. xUnit makes a new
 * instance for each test, so the constructor picks a free port, starts a service there, points the
 * Roster at it and selects group 1001 with its PIN. The expected names, keys and numbers come from
 * the groups.xml copied beside the test binaries. Stored reads back what actually arrived in group
 * 1001's roster.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Stubs;
using Xunit;

namespace FenleBex.Tests
{
	/// <summary>
	/// Each test starts its own stand-in service (stubs/RosterService) on a free loopback port.
	/// </summary>
	public class ServiceTests
	{
		/// <summary>
		/// Loaded afresh for each test instance, so roster changes made by one test never reach
		/// another.
		/// </summary>
		private readonly RosterService _service = new RosterService(Path.Combine(AppContext.BaseDirectory, "groups.xml"));
		private readonly Roster _roster = new Roster();

		public ServiceTests()
		{
			// Port 0 makes the OS choose a free port. The probe is stopped before the service
			// starts so that HttpListener can bind the same port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			// HttpListener prefixes must end with a slash, which this URL does.
			_roster.HttpPost = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			_service.Start(_roster.HttpPost);
			_roster.GroupID = "1001";
			_roster.PIN = "4321";
		}

		private static Member NewMember(string externalID, Member.enumMemberAction action, string fullName, string phoneNumber)
		{
			Member member = new Member();
			member.ExternalID = externalID;
			member.Action = action;
			member.FullName = fullName;
			Phone phone = new Phone();
			phone.Type = "Mobile";
			phone.PhoneNumber = phoneNumber;
			member.Phones.Add(phone);
			return member;
		}

		/// <summary>
		/// Appends path to the member XPath and joins each match's text with a trailing ";". For
		/// example, "/FullName" over Ann Lee and Bo Ng gives "Ann Lee;Bo Ng;", and no match gives
		/// "".
		/// </summary>
		private string Stored(string path)
		{
			string found = "";
			foreach (XmlNode node in _service.Groups.SelectNodes("/Groups/Group[@ID='1001']/Roster/Member" + path))
			{
				found += node.InnerText + ";";
			}
			return found;
		}

		[Fact]
		public void RetrieveGroupInfoReadsTheGroup()
		{
			string groupName = "", groupType = "", maxSubGroups = "", maxPhoneNumbers = "";
			Assert.Equal("Success", _roster.RetrieveGroupInfo(ref groupName, ref groupType, ref maxSubGroups, ref maxPhoneNumbers));
			Assert.Equal("Riverside Runners", groupName);
			Assert.Equal("Club", groupType);
			Assert.Equal("5", maxSubGroups);
			Assert.Equal("200", maxPhoneNumbers);
		}

		[Fact]
		public void RetrieveSalesRepReadsTheGroup()
		{
			string salesRepKey = "", salesRep = "";
			Assert.Equal("Success", _roster.RetrieveSalesRep(ref salesRepKey, ref salesRep));
			Assert.Equal("SR17", salesRepKey);
			Assert.Equal("Dana Cole", salesRep);
		}

		[Fact]
		public void RetrieveSponsorReadsTheGroup()
		{
			string sponsorKey = "", sponsor = "";
			Assert.Equal("Success", _roster.RetrieveSponsor(ref sponsorKey, ref sponsor));
			Assert.Equal("SP3", sponsorKey);
			Assert.Equal("Harbor Bank", sponsor);
		}

		[Fact]
		public void RetrieveSponsorLeavesMissingValuesAsTheyWere()
		{
			// The stub returns only the elements a group has, so for group 1002 the ref values
			// must keep "none".
			_roster.GroupID = "1002";
			_roster.PIN = "8765";
			string sponsorKey = "none", sponsor = "none";
			Assert.Equal("Success", _roster.RetrieveSponsor(ref sponsorKey, ref sponsor));
			Assert.Equal("none", sponsorKey);
			Assert.Equal("none", sponsor);
		}

		[Fact]
		public void ProcessGroupRosterUpdatesReplacesDeletesAndClears()
		{
			// Group 1001 starts with Ann Lee (M1, 5550100), and the adds are appended after her in
			// order.
			_roster.Members.Add(NewMember("M2", Member.enumMemberAction.Add, "Bo Ng", "5550102"));
			_roster.Members.Add(NewMember("M3", Member.enumMemberAction.Add, "Cy Ruiz", "5550103"));
			Assert.Equal("Success", _roster.ProcessGroupRoster());
			Assert.Equal("Ann Lee;Bo Ng;Cy Ruiz;", Stored("/FullName"));
			Assert.Equal("5550100;5550102;5550103;", Stored("/Phone/PhoneNumber"));

			_roster.Members.Clear();
			// Replace swaps M2's element in place, keeping its position, and Delete removes M1,
			// leaving "Bo Ng-Hart;Cy Ruiz;".
			_roster.Members.Add(NewMember("M2", Member.enumMemberAction.Replace, "Bo Ng-Hart", "5550112"));
			_roster.Members.Add(NewMember("M1", Member.enumMemberAction.Delete, "Ann Lee", "5550100"));
			Assert.Equal("Success", _roster.ProcessGroupRoster());
			Assert.Equal("Bo Ng-Hart;Cy Ruiz;", Stored("/FullName"));
			Assert.Equal("5550112;5550103;", Stored("/Phone/PhoneNumber"));

			_roster.Members.Clear();
			// Clear with no members empties the roster. Stored("") then matches no Member elements
			// and gives "".
			_roster.Action = Roster.enumRosterAction.Clear;
			Assert.Equal("Success", _roster.ProcessGroupRoster());
			Assert.Equal("", Stored(""));
			// None of the three successful calls may have left an error behind.
			Assert.Empty(_roster.Errors);
		}

		[Fact]
		public void WrongPINFailsWithTheServiceError()
		{
			// The stub checks the PIN before touching the roster, so the add is dropped and Ann
			// Lee remains alone.
			_roster.PIN = "0000";
			_roster.Members.Add(NewMember("M2", Member.enumMemberAction.Add, "Bo Ng", "5550102"));
			Assert.Equal("Failure", _roster.ProcessGroupRoster());
			Assert.Single(_roster.Errors);
			Assert.False(string.IsNullOrEmpty(_roster.Errors[0].ErrorCode));
			Assert.Contains("PIN", _roster.Errors[0].Description);
			Assert.Equal("Ann Lee;", Stored("/FullName"));
		}

		[Fact]
		public void EmptyOrUnsetFieldsAreLeftOutButPhoneNumberIsSent()
		{
			// Empty strings and never-assigned values must both be left out, except PhoneNumber,
			// which is always sent. Ann Lee is Member[1], so these two land at Member[2] and
			// Member[3].
			Member member = NewMember("", Member.enumMemberAction.Add, "", "");
			member.Phones[0].ExternalID = "";
			member.Phones[0].Type = "";
			member.Phones[0].Extension = "";
			_roster.Members.Add(member);
			Member unset = new Member();
			unset.Phones.Add(new Phone());
			_roster.Members.Add(unset);
			Assert.Equal("Success", _roster.ProcessGroupRoster());
			Assert.Equal("<Member><Phone><PhoneNumber /></Phone></Member>", _service.Groups.SelectSingleNode("/Groups/Group[@ID='1001']/Roster/Member[2]").OuterXml);
			Assert.Equal("<Member><Phone><PhoneNumber /></Phone></Member>", _service.Groups.SelectSingleNode("/Groups/Group[@ID='1001']/Roster/Member[3]").OuterXml);
		}
	}
}
