/*
 * Contract for one group's roster: credentials, target address, members to send, errors collected
 * from replies, and request methods that each return the reply's status string.
 */
using System;

namespace FenleBex
{
	public interface IRoster
	{			
		string GroupID{get; set;}
		string PIN{get; set;}   
		string HttpPost{get; set;}
		Roster.enumRosterAction Action{get; set;}
		MemberColl Members{get;}
		ErrorColl Errors{get;}
		string ProcessGroupRoster();
		string RetrieveGroupInfo(ref string GroupName, ref string GroupType, ref string MaxSubGroups, ref string MaxPhoneNumbers);
		string RetrieveSalesRep(ref string SalesRepKey, ref string SalesRep);
		string RetrieveSponsor(ref string SponsorKey, ref string Sponsor);
	}
}
