/*
 * A roster member: external ID, requested action, full name, phones.
 */
using System;

namespace FenleBex
{
	public interface IMember
	{			
		string ExternalID{get; set;}
		Member.enumMemberAction Action{get; set;}
		string FullName{get; set;}
		PhoneColl Phones{get;}
	}
}
