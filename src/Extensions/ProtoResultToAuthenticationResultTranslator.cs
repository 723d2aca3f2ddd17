/*
 * Maps a server authentication error response to the domain AuthenticationError value, using
 * OtherError for any code not in the table.
 */
using System.Collections.Generic;
using Common.Domain.Connection;
using Core.Connection.Protobuf.Server.Common;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Extensions
{
	public static class ProtoResultToAuthenticationResultTranslator
	{
		public static AuthenticationError ToAuthenticationResult(this IProtoTraderAuthErrorResponse errorResponse)
		{
			// The expired-token code maps to TokenExpired only on this response type; from any
			// other response the table below gives Unknown.
			if (errorResponse is ProtoTraderAuthTokenErrorRes { ErrorCode: ProtoResultCode.RET_TOKEN_EXPIRED })
			{
				return AuthenticationError.TokenExpired;
			}

			return _protoToDomainDictionary.GetItemOrDefault(errorResponse.ErrorCode, AuthenticationError.OtherError);
		}

		/// <summary>
		/// As a static field it is set up before the class is first used, so the method above can
		/// read it even though it appears later in the file.
		/// </summary>
		private static readonly Dictionary<ProtoResultCode, AuthenticationError> _protoToDomainDictionary = new Dictionary<ProtoResultCode, AuthenticationError>
		{
			[ProtoResultCode.RET_DIRECT_ACCESS_REJECTED] = AuthenticationError.NotSupported,
			[ProtoResultCode.RET_AUTHENTICATION_FAILURE] = AuthenticationError.BadCredentials,
			[ProtoResultCode.RET_TOKEN_EXPIRED] = AuthenticationError.Unknown,
			[ProtoResultCode.RET_TOKEN_INVALID] = AuthenticationError.BadCredentials,
			[ProtoResultCode.RET_TOKEN_CLIENT_ATTRIBUTES_VALIDATION_FAILED] = AuthenticationError.BadCredentials,
			[ProtoResultCode.RET_AUTHENTICATION_STATE_WRONG] = AuthenticationError.AlreadyVerifiedError
		};
	}
}
