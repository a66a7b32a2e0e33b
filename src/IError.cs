/*
 * Code and description of one error reported in a reply.
 */
namespace FenleBex
{
	public interface IError
	{			
		string ErrorCode{get; set;}
		string Description{get; set;}
	}
}
