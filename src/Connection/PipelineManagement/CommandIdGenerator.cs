using System.Globalization;
using System.Threading;
using Core.Container.Attributes;

namespace Common.Connection.Connection.PipelineManagement;

/// <summary>
/// Each manager gets its own generator, whose ids count up from 1.
/// </summary>
[Export(InstanceKind.Instance, typeof(ICommandIdGenerator))]
public class CommandIdGenerator : ICommandIdGenerator
{
    private long _lastId;

    public string GetNext()
    {
        return Interlocked.Increment(ref _lastId).ToString(CultureInfo.InvariantCulture);
    }
}
