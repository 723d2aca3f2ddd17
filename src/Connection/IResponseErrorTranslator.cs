/*
 * Turns the result of a server operation into an Error value.
 */
using Common.Domain.Connection;

namespace Common.Connection.Connection
{
	public interface IResponseErrorTranslator
	{
		Error Translate(OperationResultArgs operationResultArgs);
	}
}
