/*
 * Checks how the two start-parameter classes parse command-line switches into their static
 * Instance: a switch's value is taken from the argument after it, a value switch given last still
 * counts, and a missing value leaves defaults in place.
 */
using TubeWorkflowEditor;
using Xunit;

namespace TubeWorkflowEditor.Tests
{
	public class StartParametersTests
	{
		[Fact]
		public void EditorSwitchesAndValuesAreRead()
		{
			WorkflowEditorStartParameters.CreateFromArguments(new[] { "/demomode", "/ZoomWindow", "/AutoUpdate", "250", "/WidthCuttOff", "24", "/AutoSave", "3", "/OfflineMode", "D:\\rolls", "/CanEditAnyRoll" });
			WorkflowEditorStartParameters p = WorkflowEditorStartParameters.Instance;
			// Lower-case /demomode still sets DemoMode; a switch not given, like /AutoConnect,
			// stays false.
			Assert.True(p.DemoMode && p.ZoomWindow && p.AutoUpdate && p.AutoSave && p.OfflineMode && p.CanEditAnyRoll);
			Assert.Equal(250.0, p.UpdateInterval);
			Assert.Equal(24, p.WidthCuttOff);
			Assert.Equal(3.0, p.AutoSaveInterval_min);
			Assert.Equal("D:\\rolls", p.OfflineModePath);
			Assert.False(p.AutoConnect);
		}

		[Theory]
		[InlineData("/OfflineMode")]
		[InlineData("/AcceptedDefectColor")]
		[InlineData("/AutoSave")]
		public void SwitchGivenLastWithoutItsValueIsStillTaken(string lastSwitch)
		{
			// The value switch comes last with nothing after it, yet its flag is set where it has
			// one and its string value stays empty.
			WorkflowEditorStartParameters.CreateFromArguments(new[] { "/AutoConnect", lastSwitch });
			WorkflowEditorStartParameters p = WorkflowEditorStartParameters.Instance;
			Assert.True(p.AutoConnect);
			Assert.Equal(lastSwitch == "/OfflineMode", p.OfflineMode);
			Assert.Equal(string.Empty, p.OfflineModePath);
			Assert.Equal(string.Empty, p.AcceptedDefectColor);
		}

		[Fact]
		public void StartupSwitchesKeepTheirDefaultIntervalWithoutValue()
		{
			nqWorkflowEditorStartupParameters.CreateFromArguments(new[] { "/DemoMode", "/AutoConnect", "/UpdateInterval", "0.5" });
			Assert.True(nqWorkflowEditorStartupParameters.Instance.DemoMode && nqWorkflowEditorStartupParameters.Instance.AutoConnect);
			Assert.Equal(0.5, nqWorkflowEditorStartupParameters.Instance.UpdateInterval);
			// The second call starts from defaults: DemoMode is off again, and /UpdateInterval
			// with no value leaves the interval at 1.0.
			nqWorkflowEditorStartupParameters.CreateFromArguments(new[] { "/ZoomWindow", "/UpdateInterval" });
			Assert.True(nqWorkflowEditorStartupParameters.Instance.ZoomWindow);
			Assert.False(nqWorkflowEditorStartupParameters.Instance.DemoMode);
			Assert.Equal(1.0, nqWorkflowEditorStartupParameters.Instance.UpdateInterval);
		}
	}
}
