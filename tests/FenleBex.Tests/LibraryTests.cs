/*
 * Unit tests for the library's look-ups and response parser, run without any service. IndexOf on
 * MemberColl and PhoneColl must return the first position whose ExternalID equals the argument,
 * with null included, and -1 when nothing matches. ProcessWebResponse must return the Result
 * element's status and append one Error per Error element to the collection it is given.
 */
using Xunit;

namespace FenleBex.Tests
{
	public class LibraryTests
	{
		[Fact]
		public void MemberIndexOfFindsFirstMatchByExternalID()
		{
			MemberColl members = new MemberColl();
			foreach (string id in new string[] {"M1", "M2", null, "M2"})
			{
				Member member = new Member();
				member.ExternalID = id;
				members.Add(member);
			}
			// "M2" sits at positions 1 and 3, and the first match wins, so the result is 1.
			Assert.Equal(1, members.IndexOf("M2"));
			// Null is compared as a value and matches the null entry at index 2 rather than being
			// rejected.
			Assert.Equal(2, members.IndexOf(null));
			Assert.Equal(-1, members.IndexOf("M9"));
		}

		[Fact]
		public void PhoneIndexOfFindsFirstMatchByExternalID()
		{
			PhoneColl phones = new PhoneColl();
			foreach (string id in new string[] {null, "P1", "P1"})
			{
				Phone phone = new Phone();
				phone.ExternalID = id;
				phones.Add(phone);
			}
			Assert.Equal(1, phones.IndexOf("P1"));
			Assert.Equal(0, phones.IndexOf(null));
			Assert.Equal(-1, phones.IndexOf("P9"));
		}

		[Fact]
		public void ProcessWebResponseReadsStatusAndErrors()
		{
			ErrorColl errors = new ErrorColl();
			string status = Functions.ProcessWebResponse("<Response><Result status=\"Failure\"/><Error errorCode=\"7\" message=\"Bad PIN\"/></Response>", errors);
			Assert.Equal("Failure", status);
			Assert.Single(errors);
			Assert.Equal("7", errors[0].ErrorCode);
			Assert.Equal("Bad PIN", errors[0].Description);
		}

		[Fact]
		public void ProcessWebResponseWithoutAttributesAccumulatesErrors()
		{
			ErrorColl errors = new ErrorColl();
			Functions.ProcessWebResponse("<Response><Result/><Error errorCode=\"1\"/></Response>", errors);
			// Result has no status here, giving "". The Error nested inside Result is still found,
			// and the first call's error is kept, so the count is 2 and unset attributes stay
			// null.
			string status = Functions.ProcessWebResponse("<Response><Result><Error message=\"late\"/></Result></Response>", errors);
			Assert.Equal("", status);
			Assert.Equal(2, errors.Count);
			Assert.Null(errors[0].Description);
			Assert.Equal("1", errors[0].ErrorCode);
			Assert.Null(errors[1].ErrorCode);
			Assert.Equal("late", errors[1].Description);
		}
	}
}
