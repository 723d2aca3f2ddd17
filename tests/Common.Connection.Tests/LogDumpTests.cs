/*
 * Checks how ProtoObjectLogger renders a loggable object, and how the sent and received message
 * log handlers choose a log level. Each dump test builds one Settings value and passes it as both
 * constructor arguments. It then renders a two-level Order, so the same object shows what release
 * settings hide or shorten and what full settings reveal. The handler test wires both handlers
 * into one pipeline and redirects Console.Error to capture their output, restoring it in a finally
 * block. It then matches the level, handler name and command id of each line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Handlers.Outbound;
using Common.Connection.Implementation;
using Common.Connection.Implementation.Log;
using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.Server.Common;
using Core.Framework.Extension.Application.Configuration;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Xunit;

namespace Common.Connection.Tests
{
    public class LogDumpTests
    {
        [Fact]
        public void AReleaseDumpShowsListEndsHidesSecretsAndShortensStrings()
        {
            // All three flags off gives the release rendering: lists reduced to their ends, secure
            // values masked, strings cut to the given length and the test-tool-only list dropped.
            var text = Dump(new Settings(false, false, false));

            Assert.Contains("Order", text);
            // The five-element list keeps only its first and last elements with an ellipsis
            // between, while the two-element Pair is short enough to print in full.
            Assert.Contains("Items=[5][1,  ... , 5, ]", text);
            Assert.Contains("Pair=[2][1, 2, ]", text);
            Assert.Contains("Password=*** [TotalLength = 6]", text);
            Assert.Contains("Time=0 (1970-01-01T00:00:00.000Z)", text);
            Assert.Contains("Minutes=2 (1970-01-01T00:02:00.000Z)", text);
            // With a limit of 5 the ten-letter string keeps 3 leading and 2 trailing characters,
            // abc and ij, and still reports the full length of 10.
            Assert.Contains("Text=abc...ij [TotalLength = 10]", text);
            Assert.Contains("Missing={Unspecified}", text);
            Assert.Contains("Empty={Empty String}", text);
            Assert.DoesNotContain("Hidden", text);
            // The nested Order is written on the line after Child= and indented by one tab, so
            // child objects are rendered as an indented block rather than inline.
            Assert.Contains("\tChild=" + Environment.NewLine + "\tOrder", text);
            Assert.EndsWith("}", text.TrimEnd());
        }

        [Fact]
        public void DevelopmentAndFullLoggingShowEverything()
        {
            var text = Dump(new Settings(true, true, true));

            // With full logging the same five-element list is printed whole, the secret appears as
            // given, and the test-tool-only list is included.
            Assert.Contains("Items=[5][1, 2, 3, 4, 5, ]", text);
            Assert.Contains("Password=secret", text);
            Assert.Contains("Hidden=[1][9, ]", text);
        }

        [Fact]
        public void SentAndReceivedMessagesOfListedTypesLogAtTraceAndOthersAtInfo()
        {
            var loggerFactory = LoggerFactory.GetLoggerFactory(nameof(LogDumpTests));
            var logger = new ProtoObjectLogger(new Settings(false, false, false), new Settings(false, false, false));
            var mapper = new ProtobufMessageMapper(new ProtoMessageTypesProvider());
            var pipeline = PipelineBuilder.Create()
                .AddOutboundStreamHandler(new SentMessageLogHandler(mapper, loggerFactory, logger))
                .AddInboundStreamHandler(new ReceivedMessageLogHandler(loggerFactory, logger))
                .Build(loggerFactory.GetNullLogger());

            var original = Console.Error;
            var captured = new StringWriter();
            // TextWriter.Synchronized lets writes from any thread land in one StringWriter, and
            // the handlers' output is read back from this capture.
            Console.SetError(TextWriter.Synchronized(captured));
            try
            {
                pipeline.SendOutboundStream(new SendRequestMessage(new ProtoServerTimeReq(), "11"));
                pipeline.SendOutboundStream(new SendRequestMessage(new ProtoGetAuthTokenReq(), "12"));
                // The payload is a plain object rather than a protobuf message, and the assertions
                // expect no Sent line for command id 13.
                pipeline.SendOutboundStream(new SendRequestMessage(new object(), "13"));
                pipeline.SendInboundStream(new ReceivedResponseOrEventPipelineMessage(new ProtoServerTimeRes(), "14"));
                pipeline.SendInboundStream(new ReceivedResponseOrEventPipelineMessage(new ProtoErrorRes(), "15"));
            }
            finally
            {
                Console.SetError(original);
            }

            var log = captured.ToString();
            // Server time requests and responses log at TRACE, while the auth token request and
            // the error response log at INFO, so the level depends on the message type.
            Assert.Matches(@"TRACE \[[^\]]*SentMessageLogHandler\] Sent#11: \s*ProtoServerTimeReq", log);
            Assert.Matches(@"INFO \[[^\]]*SentMessageLogHandler\] Sent#12: \s*ProtoGetAuthTokenReq", log);
            Assert.DoesNotContain("Sent#13", log);
            Assert.Matches(@"TRACE \[[^\]]*ReceivedMessageLogHandler\] Received#14: \s*ProtoServerTimeRes", log);
            Assert.Matches(@"INFO \[[^\]]*ReceivedMessageLogHandler\] Received#15: \s*ProtoErrorRes", log);
        }

        private static string Dump(Settings settings)
        {
            // The outer Order holds an inner Order with no child, so the dump has exactly two
            // levels.
            return new ProtoObjectLogger(settings, settings).GetLogMessageFor(new Order(new Order(null))).ToString();
        }

        private sealed class Order : ILoggableProtoObject
        {
            private readonly Order _child;

            public Order(Order child) => _child = child;

            /// <summary>
            /// Chains one call per property kind with fixed values so the assertions can look for
            /// exact text.
            /// </summary>
            public void Log(IProtoLogBuilder builder)
            {
                builder.ListProperty(new List<int> { 1, 2, 3, 4, 5 }, "Items")
                       .ListProperty(new List<int> { 1, 2 }, "Pair")
                       .ListProperty(new List<int> { 9 }, "Hidden", ListPropertyOptions.LogOnlyIfTestToolsEnabled)
                       .SecureProperty("secret", "Password")
                       .TimestampProperty(0L, "Time")
                       .TimestampInMinutesProperty(2, "Minutes")
                       .StringProperty("abcdefghij", "Text", 5)
                       .StringProperty(null, "Missing")
                       .StringProperty("", "Empty");
                // The null check stops the recursion at the inner Order.
                if (_child != null)
                    builder.Property(_child, "Child");
            }
        }

        /// <summary>
        /// Implements both setting interfaces in one object so a single instance can feed both
        /// ProtoObjectLogger constructor arguments.
        /// </summary>
        private sealed class Settings : IShowDevelopmentFeatures, IVerboseLoggingProvider
        {
            public Settings(bool showTestTools, bool showDevelopmentFeatures, bool isFullLogEnabled)
            {
                ShowTestTools = showTestTools;
                ShowDevelopmentFeatures = showDevelopmentFeatures;
                IsFullLogEnabled = isFullLogEnabled;
            }

            public bool ShowTestTools { get; }
            public bool ShowDevelopmentFeatures { get; }
            public bool IsFullLogEnabled { get; }
        }
    }
}
