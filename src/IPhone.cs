/*
 * One member phone: external ID, type, number and optional extension.
 */
using System;

namespace FenleBex
{
	public interface IPhone
	{			
		string ExternalID{get; set;}
		string Type{get; set;}
		string PhoneNumber{get; set;}
		string Extension{get; set;}
	}
}
