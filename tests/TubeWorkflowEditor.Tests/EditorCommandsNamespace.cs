// The linked start parameters file imports the WPF project's EditorCommands namespace; this declares it here.
namespace EditorCommands
{
}
