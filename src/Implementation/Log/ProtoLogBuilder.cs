/*
 * Builds an indented text dump of a protobuf object. The constructor writes a header (new line,
 * type name, new line, "{"), Property adds name=value lines, CreateLoggerFor starts a child
 * builder one level deeper for nested objects, and Build closes with a final new line before
 * handing back the base buffer. Indentation comes from _tabPrefix, which holds one tab per nesting
 * level.
 */
using System.Text;

using Core.Connection.Protobuf.Common;
using Core.Framework.Extension.Application.Configuration;

namespace Common.Connection.Implementation.Log
{
    public class ProtoLogBuilder : ProtoLogBuilderBase
    {
        private readonly int _level;
        private readonly IShowDevelopmentFeatures _showDevelopmentFeatures;
        private readonly StringBuilder _tabPrefix;
        private readonly IVerboseLoggingProvider _verboseLoggingProvider;

        private readonly string _newLine = System.Environment.NewLine;

        public ProtoLogBuilder(object protoObject, IShowDevelopmentFeatures showDevelopmentFeatures, IVerboseLoggingProvider verboseLoggingProvider) :
            this(protoObject, 0, showDevelopmentFeatures, verboseLoggingProvider)
        {
        }

        /// <summary>
        /// Example: level 2 gives the prefix "\t\t", so the "{" line is indented two tabs.
        /// </summary>
        private ProtoLogBuilder(object protoObject, int level, IShowDevelopmentFeatures showDevelopmentFeatures,
            IVerboseLoggingProvider verboseLoggingProvider) :
            base(showDevelopmentFeatures, verboseLoggingProvider)
        {
            _showDevelopmentFeatures = showDevelopmentFeatures;
            _verboseLoggingProvider = verboseLoggingProvider;
            _level = level;

            _tabPrefix = new StringBuilder();
            for (int i = 0; i < level; i++)
            {
                _tabPrefix.Append("\t");
            }

            AppendNewLine();
            AppendString(protoObject.GetType().Name);
            AppendNewLine();
            AppendString("{");
        }

        /// <summary>
        /// Every new line is followed by the current level's tabs, keeping all output of this
        /// builder aligned.
        /// </summary>
        private void AppendNewLine()
        {
            AppendString(_newLine);
            AppendString(_tabPrefix);
        }

        /// <summary>
        /// Properties get one extra tab beyond the prefix, so they sit one step inside the "{"
        /// line; value formatting is left to the base AppendValue.
        /// </summary>
        public override IProtoLogBuilder Property<T>(T value, string name)
        {
            AppendNewLine();

            AppendString("\t");
            AppendString(name);
            AppendString("=");
            AppendValue(value);

            return this;
        }

        protected override IProtoLogBuilder CreateLoggerFor(ILoggableProtoObject protoObject)
        {
            return new ProtoLogBuilder(protoObject, _level + 1, _showDevelopmentFeatures, _verboseLoggingProvider);
        }

        /// <summary>
        /// The trailing new line plus prefix leaves the cursor at this level's indentation before
        /// the base completes the text.
        /// </summary>
        public override StringBuilder Build()
        {
            AppendNewLine();
            
            return base.Build();
        }
    }
}
