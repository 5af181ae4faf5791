namespace Axis.Core.Logging.Private;

// Stands between a log call's message and its caller information, so that no caller passes those by position.
public struct DummyParameter
{
}
