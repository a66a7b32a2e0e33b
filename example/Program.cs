/*
 * A command-line demo that sets a Roster's service URL, group ID and PIN from its three arguments
 * and calls the three look-ups. Each look-up fills its ref strings and returns a status, and the
 * results are printed. It then submits two new members through ProcessGroupRoster and prints that
 * status and every collected error.
 */
using System;

namespace FenleBex.Example
{
	/// <summary>
	/// Usage: Example &lt;service URL&gt; &lt;group ID&gt; &lt;PIN&gt;
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			Roster roster = new Roster();
			roster.HttpPost = args[0];
			roster.GroupID = args[1];
			roster.PIN = args[2];

			// The ref values start empty; ServiceTests expects a look-up to leave a value
			// unchanged when the group lacks it, so an empty printout can mean absent.
			string groupName = "", groupType = "", maxSubGroups = "", maxPhoneNumbers = "";
			string status = roster.RetrieveGroupInfo(ref groupName, ref groupType, ref maxSubGroups, ref maxPhoneNumbers);
			Console.WriteLine("RetrieveGroupInfo: " + status + ": " + groupName + ", " + groupType + ", " + maxSubGroups + ", " + maxPhoneNumbers);

			string salesRepKey = "", salesRep = "";
			status = roster.RetrieveSalesRep(ref salesRepKey, ref salesRep);
			Console.WriteLine("RetrieveSalesRep: " + status + ": " + salesRepKey + ", " + salesRep);

			string sponsorKey = "", sponsor = "";
			status = roster.RetrieveSponsor(ref sponsorKey, ref sponsor);
			Console.WriteLine("RetrieveSponsor: " + status + ": " + sponsorKey + ", " + sponsor);

			roster.Members.Add(NewMember("E1", "Eve Park", "Mobile", "5550150"));
			roster.Members.Add(NewMember("E2", "Finn Roy", "Home", "5550151"));
			status = roster.ProcessGroupRoster();
			Console.WriteLine("ProcessGroupRoster: " + status);

			// ServiceTests expects a Failure status to come with entries here, holding the
			// service's code and message.
			foreach (Error error in roster.Errors)
			{
				Console.WriteLine("Error " + error.ErrorCode + ": " + error.Description);
			}
		}

		/// <summary>
		/// Builds a member with exactly one phone; both ExternalIDs stay unset.
		/// </summary>
		private static Member NewMember(string externalID, string fullName, string type, string phoneNumber)
		{
			Member member = new Member();
			member.ExternalID = externalID;
			member.FullName = fullName;
			Phone phone = new Phone();
			phone.Type = type;
			phone.PhoneNumber = phoneNumber;
			member.Phones.Add(phone);
			return member;
		}
	}
}
