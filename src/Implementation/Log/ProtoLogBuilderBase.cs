/*
 * Builds a text dump of protobuf objects as name=value; pairs appended to one StringBuilder; Build
 * adds the closing brace and returns it. Property is the single writer that the timestamp, string,
 * secure, count and list helpers all end in. Values that are themselves ILoggableProtoObject are
 * logged through a nested builder from the abstract CreateLoggerFor, so nested objects nest in the
 * text. Development and verbose-logging settings decide whether lists are written in full and
 * whether secure values are masked. ProtoObjectLogger hands out a wrapper around an object and
 * these settings instead of text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Common.Connection.Log;

using Core.Connection.Protobuf.Common;
using Core.Container.Attributes;

using Core.Framework.Extension.Application.Configuration;
using Core.Framework.Extension.Time;

namespace Common.Connection.Implementation.Log
{
    public abstract class ProtoLogBuilderBase : IProtoLogBuilder
    {
        /// <summary>
        /// Shared by every append, and Build returns this same instance, so anything appended after
        /// Build goes into it too.
        /// </summary>
        private readonly StringBuilder _builder;
        private readonly IShowDevelopmentFeatures _showDevelopmentFeatures;
        private readonly IVerboseLoggingProvider _verboseLoggingProvider;

        protected ProtoLogBuilderBase(
            IShowDevelopmentFeatures showDevelopmentFeatures, IVerboseLoggingProvider verboseLoggingProvider)
        {
            _showDevelopmentFeatures = showDevelopmentFeatures;
            _verboseLoggingProvider = verboseLoggingProvider;
            _builder = new StringBuilder();
        }

        public IProtoLogBuilder ListProperty<T>(IList<T> values, string name, ListPropertyOptions options = ListPropertyOptions.None)
        {
            // Read before the size check, so the test-tools gate also applies to the
            // first-and-last form.
            var logOnlyIfTestToolsEnabled = options.HasFlag(ListPropertyOptions.LogOnlyIfTestToolsEnabled);

            // A null list is written as the text null, not {Unspecified}, because the string
            // "null" passed to StringProperty counts as specified.
            if (values == null)
            {
                return StringProperty("null", name);
            }

            var count = values.Count;

            // Example: five items with no flags and full logging off are written as [5][a,  ... ,
            // e, ]; two or fewer items are always written in full.
            if (CanLogFull(options, count))
            {
                return LogAll(values, name, count, logOnlyIfTestToolsEnabled);
            }

            return LogFirstAndLast(values, name, count, logOnlyIfTestToolsEnabled);
        }
    
        public IProtoLogBuilder Count<T>(IList<T> values, string name)
        {
            if (values == null)
            {
                return StringProperty("null", name);
            }

            var count = values.Count;
            // Writes only the size under the name with " (count)" added, for example items
            // (count)=3;
            return Property(count, $"{name} (count)");
        }

        public IProtoLogBuilder Property<T>(T value, bool isSpecified, string name)
        {
            if (isSpecified)
            {
                Property(value, name);
            }
            else
            {
                // An unspecified value is written as {Unspecified}, whatever it holds.
                Property("{Unspecified}", name);
            }

            return this;
        }

        public IProtoLogBuilder TimestampProperty(long timestamp, bool isSpecified, string name)
        {
            if (isSpecified)
            {
                TimestampProperty(timestamp, name);
            }
            else
            {
                Property("{Unspecified}", name);
            }

            return this;
        }

        public IProtoLogBuilder TimestampInMinutesProperty(long timestamp, bool isSpecified, string name)
        {
            if (isSpecified)
            {
                TimestampInMinutesProperty(timestamp, name);
            }
            else
            {
                Property("{Unspecified}", name);
            }

            return this;
        }

        public IProtoLogBuilder TimestampProperty(ulong timestamp, bool isSpecified, string name)
        {
            if (isSpecified)
            {
                TimestampProperty(timestamp, name);
            }
            else
            {
                Property("{Unspecified}", name);
            }

            return this;
        }

        public IProtoLogBuilder TimestampProperty(ulong timestamp, string name)
        {
            // Writes the raw number followed by its date in parentheses, in
            // yyyy-MM-dd'T'HH:mm:ss.fffK form, as one property value.
            var logValue = $"{timestamp} ({timestamp.GetDateTimeFromMilliseconds():yyyy-MM-dd'T'HH:mm:ss.fffK})";
            Property(logValue, name);
            return this;
        }

        public virtual IProtoLogBuilder TimestampProperty(long timestamp, string name)
        {
            var logValue = $"{timestamp} ({timestamp.GetDateTimeFromMilliseconds():yyyy-MM-dd'T'HH:mm:ss.fffK})";
            Property(logValue, name);
            return this;
        }

        public virtual IProtoLogBuilder TimestampInMinutesProperty(long timestamp, string name)
        {
            // Same layout as TimestampProperty, but the number is converted as minutes rather than
            // milliseconds.
            var logValue = $"{timestamp} ({timestamp.GetDateTimeFromMinutes():yyyy-MM-dd'T'HH:mm:ss.fffK})";
            Property(logValue, name);
            return this;
        }


        /// <summary>
        /// Every pair ends here as name=value;, with the value passed through LogValue so that
        /// empty strings and loggable proto objects get their own text.
        /// </summary>
        public virtual IProtoLogBuilder Property<T>(T value, string name)
        {
            AppendString(name);
            AppendString("=");
            AppendValue(value);
            AppendString(";");
            return this;
        }

        public IProtoLogBuilder SecureProperty(string value, string name)
        {
            // Masks the value when development features are off; see SanitizeValue.
            return Property(SanitizeValue(value), name);
        }

        public IProtoLogBuilder SecureProperty<T>(T value, string name) where T : struct
        {
            return Property(SanitizeValue(value.ToString()), name);
        }

        public IProtoLogBuilder SecureProperty<T>(T value, bool isSpecified, string name) where T : struct
        {
            // The value is converted and masked first, but an unspecified one is still written as
            // {Unspecified}.
            return Property(SanitizeValue(value.ToString()), isSpecified, name);
        }

        public IProtoLogBuilder SecureProperty(string value, bool isSpecified, string name)
        {
            return Property(SanitizeValue(value), isSpecified, name);
        }

        public virtual StringBuilder Build()
        {
            // Appends the closing brace on each call and returns the shared builder, not a copy.
            AppendString("}");
            return _builder;
        }
        
        public IProtoLogBuilder StringProperty(string value, string name)
        {
            // A null string is reported as {Unspecified}.
            return Property(value, value != null, name);
        }

        public IProtoLogBuilder StringProperty(string value, string name, int maxLoggedLength)
        {
            // A maxLoggedLength of 0 means no truncation; see GetSubstring.
            var stringLog = GetSubstring(value, maxLoggedLength);
            return Property(stringLog, name);
        }

        public IProtoLogBuilder StringProperty(string value, bool isSpecified, string name, int maxLoggedLength)
        {
            var stringLog = GetSubstring(value, maxLoggedLength);
            return Property(stringLog, isSpecified, name);
        }

        private bool CanLogFull(ListPropertyOptions options, int count)
        {
            var shouldLogAnyway = options.HasFlag(ListPropertyOptions.ShouldAlwaysLog);
            // Full output is used when test tools and full verbose logging are both on, when the
            // caller sets ShouldAlwaysLog, or when the list has at most two items.
            return _showDevelopmentFeatures.ShowTestTools && _verboseLoggingProvider.IsFullLogEnabled
                   || shouldLogAnyway
                   || count <= 2;
        }

        private IProtoLogBuilder LogAll<T>(IList<T> values, string name, int count, bool logOnlyIfTestToolsEnabled)
        {
            if (values == null)
            {
                return StringProperty("null", name);
            }

            return ListPropertyImpl(values, name, count, logOnlyIfTestToolsEnabled);
        }

        private IProtoLogBuilder LogFirstAndLast<T>(IList<T> values, string name, int count, bool logOnlyIfTestToolsEnabled)
        {
            if (values == null)
            {
                return StringProperty("null", name);
            }

            // Only the first element, a separator and the last element are written, but the prefix
            // still shows the real count.
            return ListPropertyImpl(
                new object[] { values.FirstOrDefault(), " ... ", values.LastOrDefault() },
                name, count, logOnlyIfTestToolsEnabled);
        }

        private string SanitizeValue(string value)
        {
            // Example: with development features off, "abcdef" becomes *** [TotalLength = 6]. Null
            // and empty values pass through unchanged, and with development features on nothing is
            // masked.
            return !_showDevelopmentFeatures.ShowDevelopmentFeatures && !string.IsNullOrEmpty(value)
                ? $"*** [TotalLength = {value.Length}]"
                : value;
        }

        private static string GetSubstring(string value, int maxLoggedLength)
        {
            // Null, empty or a limit of 0 returns the value untouched, as does any value no longer
            // than the limit.
            if (string.IsNullOrEmpty(value) || maxLoggedLength == 0)
            {
                return value;
            }

            var length = value.Length;
            if (length <= maxLoggedLength)
            {
                return value;
            }

            // A limit of 1 keeps just the first character: "abcdef" gives a... [TotalLength = 6].
            if (maxLoggedLength == 1)
            {
                return $"{value.Substring(0, maxLoggedLength)}... [TotalLength = {length}]";
            }

            // Odd limits put the extra character at the front. Example: limit 5 on "abcdefghij"
            // gives halfLength 2, so abc + ... + ij followed by [TotalLength = 10].
            var halfLength = maxLoggedLength / 2;
            var isEven = maxLoggedLength % 2 == 0;

            return value.Substring(0, halfLength + (isEven ? 0 : 1)) +
                   "..." + $"{value.Substring(length - halfLength, halfLength)} [TotalLength = {length}]";
        }

        private IProtoLogBuilder ListPropertyImpl<T>(IList<T> values, string name, int realLength, bool logOnlyIfTestToolsEnabled)
        {
            // With LogOnlyIfTestToolsEnabled set and test tools off, nothing is written, not even
            // the name.
            if (logOnlyIfTestToolsEnabled && !_showDevelopmentFeatures.ShowTestTools)
            {
                return this;
            }

            StringBuilder stringBuilder = new StringBuilder();
            // realLength is the list's true count, which can differ from the number of elements
            // shown in the first-and-last form.
            stringBuilder.AppendFormat("[{0}][", realLength);

            foreach (var value in values)
            {
                stringBuilder.Append(LogValue(value));
                // Every element, including the last, is followed by a comma and a space before the
                // closing bracket.
                stringBuilder.Append(", ");
            }

            stringBuilder.Append("]");
            // The StringBuilder is passed as the value, and Property appends its text.
            return Property(stringBuilder, name);
        }

        /// <summary>
        /// Subclasses supply a fresh builder for a nested proto object; its Build result is
        /// appended in place of the object.
        /// </summary>
        protected abstract IProtoLogBuilder CreateLoggerFor(ILoggableProtoObject protoObject);

        protected void AppendString(object value)
        {
            _builder.Append(value);
        }

        protected void AppendValue(object value)
        {
            _builder.Append(LogValue(value));
        }

        private object LogValue(object value)
        {
            var stringValue = value as string;
            // An empty string is written as {Empty String} so it stays visible in the output.
            if (stringValue != null && stringValue == "")
            {
                return "{Empty String}";
            }

            var protoObject = value as ILoggableProtoObject;
            if (protoObject == null)
            {
                // Other values are returned as they are and appended through
                // StringBuilder.Append(object), which uses their ToString.
                return value;
            }

            // The nested object logs itself into its own builder, so deeper nesting recurses
            // through CreateLoggerFor at each level.
            var logger = CreateLoggerFor(protoObject);
            protoObject.Log(logger);
            return logger.Build();
        }
    }

    /// <summary>
    /// Registered under both interfaces.
    /// </summary>
    [Export(typeof(IProtoObjectLogger), typeof(IProtoLogBuilderSettingsService))]
    public class ProtoObjectLogger : IProtoObjectLogger, IProtoLogBuilderSettingsService
    {
        private readonly IShowDevelopmentFeatures _showDevelopmentFeatures;
        private readonly IVerboseLoggingProvider _verboseLoggingProvider;

        
        public ProtoObjectLogger(IShowDevelopmentFeatures showDevelopmentFeatures, IVerboseLoggingProvider verboseLoggingProvider)
        {
            _showDevelopmentFeatures = showDevelopmentFeatures;
            _verboseLoggingProvider = verboseLoggingProvider;
        }

        public object GetLogMessageFor(object protobufObject)
        {
            // Returns a wrapper holding the object and the two settings rather than built text; a
            // new wrapper is made on each call.
            return new PostponedStringBuilderWrapper(protobufObject, _showDevelopmentFeatures, _verboseLoggingProvider);
        }
    }
}
