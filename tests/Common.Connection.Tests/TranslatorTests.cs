/*
 * Tests how server data becomes domain values. Tick and range bars turn scaled integer prices and
 * millisecond times into rounded prices and DateTimes. Server error codes become operation results
 * and authentication errors, and only the maintenance code raises the maintenance event.
 */
using System;
using Common.Connection.Connection.ServerRequests;
using Common.Connection.Extensions;
using Common.Connection.Maintenance;
using Common.Connection.Translators;
using Common.Domain.Connection;
using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.Server.Common;
using Xunit;

namespace Common.Connection.Tests
{
    public class TranslatorTests
    {
        [Fact]
        public void TickBarsAddTheirDeltasToTheLowAndFallBackToTheDefaultVolume()
        {
            // Bar times are computed from this offset, so the expected time is the offset plus
            // CreateTimestamp in milliseconds.
            var offset = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            var tickbar = new ProtoTickbar { Low = 110000, DeltaOpen = 10, DeltaHigh = 55, DeltaClose = 25, CreateTimestamp = 1500 };
            var translator = new ProtoTickBarTranslator();

            // Low 110000 becomes 1.1, so raw prices are divided by 100000. Each delta is added to
            // the low: 110000 plus 55 is 110055, which the expected High of 1.1006 shows rounded
            // to the four places passed here. Volume is unset at this call, so the 7 passed in is
            // used.
            var bar = translator.Translate(tickbar, 4, 7, offset);
            // This is set only after the first translation, so the second call shows that a
            // non-zero volume replaces the default.
            tickbar.Volume = 3;

            Assert.Equal((offset.AddMilliseconds(1500), 1.1, 1.1001, 1.1006, 1.1002, 7u),
                (bar.Time, bar.Low, bar.Open, bar.High, bar.Close, bar.Volume));
            Assert.Equal(3u, translator.Translate(tickbar, 4, 7, offset).Volume);
        }

        [Fact]
        public void RangeBarsCloseAtTheOpenWhenNoCloseIsSet()
        {
            var rangebar = new ProtoRangebar { OpenPrice = 123456, High = 130000, Low = 120000, OpenTime = 60000 };
            var translator = new ProtoRangeBarTranslator();

            // No offset is passed, so OpenTime 60000 ms falls one minute after the Unix epoch.
            // With two places, 123456 becomes 1.23. Close is unset here, so the bar closes at its
            // open price, and its volume is 1.
            var open = translator.Translate(rangebar, 2);
            rangebar.Close = 125000;

            Assert.Equal((new DateTime(1970, 1, 1, 0, 1, 0), 1.23, 1.3, 1.2, 1.23, 1u),
                (open.Time, open.Open, open.High, open.Low, open.Close, open.Volume));
            // Once Close is set, 125000 becomes 1.25.
            Assert.Equal(1.25, translator.Translate(rangebar, 2).Close);
        }

        /// <summary>
        /// The lowercase case maps like its uppercase code, so codes match without regard to case.
        /// The maintenance code and null both fall to Error.
        /// </summary>
        [Theory]
        [InlineData("TIMEOUT_ON_SERVER_REQ", OperationResult.Timeout)]
        [InlineData("confirmation_needed", OperationResult.ConfirmationRequired)]
        [InlineData("SERVER_IS_UNDER_MAINTENANCE", OperationResult.Error)]
        [InlineData(null, OperationResult.Error)]
        public void ServerErrorCodesBecomeOperationResults(string errorCode, OperationResult expected)
        {
            Assert.Equal(expected, new ProtoErrorCodeTranslator().Translate(errorCode));
        }

        [Theory]
        [InlineData(true, ProtoResultCode.RET_TOKEN_EXPIRED, AuthenticationError.TokenExpired)]
        [InlineData(false, ProtoResultCode.RET_TOKEN_EXPIRED, AuthenticationError.Unknown)]
        [InlineData(false, (ProtoResultCode)99, AuthenticationError.OtherError)]
        public void AuthenticationErrorCodesBecomeDomainErrors(bool tokenResponse, ProtoResultCode code, AuthenticationError expected)
        {
            // The same expired code gives TokenExpired only for the token error type, so the
            // result depends on the response type and not just on the code.
            IProtoTraderAuthErrorResponse response = tokenResponse
                ? new ProtoTraderAuthTokenErrorRes { ErrorCode = code }
                : new AuthErrorResponse(code);

            Assert.Equal(expected, response.ToAuthenticationResult());
        }

        [Fact]
        public void ServerErrorsKeepTheServersCodeAndOtherResultsGetAnEmptyCode()
        {
            var translator = new ServerErrorTranslator();
            var serverError = new ProtoErrorRes { ErrorCode = "CONFIRMATION_NEEDED", Description = "Confirm first" };

            var error = translator.Translate(new OperationResultArgs(OperationResult.ConfirmationRequired, serverError));
            // With no server error attached, Code comes back as an empty string, not null.
            var other = translator.Translate(new OperationResultArgs(OperationResult.ConnectionError, null));

            Assert.Equal(("CONFIRMATION_NEEDED", "Confirm first"), (error.Code, error.Description));
            Assert.Equal(string.Empty, other.Code);
        }

        [Fact]
        public void OnlyTheMaintenanceCodeRaisesTheMaintenanceEventAndExitIsRaisedOnRequest()
        {
            var errorSource = new MaintenanceErrorResponseEventSource(new MaintenanceErrorCodeService());
            var exitSource = new MaintenanceModeExitEventSource();
            var maintenance = 0;
            var exits = 0;
            errorSource.MaintenanceErrorResponseReceived += () => maintenance++;
            exitSource.MaintenanceExitRequired += () => exits++;

            errorSource.RaiseMaintenanceErrorResponseReceivedIfNeeded("TIMEOUT_ON_SERVER_REQ");
            errorSource.RaiseMaintenanceErrorResponseReceivedIfNeeded(null);
            // Only this call counts, and it matches even in lowercase. Timeout and null raise no
            // event.
            errorSource.RaiseMaintenanceErrorResponseReceivedIfNeeded("server_is_under_maintenance");
            exitSource.RaiseExit();

            Assert.Equal((1, 1), (maintenance, exits));
        }

        /// <summary>
        /// Implements the auth error interface without being the token error type, so the test can
        /// exercise the non-token path.
        /// </summary>
        private sealed class AuthErrorResponse : IProtoTraderAuthErrorResponse
        {
            public AuthErrorResponse(ProtoResultCode errorCode) => ErrorCode = errorCode;

            public ProtoResultCode ErrorCode { get; }
        }
    }
}
